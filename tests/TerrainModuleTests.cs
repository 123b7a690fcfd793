/*
 * Tests the terrain module against the in-memory stub engine on a two-cell terrain whose values
 * the tests trace by hand. xUnit builds a fresh instance for each test, so the constructor resets
 * state that the static singletons keep between tests: the message listeners, any current terrain,
 * and the terrains registered as "a" and "c". Engine work is queued on the download coroutine, so
 * a test calls RunFrames before it checks what a load changed.
 */
using System;
using System.Collections.Generic;
using TerrainModulePlugin;
using Tomato.DownLoadManage;
using Tomato.Modularity;
using UnityEngine;
using VoxelTerrainCore;
using VoxelTerrainCore.Ceto;
using Xunit;

public class TerrainModuleTests
{
    // Cell (0, 0): height 1, water 3, texture layers 0 and 1; cell (1, 0): height 2, no water or texture.
    private readonly TerrainMap map = new(new float[,] { { 1 }, { 2 } }, new[,] { { 3f }, { float.NaN } }, new[,] { { new[] { 0, 1 } }, { new int[0] } });
    private readonly TerrainModule module = new();

    public TerrainModuleTests()
    {
        // Listeners is static, so without this a module from an earlier test could still answer
        // broadcasts.
        MessageHelper.Listeners.Clear();
        this.module.Initialize(null);
        TerrainMgr.Instance.DestroyTerrain(() => { }, false);
        RunFrames();
        TerrainMgr.Instance.Resources["a"] = this.map;
        TerrainMgr.Instance.Resources["c"] = new(null, null, null);
    }

    /// <summary>
    /// Loops because Update runs only the steps queued before it and returns true when those steps
    /// queued more.
    /// </summary>
    private static void RunFrames()
    {
        while (DownloadResourceCoroutine.Instance.Update())
        {
        }
    }

    [Fact]
    public void InitializeKeepsFlagsAndSetsALightManagerOnce()
    {
        Assert.False(TerrainMgr.Instance.preLoader);
        LightBaseManager.Instance = null;
        new TerrainModule().Initialize(true);
        Assert.True(TerrainMgr.Instance.isLoaderFromAssetBundle && TerrainMgr.Instance.preLoader);
        var installed = Assert.IsType<LightPlayManager>(LightBaseManager.Instance);
        new TerrainModule().Initialize(false);
        Assert.Same(installed, LightBaseManager.Instance);
        Assert.Throws<InvalidCastException>(() => new TerrainModule().Initialize("yes"));
    }

    [Fact]
    public void FactoryLoadsRunInRequestOrderEachAfterATearDown()
    {
        Assert.Throws<InvalidCastException>(() => this.module.Load("a", null, null, "not a camera"));
        var results = new List<string>();
        foreach (var id in new[] { "a", "a", "x", "c" })
        {
            // Progress records whether a terrain is still current. The stub sets
            // TerrainMap.current only after it reports progress, so getting "progress" every time
            // means each load ran after a tear-down, including the second "a".
            this.module.Load(id, (ok, terrain) => results.Add($"{ok}:{terrain?.name}"),
                progress => results.Add(TerrainMgr.Instance.HasTerrain() ? "progress over a terrain" : "progress"));
        }
        Assert.Equal("a", this.module.GetBuildParam(null));
        RunFrames();
        // "x" is not registered, so the stub reports failure with a null object: this gives
        // "False:" and no progress entry.
        Assert.Equal(new[] { "progress", "True:a", "progress", "True:a", "False:", "progress", "True:c" }, results);
        Assert.Equal("c", this.module.GetBuildParam(null));
    }

    [Fact]
    public void LoadByMessageIsQueuedAndReplacesTheTerrain()
    {
        this.module.Load("a", null, null);
        MessageHelper.Broadcast("TerrainModulePlugin_LoadNDRTerrain", "c");
        RunFrames();
        this.module.Destroy();
        // After Destroy this broadcast is expected to reach no listener, so the current terrain
        // and the build parameter both stay at "c".
        MessageHelper.Broadcast("TerrainModulePlugin_LoadNDRTerrain", "a");
        Assert.Same(TerrainMgr.Instance.Resources["c"], TerrainMap.GetInstance());
        Assert.Equal("c", this.module.GetBuildParam(null));
    }

    [Fact]
    public void SetDirLightReachesTheCurrentTerrain()
    {
        var light = new Light();
        this.module.SetDirLight(light);
        this.module.Load("a", null, null);
        RunFrames();
        this.module.SetDirLight(light);
        Assert.Same(light, this.map.dirLight);
    }

    [Fact]
    public void TerrainHeightOnAndOffTheTerrain()
    {
        Assert.True(this.module.GetTerrainHeight(this.map, 1.5f, 0.5f, out float height));
        Assert.Equal(2, height);
        Assert.False(this.module.GetTerrainHeight(this.map, 2.5f, 0.5f, out _));
    }

    [Fact]
    public void WaterHeightIsTheHigherOfAreaWaterAndTheShownOcean()
    {
        float Water(float x, bool showOcean, float oceanLevel)
        {
            this.map._IsShowOcean = showOcean;
            CetoWaterMannager.Instance.oceanInstance.level = oceanLevel;
            return this.module.GetWaterHeight(this.map, x, 0.5f, out float height) ? height : -1;
        }
        // Cell (0, 0) holds water 3, so it gives 3 with the ocean hidden and max(3, level) when
        // the ocean is shown. Cell (1, 0) holds NaN, so only a shown ocean gives a height there;
        // with no ocean the call returns false, recorded as -1.
        Assert.Equal(new float[] { 3, 5, 3, 1, -1 },
            new[] { Water(0.9f, false, 5), Water(0.9f, true, 5), Water(0.9f, true, 1), Water(1.5f, true, 1), Water(1.5f, false, 1) });
    }

    [Fact]
    public void HeightMapVerticesUnderABrush()
    {
        // A unit box reaches 0.5 each way from (0, 0). Cell (0, 0) has dx 0 and is inside; cell
        // (1, 0) has dx 1 * 2 / 1 = 2 and falls outside.
        var vertices = this.module.GetHeightMapTerrainVertices(this.map, BrushShape.Square, new Vector3(0, 0, 0), new Vector3(1, 0, 1));
        Assert.Equal(new[] { new Vector3(0, 1, 0) }, vertices);
    }

    [Fact]
    public void TexturesPaintedAtAPoint()
    {
        MaterialMgr.Instance.Layers.AddRange(new[] { new TextureInfo(7), new TextureInfo(9) });
        TextureManager.Instance.Textures[7] = new TextureDataBase("grass");
        TextureManager.Instance.Textures[9] = new TextureDataBase("rock");
        var textures = this.module.GetTextureUseInTerrain(this.map, new Vector3(0.5f, 0, 0.5f));
        Assert.Equal(new[] { "7 grass", "9 rock" }, textures.ConvertAll(texture => $"{texture.uid} {texture.name}"));
        // Cell (1, 0) lists no layers, and the stub material manager gives null for an empty index
        // list. At x 5 the point is off the grid, so no ids are added and the result is null as
        // well.
        Assert.Null(this.module.GetTextureUseInTerrain(this.map, new Vector3(1.5f, 0, 0.5f)));
        Assert.Null(this.module.GetTextureUseInTerrain(this.map, new Vector3(5, 0, 0.5f)));
    }
}
