// Stand-in for the BepInEx loader: the plugin attribute, the plugin base class and its console log.
using System.Reflection;

namespace BepInEx
{
    public class BepInPlugin : System.Attribute
    {
        public readonly string Name;
        public BepInPlugin(string guid, string name, string version) => Name = name;
    }

    public class BaseUnityPlugin : UnityEngine.MonoBehaviour
    {
        protected Logging.ManualLogSource Logger { get; }

        protected BaseUnityPlugin() => Logger = new(GetType().GetCustomAttribute<BepInPlugin>().Name);
    }
}

namespace BepInEx.Logging
{
    public class ManualLogSource
    {
        private readonly string sourceName;
        public ManualLogSource(string sourceName) => this.sourceName = sourceName;
        public void LogInfo(object data) => System.Console.WriteLine($"[Info   :{sourceName}] {data}");
    }
}
