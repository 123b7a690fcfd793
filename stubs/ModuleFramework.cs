// Stand-in for the game's module framework, its resource coroutine and the custom-type interface.
using System;
using System.Collections.Generic;
using Tomato.DownLoadManage;
using UnityEngine;

namespace Tomato.Modularity
{
    public class ModuleAttribute : Attribute
    {
        public string ModuleName;
        public bool OnDemand;
    }

    public interface IModule
    {
        void Initialize(object parameter);
        void Destroy();
    }

    public static class MessageHelper
    {
        // Public so that a host can clear them.
        public static readonly Dictionary<string, Delegate> Listeners = new();

        public static void AddListener<T>(string name, Action<T> listener) =>
            Listeners[name] = Delegate.Combine(Listeners.GetValueOrDefault(name), listener);

        public static void RemoveListener<T>(string name, Action<T> listener) =>
            Listeners[name] = Delegate.Remove(Listeners.GetValueOrDefault(name), listener);

        // How another module sends a message of that name to its listeners.
        public static void Broadcast<T>(string name, T arg) =>
            (Listeners.GetValueOrDefault(name) as Action<T>)?.Invoke(arg);
    }
}

namespace Tomato.DownLoadManage
{
    // Runs the engine's resource work a step per frame, as Unity runs coroutines.
    public class DownloadResourceCoroutine
    {
        public static DownloadResourceCoroutine Instance;
        private readonly List<Action> steps = new();

        public void RunNextFrame(Action step) => this.steps.Add(step);

        // Runs one frame's steps; true while more are pending.
        public bool Update()
        {
            var frame = this.steps.ToArray();
            this.steps.Clear();
            Array.ForEach(frame, step => step());
            return this.steps.Count > 0;
        }
    }
}

namespace TerrainCommon
{
    public static class ModuleUtils
    {
        public static void CreateDownloadResourceCoroutineInstance() => DownloadResourceCoroutine.Instance ??= new();
    }
}

namespace CustomTypeInterface
{
    public interface ICustomTypeFactory
    {
        string GetBuildParam(GameObject obj);
        List<string> GetDependResourceIDs(GameObject go);
        void Load(string buildParam, Action<bool, GameObject> loadFinished, Action<float> loadProgress, object data = null);
    }

    public struct TextureInfoStruct
    {
        public uint uid;
        public string name;
    }
}
