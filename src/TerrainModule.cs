/*
 * Loads voxel terrain on demand by resource id and answers height, water and texture queries
 * against a loaded terrain. Load requests come from callers or from a message channel and go
 * through CheckAndLoad. That method lets only one load run at a time and destroys any existing
 * terrain before the new one loads. A request arriving during a load is queued as a closure and
 * replayed from the finishing load's completion callback.
 */
using CustomTypeInterface;
using System;
using System.Collections.Generic;
using Tomato.DownLoadManage;
using Tomato.Modularity;
using UnityEngine;
using VoxelTerrainCore;
using VoxelTerrainCore.Ceto;

namespace TerrainModulePlugin
{
    [Module(ModuleName = "TerrainModulePlugin", OnDemand = true)]
    public class TerrainModule : IModule, ICustomTypeFactory
    {
        /// <summary>
        /// Set when CheckAndLoad accepts a request and cleared only inside Load's completion
        /// callback, so it stays true across the destroy and load steps.
        /// </summary>
        private bool loading = false;
        /// <summary>
        /// Each completion dequeues one action, which re-enters CheckAndLoad, so queued requests
        /// run one at a time in arrival order.
        /// </summary>
        private readonly Queue<Action> nextActionQueue = new Queue<Action>();

        public void Initialize(object parameter)
        {
            Debug.Log("TerrainModulePlugin.Initialize");
            TerrainCommon.ModuleUtils.CreateDownloadResourceCoroutineInstance();
            if (parameter != null)
            {
                // The parameter must be a boxed bool; any other non-null type throws
                // InvalidCastException here.
                bool preLoader = (bool)parameter;

                this.Init(true, preLoader);

                return;
            }
            this.Init(true);
            
        }

        private void Init(bool isLoaderFromAssetBundle = false, bool preLoader = false)
        {
            TerrainMgr.Instance.Init(isLoaderFromAssetBundle, preLoader);

            // An existing light manager is kept; a LightPlayManager is created only when none is
            // set.
            if (LightBaseManager.Instance == null)
            {
                LightBaseManager.Instance = new LightPlayManager();
            }

            // Messages on this channel start a load with no callbacks and, since data is null,
            // Camera.main.
            MessageHelper.AddListener<string>("TerrainModulePlugin_LoadNDRTerrain", OnReceiveLoadTerrainMessage);
        }

        public void Destroy()
        {
            MessageHelper.RemoveListener<string>("TerrainModulePlugin_LoadNDRTerrain", OnReceiveLoadTerrainMessage);
        }

        /// <summary>
        /// Set when a load is accepted, before it finishes, so GetBuildParam returns the most
        /// recently started id whatever object is passed.
        /// </summary>
        private string currentResourceId = null;

        private void OnReceiveLoadTerrainMessage(string resourceId)
        {
            this.Load(resourceId, null, null, data: null);
        }

        public string GetBuildParam(GameObject obj)
        {
            return currentResourceId;
        }

        public List<string> GetDependResourceIDs(GameObject go)
        {
            return null;
        }

        public void Load(string buildParam, Action<bool, GameObject> loadFinished, Action<float> loadProgress, System.Object data = null)
        {
            // A non-null data must be a Camera, or the cast throws.
            Camera camera = data == null ? Camera.main : (Camera)data;
            CheckAndLoad(buildParam, camera, loadProgress, loadFinished);
        }

        private void CheckAndLoad(string resourceId, Camera camera, Action<float> loadProgress, Action<bool, GameObject> loadFinished)
        {
            if (loading)
            {
                nextActionQueue.Enqueue(() => {
                    CheckAndLoad(resourceId, camera, loadProgress, loadFinished);
                });
                return;
            }
            loading = true;

            currentResourceId = resourceId;
            // The new load starts from the destroy callback, and loading stays true meanwhile, so
            // requests arriving then are queued.
            if (TerrainMgr.Instance.HasTerrain())
            {
                TerrainMgr.Instance.DestroyTerrain(() =>
                {
                    Load(resourceId, camera, loadProgress, loadFinished);
                }, false);
            }
            else
            {
                Load(resourceId, camera, loadProgress, loadFinished);
            }
        }

        private void Load(string resourceId, Camera camera, Action<float> loadProgress, Action<bool, GameObject> loadFinished)
        {
            var loadTerrainEvent = new DefaultLoadTerrainEvent(
                (bool success, GameObject terrain) => {
                    if (loadFinished != null)
                    {
                        loadFinished(success, terrain);
                    }

                    // Cleared after the caller's callback runs, so a load requested from inside
                    // loadFinished is queued and then dequeued immediately below.
                    loading = false;
                    if (nextActionQueue.Count > 0)
                    {
                        var action = nextActionQueue.Dequeue();
                        action();
                    }
                },
                loadProgress);
            TerrainMgr.Instance.LoadPlayModeTerrain(resourceId, camera, loadTerrainEvent);
        }

        public void SetDirLight(UnityEngine.Light dirLight)
        {
            if (TerrainMap.GetInstance() != null)
            {
                TerrainMap.GetInstance().UpdateDirLight(dirLight);
            }
        }

        public bool GetTerrainHeight(TerrainMap terrain, float posX, float posZ, out float height)
        {
            return terrain.TryGetHeight(new Vector2(posX, posZ), out height);
        }

        private readonly AreaWaterHelper areaWaterHelper = new AreaWaterHelper();
        public bool GetWaterHeight(TerrainMap terrain, float posX, float posZ, out float height)
        {
            // NaN marks "no water"; GetAreaWaterHeight may overwrite it by ref. Coordinates are
            // truncated toward zero, so 3.7 becomes 3 and -0.5 becomes 0.
            height = float.NaN;
            areaWaterHelper.GetAreaWaterHeight(terrain, (int)posX, (int)posZ, 1.0f, ref height);
            if(terrain._IsShowOcean )
            {
                // The ocean level wins when no area water was found or the ocean is higher: area
                // water at 2.0 with ocean at 5.0 yields 5.0.
                if(float.IsNaN(height) || CetoWaterMannager.Instance.oceanInstance.level > height)
                {
                    height = CetoWaterMannager.Instance.oceanInstance.level;
                }
            }

            if(!float.IsNaN(height))
            {
                return true;
            }
            return false;
        }

        public List<Vector3> GetHeightMapTerrainVertices(HeightMapTerrain terrain,BrushShape brushShape, Vector3 position,Vector3 size)
        {
            return terrain.GetVertices(brushShape,position,size);
        }


        public List<TextureInfoStruct> GetTextureUseInTerrain(TerrainMap terrain, Vector3 worldPosition)
        {
            float height = 0;
            // A point with no terrain height returns null before any texture lookup.
            if (!terrain.TryGetHeight(new Vector2(worldPosition.x,worldPosition.z),out height))
            {
                return null;
            }
            List<int> textureIdList = new List<int>();
            int blendIdx = 0;
            // blendIdx is filled by the call but not used afterwards.
            terrain.GetTextureIdListByWorldPos(worldPosition, ref textureIdList, ref blendIdx);
            List<TextureInfo> useTextureInfoList = MaterialMgr.Instance.GetTextureInfoListByIndexList(textureIdList);
            if (useTextureInfoList != null)
            {
                List<TextureInfoStruct> tempList = new List<TextureInfoStruct>();
                foreach (var tex in useTextureInfoList)
                {
                    TextureInfoStruct info = new TextureInfoStruct();
                    info.uid = tex.uTextureID;
                    // The display name comes from TextureManager's record for the same texture id
                    // that MaterialMgr returned.
                    TextureDataBase textureDataBase = TextureManager.Instance.GetTextureDataBase(tex.uTextureID);
                    info.name = textureDataBase.strName;
                    tempList.Add(info);
                }
                return tempList;
            }
            return null;
        }
    }
}
