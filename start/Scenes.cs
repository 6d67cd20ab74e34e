using Env;
using GlobalWind;
using ServerRequest;
using Sun;
using TimeDatumRequest;
using TMPro;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.HighDefinition;
using UnityEngine.UI;

/// <summary>
/// Builds each scene in code as its Unity scene would: the game objects, the scripts' components and
/// the fields that the scene wires.
/// </summary>
public static class Scenes
{
    public static void Menu()
    {
        Jwt();
        GameObject carousel = new GameObject("Models");
        foreach (string model in new[] { "Model 1", "Model 2", "Model 3" })
        {
            // The three models become children of "Models" in the order added, so GetChild(0) is
            // "Model 1" and childCount is 3.
            new GameObject(model).transform.parent = carousel.transform;
        }
        carousel.AddComponent<NextPrevious>();
        GameObject camera = new GameObject("Camera");
        camera.transform.position = new Vector3(0f, 2f, -5f);
        // The target is a new empty object left at the default position.
        camera.AddComponent<RotationCamera>().target = new GameObject("Target").transform;
    }

    /// <summary>
    /// The main scene; the video scene is the same with VideoJWT in TimestampConverter's place.
    /// </summary>
    public static void MainScene(bool video = false)
    {
        JWT jwt = Jwt();
        // The same grass array is given to palette1 and env.PalleteWithout, so both fields hold
        // one array instance.
        TerrainLayer[] grass = { new TerrainLayer { name = "Grass" } };
        TerrainLayer[] snow = { new TerrainLayer { name = "Snow" } };
        Terrain terrain = new GameObject("Terrain").AddComponent<Terrain>();
        terrain.terrainData = new TerrainData { size = new Vector3(1000f, 600f, 1000f) };
        // Positions are normalised to the terrain size, so Tree(0.2, 0.3, 0) stands 200 m along x
        // and 300 m along z. Prototype indices 0 and 1 select the first or second entry of each
        // season array below.
        terrain.terrainData.treeInstances = new[] { Tree(0.2f, 0.3f, 0), Tree(0.5f, 0.25f, 1), Tree(0.7f, 0.6f, 0) };
        ReplaceTree trees = terrain.gameObject.AddComponent<ReplaceTree>();
        // Host.Prefab keeps these objects out of Host.Objects, so Find and Show do not see them.
        trees.SummerTrees = new[] { Host.Prefab("Oak summer"), Host.Prefab("Birch summer") };
        trees.AutumnTrees = new[] { Host.Prefab("Oak autumn"), Host.Prefab("Birch autumn") };
        trees.WinterTrees = new[] { Host.Prefab("Oak winter"), Host.Prefab("Birch winter") };
        TerrainChnage palette = terrain.gameObject.AddComponent<TerrainChnage>();
        palette.palette1 = grass;
        palette.palette2 = new[] { new TerrainLayer { name = "Dry grass" } };

        Volume volume = new GameObject("Volume").AddComponent<Volume>();
        volume.profile = new VolumeProfile();
        volume.profile.Add<VolumetricClouds>();
        volume.profile.Add<WhiteBalance>();

        Enviroment env = new GameObject("Enviroment").AddComponent<Enviroment>();
        DayNight dayNight = new GameObject("DayNight").AddComponent<DayNight>();
        GameObject timeObject = new GameObject("TimestampConverter");
        // VideoJWT is stored in a TimestampConverter variable, so every later assignment is the
        // same for both scenes.
        TimestampConverter time = video ? timeObject.AddComponent<VideoJWT>() : timeObject.AddComponent<TimestampConverter>();

        env.PalleteWithout = grass;
        env.PalleteWithSnow = snow;
        env.MainTerrain = terrain;
        env.River = new GameObject("River");
        env.FloodRiver = env.River.AddComponent<WaterSurface>();
        env.River1 = new GameObject("River1");
        env.river = env.River1.AddComponent<WaterSurface>();
        env.JWT_data = jwt;
        env.TimeDatumRequest_data = time;
        env.Tune = new GameObject("Tune");
        env.TuneUnderWater = new GameObject("TuneUnderWater");
        env.WindTreeObject = new GameObject("Tree wind");
        env.WindTreeObject.AddComponent<NM_Wind>();
        env.DayNight = dayNight;
        env.Rain_Effect = Panel("Rain");
        env.Snow_Effect = Panel("Snow");
        // SetField searches the type and its base types, public or not, and throws
        // MissingFieldException when no type declares the field. This is also how a field declared
        // in TimestampConverter is found on a VideoJWT at the end of MainScene.
        Host.SetField(env, "volume", volume);

        dayNight.Sun = new GameObject("Sun").AddComponent<Light>();
        dayNight.Moon = new GameObject("Moon").AddComponent<Light>();
        dayNight.JWT_data = jwt;
        dayNight.TimeDatumRequest_data = time;
        dayNight.Env = env;

        time.Env = env;
        time.yearDropdown = new GameObject("Year").AddComponent<Dropdown>();
        time.monthDropdown = new GameObject("Month").AddComponent<Dropdown>();
        time.dayDropdown = new GameObject("Day").AddComponent<Dropdown>();
        time.hourDropdown = new GameObject("Hour").AddComponent<Dropdown>();
        time.convertButton = new GameObject("Convert").AddComponent<Button>();
        time.Statistics_Text = Text("Hour statistics");
        time.StatisticsWeather_Text = Text("Hour weather");
        time.Datum = Text("Hour date");
        time.DatumWeather = Text("Hour weather date");
        time.WinterTerrain = Panel("WinterTerrain");
        time.AutumnTerrain = Panel("AutumnTerrain");
        time.MainTerrain = terrain;
        time.DayNight = dayNight;
        time.Error = Panel("Error");
        time.CatchError = Panel("CatchError");
        time.CatchErrorDatum = Panel("CatchErrorDatum");
        time.Message = Panel("Message");
        Host.SetField(time, "volume", volume);
    }

    private static JWT Jwt()
    {
        JWT jwt = new GameObject("JWT").AddComponent<JWT>();
        jwt.console = new GameObject("Console").AddComponent<Console>();
        // The text component sits on the console's own object, so each LogMessage appends a line
        // to it.
        jwt.console.Console_Text = jwt.console.gameObject.AddComponent<TMP_Text>();
        jwt.Statistics_Text = Text("Statistics");
        jwt.RiverHigh_Text = Text("River level");
        jwt.PondsHigh_Text = Text("Pond level");
        jwt.TempAir_Text = Text("Air temperature");
        jwt.TempSoil_Text = Text("Air humidity");
        jwt.Datum = Text("Record date");
        return jwt;
    }

    private static TMP_Text Text(string name) => new GameObject(name).AddComponent<TMP_Text>();

    /// <summary>
    /// A panel starts inactive, so Host.Behaviours skips its components until something activates
    /// it.
    /// </summary>
    private static GameObject Panel(string name)
    {
        GameObject panel = new GameObject(name);
        panel.SetActive(false);
        return panel;
    }

    private static TreeInstance Tree(float x, float z, int prototype)
    {
        // Height is always 0, and the x fraction is reused as the rotation in radians: Tree(0.5f,
        // 0.25f, 1) is turned 0.5 rad.
        return new TreeInstance { position = new Vector3(x, 0f, z), rotation = x, prototypeIndex = prototype };
    }
}
