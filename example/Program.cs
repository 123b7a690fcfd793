// Example host: plays the module framework's part for the terrain module.
using System;
using System.Linq;
using System.Reflection;
using CustomTypeInterface;
using Tomato.DownLoadManage;
using Tomato.Modularity;
using VoxelTerrainCore;

// Picks the module class by the name in its ModuleAttribute, not by its type name; First throws
// InvalidOperationException if no type carries that name.
var type = Assembly.Load("TerrainModulePlugin").GetTypes()
    .First(t => t.GetCustomAttribute<ModuleAttribute>()?.ModuleName == "TerrainModulePlugin");
var module = (IModule)Activator.CreateInstance(type);
module.Initialize(null);

TerrainMgr.Instance.Resources["hills"] = new TerrainMap(new float[,] { { 1, 2 }, { 3, 4 } }, null, null);
var factory = (ICustomTypeFactory)module;
factory.Load("hills", (ok, terrain) => Console.WriteLine($"Loaded: {ok}, {terrain?.name}"),
    progress => Console.WriteLine($"Progress: {progress:P0}"));
// The stub terrain manager runs loads on queued frames, so this loop pumps frames until one queues
// nothing further.
while (DownloadResourceCoroutine.Instance.Update())
{
}
Console.WriteLine($"Build param: {factory.GetBuildParam(null)}");
