// Stand-in for the voxel terrain engine: in-memory grids and textures that the host registers;
// loads and tear-downs run on a later frame.
using System;
using System.Collections.Generic;
using Tomato.DownLoadManage;
using UnityEngine;

namespace VoxelTerrainCore
{
    public class TerrainMgr
    {
        public static readonly TerrainMgr Instance = new();

        public readonly Dictionary<string, TerrainMap> Resources = new();
        public bool isLoaderFromAssetBundle, preLoader;

        public void Init(bool isLoaderFromAssetBundle, bool preLoader) =>
            (this.isLoaderFromAssetBundle, this.preLoader) = (isLoaderFromAssetBundle, preLoader);

        public bool HasTerrain() => TerrainMap.current != null;

        public void DestroyTerrain(Action finished, bool flag)
        {
            DownloadResourceCoroutine.Instance.RunNextFrame(() =>
            {
                TerrainMap.current = null;
                finished();
            });
        }

        public void LoadPlayModeTerrain(string resourceId, Camera camera, DefaultLoadTerrainEvent loadEvent)
        {
            DownloadResourceCoroutine.Instance.RunNextFrame(() =>
            {
                if (!this.Resources.TryGetValue(resourceId, out var terrain))
                {
                    loadEvent.Finished(false, null);
                    return;
                }
                loadEvent.Progress?.Invoke(1f);
                TerrainMap.current = terrain;
                loadEvent.Finished(true, new GameObject(resourceId));
            });
        }
    }

    public record DefaultLoadTerrainEvent(Action<bool, GameObject> Finished, Action<float> Progress);

    public class LightBaseManager
    {
        public static LightBaseManager Instance;
    }

    public class LightPlayManager : LightBaseManager { }

    public enum BrushShape { Square, Circle }

    // Heights on a grid of unit cells: heights[x, z] stands at world (x, z).
    public class HeightMapTerrain(float[,] heights)
    {
        protected readonly float[,] heights = heights;

        public List<Vector3> GetVertices(BrushShape brushShape, Vector3 position, Vector3 size)
        {
            var vertices = new List<Vector3>();
            for (int x = 0; x < this.heights.GetLength(0); x++)
            {
                for (int z = 0; z < this.heights.GetLength(1); z++)
                {
                    // Distances from the centre in half-sizes of the box: 1 is its edge.
                    float dx = Math.Abs(x - position.x) * 2 / size.x, dz = Math.Abs(z - position.z) * 2 / size.z;
                    if (brushShape == BrushShape.Square ? dx <= 1 && dz <= 1 : dx * dx + dz * dz <= 1)
                    {
                        vertices.Add(new Vector3(x, this.heights[x, z], z));
                    }
                }
            }
            return vertices;
        }
    }

    // A loaded terrain: its heights, water levels (NaN outside water areas) and the texture layers
    // painted on each cell.
    public class TerrainMap(float[,] heights, float[,] water, int[,][] textureLayers) : HeightMapTerrain(heights)
    {
        internal static TerrainMap current;
        internal readonly float[,] water = water;
        private readonly int[,][] textureLayers = textureLayers;
        public bool _IsShowOcean;

        public Light dirLight;

        public static TerrainMap GetInstance() => current;

        public void UpdateDirLight(Light dirLight) => this.dirLight = dirLight;

        // The cell that holds a world point; false off the grid.
        internal bool TryGetCell(float x, float z, out int cellX, out int cellZ)
        {
            cellX = (int)Math.Floor(x);
            cellZ = (int)Math.Floor(z);
            return cellX >= 0 && cellZ >= 0 && cellX < this.heights.GetLength(0) && cellZ < this.heights.GetLength(1);
        }

        public bool TryGetHeight(Vector2 position, out float height)
        {
            bool onGrid = this.TryGetCell(position.x, position.y, out int x, out int z);
            height = onGrid ? this.heights[x, z] : 0;
            return onGrid;
        }

        public void GetTextureIdListByWorldPos(Vector3 position, ref List<int> textureIds, ref int blendIdx)
        {
            if (this.TryGetCell(position.x, position.z, out int x, out int z))
            {
                textureIds.AddRange(this.textureLayers[x, z]);
            }
        }
    }

    public class AreaWaterHelper
    {
        // The range is not used.
        public void GetAreaWaterHeight(TerrainMap terrain, int x, int z, float range, ref float height)
        {
            if (terrain.TryGetCell(x, z, out x, out z) && !float.IsNaN(terrain.water[x, z]))
            {
                height = terrain.water[x, z];
            }
        }
    }

    public record TextureInfo(uint uTextureID);

    public class MaterialMgr
    {
        public static readonly MaterialMgr Instance = new();

        public readonly List<TextureInfo> Layers = new();

        public List<TextureInfo> GetTextureInfoListByIndexList(List<int> indexes) =>
            indexes.Count == 0 ? null : indexes.ConvertAll(index => this.Layers[index]);
    }

    public record TextureDataBase(string strName);

    public class TextureManager
    {
        public static readonly TextureManager Instance = new();

        public readonly Dictionary<uint, TextureDataBase> Textures = new();

        public TextureDataBase GetTextureDataBase(uint uTextureID) => this.Textures[uTextureID];
    }
}

namespace VoxelTerrainCore.Ceto
{
    public class CetoWaterMannager
    {
        public static readonly CetoWaterMannager Instance = new();
        public readonly Ocean oceanInstance = new();
    }

    public class Ocean
    {
        public float level;
    }
}
