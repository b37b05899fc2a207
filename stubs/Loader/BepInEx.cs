/*
 * Stand-in for the plug-in loader: BaseUnityPlugin with its Logger, the BepInPlugin attribute,
 * ManualLogSource writing to the console, and a chainloader that finds the [BepInPlugin] class in
 * an assembly and adds it to a GameObject, as the loader does when the game starts.
 */
using System;
using System.Linq;
using System.Reflection;
using UnityEngine;

namespace BepInEx.Logging
{
    public class ManualLogSource
    {
        public string SourceName { get; }

        public ManualLogSource(string sourceName) { SourceName = sourceName; }

        private void Log(string level, object data) => Console.WriteLine($"[{level,-7}:{SourceName,10}] {data}");

        public void LogError(object data) => Log("Error", data);
        public void LogWarning(object data) => Log("Warning", data);
        public void LogInfo(object data) => Log("Info", data);
        public void LogDebug(object data) => Log("Debug", data);
    }
}

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class BepInPlugin : Attribute
    {
        public string GUID { get; }
        public string Name { get; }
        public Version Version { get; }

        public BepInPlugin(string GUID, string Name, string Version)
        {
            this.GUID = GUID;
            this.Name = Name;
            this.Version = new Version(Version);
        }
    }

    public abstract class BaseUnityPlugin : MonoBehaviour
    {
        protected BaseUnityPlugin()
        {
            var info = GetType().GetCustomAttribute<BepInPlugin>();
            Logger = new Logging.ManualLogSource(info?.Name ?? GetType().Name);
        }

        protected Logging.ManualLogSource Logger { get; }
    }
}

namespace BepInEx.Bootstrap
{
    public static class Chainloader
    {
        private static GameObject _manager;

        /// <summary>Loads the plug-in assembly at dllPath and starts each [BepInPlugin] class in it.</summary>
        public static BaseUnityPlugin[] LoadPlugins(string dllPath)
        {
            Assembly assembly = Assembly.LoadFrom(dllPath);
            if (_manager == null)
            {
                _manager = new GameObject("BepInEx_Manager");
                UnityEngine.Object.DontDestroyOnLoad(_manager);
            }
            return assembly.GetTypes()
                .Where(t => typeof(BaseUnityPlugin).IsAssignableFrom(t) && t.IsDefined(typeof(BepInPlugin)))
                .Select(t => (BaseUnityPlugin)_manager.AddComponent(t))
                .ToArray();
        }
    }
}
