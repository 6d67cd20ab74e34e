/*
 * Runs the main scene against a telemetry server that each test starts on its own temporary CSV
 * file, then checks what the scene's objects show. Record builds the CSV rows for one instant.
 * StartMainScene writes those rows under a header, starts the server on that file, builds the
 * scene and runs its first frames. Find and Clouds fetch the components the assertions read. The
 * third test starts no server: it sets the TimestampConverter's values by hand and calls the
 * refresh methods itself.
 */
using System;
using System.IO;
using Env;
using GlobalWind;
using Sun;
using TelemetryServer;
using TimeDatumRequest;
using UnityEngine;
using UnityEngine.Rendering.HighDefinition;
using Xunit;

/// <summary>
/// The landscape from live data: JWT, Enviroment and DayNight in the main scene, against the
/// telemetry server's stand-in with data each test gives it.
/// </summary>
public class MainSceneTests : IDisposable
{
    /// <summary>
    /// Each test instance gets a fresh temporary file, and Dispose deletes it, so one test's
    /// records never reach another.
    /// </summary>
    private readonly string data = Path.GetTempFileName();
    /// <summary>
    /// Stays null when a test never calls StartMainScene, hence the null-conditional in Dispose.
    /// </summary>
    private Server server;

    public MainSceneTests()
    {
        // xUnit builds a new instance for each test, so Host.Reset runs before every test.
        Host.Reset();
    }

    public void Dispose()
    {
        server?.Dispose();
        File.Delete(data);
    }

    /// <summary>
    /// One record of the three entity views at the given UTC time, sunrise 03:00 and sunset 19:00.
    /// </summary>
    public static string Record(DateTime utc, float dist_rel, float stav, float clouds, float wind_dir, float wind_spd, float precip, float snow)
    {
        // A Utc DateTime gives a zero offset, so ts is the Unix time in milliseconds of the given
        // UTC instant; every row of the record shares it.
        long ts = new DateTimeOffset(utc).ToUnixTimeMilliseconds();
        string day = utc.ToString("yyyy-MM-dd");
        string rows = "";
        foreach (string key in new[] { "hum_air", "rain", "soil_hum", "soil_temp", "temp_air", "temp_1", "temp_2", "temp_3" })
        {
            rows += "9e5664a0-73de-11ee-9dd7-ff55945273b1," + key + "," + ts + ",10\n";
        }
        // Invariant formatting keeps a decimal point in the numbers, since a comma would split a
        // value into another CSV column.
        rows += FormattableString.Invariant($"9e5664a0-73de-11ee-9dd7-ff55945273b1,dist_rel,{ts},{dist_rel}\nd8fffca0-8b9f-11ee-b069-b374078965de,stav,{ts},{stav}\n");
        string weather = FormattableString.Invariant($"clouds,{clouds};wind_dir,{wind_dir};wind_spd,{wind_spd};precip,{precip};snow,{snow};vis,10;sunrise,{day} 03:00;sunset,{day} 19:00");
        // The pairs are split on ';' and then on ','. The sunrise and sunset values hold a space
        // but no comma, so keyValue has two parts for each pair.
        foreach (string pair in weather.Split(';'))
        {
            string[] keyValue = pair.Split(',');
            rows += "86f69a60-d030-11ee-abeb-8f1f346b1bbd," + keyValue[0] + "," + ts + "," + keyValue[1] + "\n";
        }
        return rows;
    }

    private void StartMainScene(string records)
    {
        File.WriteAllText(data, "view,key,ts,value\n" + records);
        // The order is file, then server, then scene and frames, so the server already holds the
        // records when the scene runs its first frame.
        server = Telemetry.Start(settings => settings.DataFile = data);
        Scenes.MainScene();
        Host.Frame(0.02f);
        Host.Settle();
        Host.Run(0.5f);
    }

    private static T Find<T>(string name) => Host.Find(name).GetComponent<T>();

    private static VolumetricClouds Clouds()
    {
        // TryGet's bool is dropped, so a profile without VolumetricClouds makes this return null.
        Find<UnityEngine.Rendering.Volume>("Volume").profile.TryGet(out VolumetricClouds clouds);
        return clouds;
    }

    [Fact]
    public void LiveData_DrawsWaterSkyWindAndSun()
    {
        StartMainScene(Record(new DateTime(2024, 6, 10, 17, 0, 0, DateTimeKind.Utc), 40f, 152f, 50f, 90f, 5f, 0f, 0f));
        Enviroment env = Find<Enviroment>("Enviroment");
        DayNight dayNight = Find<DayNight>("DayNight");
        VolumetricClouds clouds = Clouds();

        // Level 152: 45.3 + 30 x 0.05 + 2 x 0.01; the Tune objects at 44.9 + 40 x 0.05 (+ 0.02).
        Assert.False(env.River.activeSelf);
        Assert.True(env.River1.activeSelf && env.Tune.activeSelf && env.TuneUnderWater.activeSelf);
        Assert.Equal(46.82f, env.River1.transform.position.y, 3);
        Assert.Equal(46.92f, env.Tune.transform.position.y, 3);
        Assert.Equal(46.9f, env.TuneUnderWater.transform.position.y, 3);

        Assert.False(env.Rain_Effect.activeSelf || env.Snow_Effect.activeSelf);
        Assert.Same(env.PalleteWithout, env.MainTerrain.terrainData.terrainLayers);
        Assert.Equal(0.1f, clouds.densityMultiplier.value);
        // With clouds 50, 49 x 0.3 / 99 is about 0.1485, so shapeFactor should be about 0.8515.
        Assert.Equal(1f - 49f * 0.3f / 99f, clouds.shapeFactor.value, 4);

        Assert.Equal(30f, clouds.orientation.value.customValue);
        // The wind speed 5 appears as 250 in the clouds, as 5 on both water surfaces and as 18 in
        // the tree wind, that is 5 x 50 and 5 x 3.6.
        Assert.Equal(250f, clouds.globalWindSpeed.value.customValue, 3);
        Assert.Equal(5f, env.river.ripplesWindSpeed);
        Assert.Equal(5f, env.FloodRiver.ripplesWindSpeed);
        Assert.Equal(18f, env.WindTreeObject.GetComponent<NM_Wind>().WindSpeed, 3);
        // Comparing by angle under 0.01 degrees does not depend on which Euler triple the rotation
        // would read back as.
        Assert.True(Quaternion.Angle(Quaternion.Euler(0f, 330f, 0f), env.WindTreeObject.transform.rotation) < 0.01f);

        // Two hours before sunset the sun is low at 18.75 degrees, near summer's warm 3200 K end:
        // 6000 - 2800 x (90 - 18.75) / 95.
        Assert.Equal(25500f, dayNight.Sun.intensity);
        Assert.True(dayNight.Sun.enabled);
        Assert.False(dayNight.Moon.enabled);
        Assert.Equal(18.75f, dayNight.sunAngle, 3);
        Assert.True(Quaternion.Angle(Quaternion.Euler(18.75f, 234f, 90f), dayNight.Sun.transform.rotation) < 0.01f);
        // (90 - 18.75) / 95 is 0.75, so the expected temperature is 6000 - 2100 = 3900.
        Assert.Equal(3900f, dayNight.Sun.colorTemperature, 1);
    }

    [Fact]
    public void FloodAtNightWithSnow_ShowsRiverHidesTuneAndLightsTheMoon()
    {
        StartMainScene(Record(new DateTime(2024, 1, 10, 21, 0, 0, DateTimeKind.Utc), 40f, 190f, 80f, 90f, 5f, 0f, 1f));
        Enviroment env = Find<Enviroment>("Enviroment");
        DayNight dayNight = Find<DayNight>("DayNight");

        Assert.True(env.River.activeSelf);
        Assert.False(env.River1.activeSelf || env.Tune.activeSelf || env.TuneUnderWater.activeSelf);
        // Reading 152 in the first test as 30 x 5 + 2, 190 is 38 x 5 + 0, which gives 45.3 + 38 x
        // 0.05 = 47.2.
        Assert.Equal(47.2f, env.River.transform.position.y, 3);

        Assert.True(env.Snow_Effect.activeSelf);
        Assert.False(env.Rain_Effect.activeSelf);
        Assert.Same(env.PalleteWithSnow, env.MainTerrain.terrainData.terrainLayers);
        Assert.Equal(0.2f, Clouds().densityMultiplier.value);

        // Two hours into the eight-hour night from 19:00 to 03:00.
        Assert.True(dayNight.night);
        Assert.True(dayNight.Moon.enabled);
        Assert.False(dayNight.Sun.enabled);
        Assert.Equal(137.5f, dayNight.moonAngle, 3);
    }

    [Fact]
    public void Refreshes_SetRiverAndBothTuneObjectsAndKeepTheTreeHeading()
    {
        // No server is started here: the scene is built, the converter's values are set by hand
        // and each refresh method is called directly.
        Scenes.MainScene();
        Host.Frame(0.02f);
        Enviroment env = Find<Enviroment>("Enviroment");
        TimestampConverter time = Find<TimestampConverter>("TimestampConverter");

        time.stavValue = 200f;
        env.UpgradeHeightAfterCall();
        Assert.True(env.River.activeSelf);
        Assert.False(env.River1.activeSelf || env.Tune.activeSelf || env.TuneUnderWater.activeSelf);

        time.stavValue = 100f;
        time.dist_relValue = 30f;
        env.UpgradeHeightAfterCall();
        Assert.False(env.River.activeSelf);
        Assert.True(env.River1.activeSelf && env.Tune.activeSelf && env.TuneUnderWater.activeSelf);
        // dist_rel 30 gives 44.9 + 30 x 0.05 = 46.4, against 46.9 for dist_rel 40 in the first
        // test.
        Assert.Equal(46.4f, env.TuneUnderWater.transform.position.y, 3);

        time.Wind_Direction = 200f;
        env.UpgradeVolumetricClouds();
        // The second call must leave the heading at 80 degrees, so a rotation that was added on
        // each call instead of set would fail here.
        env.UpgradeVolumetricClouds();
        Assert.True(Quaternion.Angle(Quaternion.Euler(0f, 80f, 0f), env.WindTreeObject.transform.rotation) < 0.01f);
    }
}
