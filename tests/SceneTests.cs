/*
 * Tests the scripts that need no server by building their objects in code, as a scene would, and
 * running frames through the static Host. The tests cover the model carousel, the seasonal tree
 * swap and its undo on quit, the orbiting camera and the terrain palette toggle.
 */
using System;
using System.Linq;
using UnityEngine;
using Xunit;

// The engine stand-in is static, as Unity is: one scene at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// The jobs that need no server: each test builds its objects as a scene would and runs the frames.
/// </summary>
public class SceneTests
{
    public SceneTests()
    {
        // xUnit builds a new instance for each test, so every test runs after Host.Reset.
        Host.Reset();
    }

    [Fact]
    public void NextPrevious_ShowsTheSavedModelAloneAndWrapsBothWays()
    {
        // With the saved choice 1, the first frame should show Model1 alone.
        PlayerPrefs.SetInt("ModelSelected", 1);
        GameObject carousel = new GameObject("Models");
        GameObject[] models = Enumerable.Range(0, 3).Select(i => new GameObject("Model" + i)).ToArray();
        foreach (GameObject model in models)
        {
            model.transform.parent = carousel.transform;
        }
        NextPrevious next = carousel.AddComponent<NextPrevious>();

        Host.Frame(0.02f);
        Assert.Equal(new[] { false, true, false }, models.Select(m => m.activeSelf));

        // Two left steps from 1 go to 0 and then wrap to 2; one right step from 2 wraps to 0.
        next.ToggleLeft();
        next.ToggleLeft();
        Assert.Equal(new[] { false, false, true }, models.Select(m => m.activeSelf));

        next.ToggleRight();
        Assert.Equal(new[] { true, false, false }, models.Select(m => m.activeSelf));
    }

    [Fact]
    public void ReplaceTree_PutsTheSeasonsPrefabAtScaledPositionsAndQuitRestores()
    {
        GameObject ground = new GameObject("Terrain");
        ground.transform.position = new Vector3(100f, 0f, 200f);
        Terrain terrain = ground.AddComponent<Terrain>();
        terrain.terrainData = new TerrainData { size = new Vector3(1000f, 600f, 1000f) };
        // Positions are normalized to the terrain, so the oak is expected at x 100 + 0.5 x 1000 =
        // 600 and z 200 + 0.25 x 1000 = 450, and its rotation of pi/2 radians as 90 degrees about
        // y.
        TreeInstance oak = new TreeInstance { position = new Vector3(0.5f, 0f, 0.25f), rotation = (float)Math.PI / 2f, prototypeIndex = 0 };
        // Each season array holds one prefab, so prototype 1 has none; the pine's entry is
        // expected unchanged while the oak's is replaced.
        TreeInstance pine = new TreeInstance { position = new Vector3(0.1f, 0f, 0.1f), prototypeIndex = 1 };
        terrain.terrainData.treeInstances = new[] { oak, pine };
        ReplaceTree replace = ground.AddComponent<ReplaceTree>();
        replace.SummerTrees = new[] { Host.Prefab("OakSummer") };
        replace.AutumnTrees = new[] { Host.Prefab("OakAutumn") };
        replace.WinterTrees = new[] { Host.Prefab("OakWinter") };
        Host.Frame(0.02f);

        // G, H and J pick summer, autumn and winter.
        Host.PressKey(KeyCode.G);
        Host.Frame(0.02f);
        Transform summer = Host.Find("OakSummer(Clone)").transform;
        Assert.Equal(600f, summer.position.x, 3);
        Assert.Equal(450f, summer.position.z, 3);
        Assert.True(Quaternion.Angle(Quaternion.Euler(0f, 90f, 0f), summer.rotation) < 0.01f);
        Assert.Same(terrain.transform, summer.parent);
        Assert.Equal(pine, terrain.terrainData.treeInstances[1]);
        Assert.NotEqual(oak, terrain.terrainData.treeInstances[0]);

        // A second season takes the first one's place, at the original trees' positions.
        Host.PressKey(KeyCode.H);
        Host.Frame(0.02f);
        Assert.Null(Host.Find("OakSummer(Clone)"));
        // Assert.Single also checks that exactly one autumn clone exists.
        Assert.Equal(600f, Assert.Single(Host.Objects, o => o.name == "OakAutumn(Clone)").transform.position.x, 3);
        Host.PressKey(KeyCode.J);
        Host.Frame(0.02f);
        Assert.Null(Host.Find("OakAutumn(Clone)"));
        Assert.NotNull(Host.Find("OakWinter(Clone)"));

        // Quit should put back the original tree instances, equal entry by entry.
        Host.Quit();
        Assert.Equal(new[] { oak, pine }, terrain.terrainData.treeInstances);
    }

    [Fact]
    public void RotationCamera_OrbitsAtDistanceLookingAtTheTarget()
    {
        GameObject target = new GameObject("Target");
        target.transform.position = new Vector3(10f, 0f, 10f);
        GameObject camera = new GameObject("Camera");
        // The camera starts 6 units from the target but distance is 8, so the final check is on
        // the set distance, not the starting gap.
        camera.transform.position = new Vector3(10f, 0f, 4f);
        RotationCamera orbit = camera.AddComponent<RotationCamera>();
        orbit.target = target.transform;
        orbit.orbitSpeed = 30f;
        orbit.distance = 8f;

        Host.Run(3f);

        // 30 degrees a second for 3 s: a quarter turn, so the camera looks along +x.
        Assert.Equal(8f, (target.transform.position - camera.transform.position).magnitude, 3);
        // After a quarter turn the camera sits on the target's -x side, at 10 - 8 = 2 in x and 10
        // in z.
        Assert.Equal(2f, camera.transform.position.x, 3);
        Assert.Equal(10f, camera.transform.position.z, 3);
        Assert.True(Quaternion.Angle(Quaternion.Euler(0f, 90f, 0f), camera.transform.rotation) < 0.01f);
    }

    [Fact]
    public void TerrainChnage_StartsOnPalette1AndSpaceSwapsPalettes()
    {
        GameObject ground = new GameObject("Terrain");
        Terrain terrain = ground.AddComponent<Terrain>();
        terrain.terrainData = new TerrainData();
        TerrainChnage change = ground.AddComponent<TerrainChnage>();
        change.palette1 = new[] { new TerrainLayer { name = "Grass" } };
        change.palette2 = new[] { new TerrainLayer { name = "Dry grass" } };

        Host.Frame(0.02f);
        // Assert.Same checks that this very array is assigned, not a copy of it.
        Assert.Same(change.palette1, terrain.terrainData.terrainLayers);

        // Each Space press swaps to the other palette, so two presses return to palette1.
        Host.PressKey(KeyCode.Space);
        Host.Frame(0.02f);
        Assert.Same(change.palette2, terrain.terrainData.terrainLayers);

        Host.PressKey(KeyCode.Space);
        Host.Frame(0.02f);
        Assert.Same(change.palette1, terrain.terrainData.terrainLayers);
    }
}
