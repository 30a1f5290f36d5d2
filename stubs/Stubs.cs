// Plain stand-ins for what hosts the plugin and isn't here: the BepInEx plugin loader, the Unity
// engine and the game's PlayerUI. Only the members that the plugin calls.
using System;
#pragma warning disable CS9113 // a stand-in ignores what the host would use

namespace BepInEx
{
    public class BepInPlugin(string guid, string name, string version) : Attribute { }

    public class BepInDependency(string guid, BepInDependency.DependencyFlags flags) : Attribute
    {
        public enum DependencyFlags { SoftDependency = 2 }
    }

    public class PluginInfo { public string Location; }

    public abstract class BaseUnityPlugin : UnityEngine.MonoBehaviour
    {
        protected Logging.ManualLogSource Logger { get; } = new();
        protected Configuration.ConfigFile Config { get; } = new();
        public PluginInfo Info => new() { Location = GetType().Assembly.Location };
    }
}

namespace BepInEx.Configuration
{
    public class ConfigFile
    {
        /// <summary>
        /// Bind here ignores section, key and description and returns a new entry holding the
        /// default. BepInEx instead reads the value from a config file and saves it there.
        /// </summary>
        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description)
            => new() { Value = defaultValue };
    }

    public class ConfigEntry<T> { public T Value { get; set; } }
}

namespace BepInEx.Logging
{
    public class ManualLogSource
    {
        public void LogInfo(object data) => Console.WriteLine($"[Info] {data}");
        public void LogWarning(object data) => Console.WriteLine($"[Warning] {data}");
    }
}

namespace UnityEngine
{
    public class MonoBehaviour { }

    public class Texture2D(int width, int height) { public string name; }

    public static class ImageConversion
    {
        /// <summary>
        /// LoadImage here returns true and leaves the texture untouched, while Unity decodes the
        /// image bytes into the texture and resizes it.
        /// </summary>
        public static bool LoadImage(Texture2D tex, byte[] data) => true;
    }

    // Moved by the host.
    public static class Time { public static float time; }

    public static class Screen { public static int width = 1920, height = 1080; }

    public struct Rect(float x, float y, float width, float height) { }

    public struct Color(float r, float g, float b, float a) { public float a = a; }

    public static class GUI
    {
        public static Color color;

        public static void DrawTexture(Rect position, Texture2D image)
            => Console.WriteLine($"draw {image.name} alpha {color.a:F2}");
    }
}

namespace Tableflip
{
    // The local player's HUD: vitals events call the handlers; OnGUI runs every frame.
    public class PlayerUI : UnityEngine.MonoBehaviour
    {
        public float Health = 100, MaxHealth = 100;

        private void Vitals_OnDamaged() { }
        private void Vitals_OnHealthChanged() { }
        public void OnGUI() { }

        public void TakeDamage(float amount)
        {
            Health -= amount;
            Vitals_OnDamaged();
            Vitals_OnHealthChanged();
        }
    }
}
