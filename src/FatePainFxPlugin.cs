/*
 * Registers the plugin with BepInEx at load time. Awake binds the display and low-health settings
 * into static config entries, records the plugin folder, then adds postfixes to PlayerUI's damage
 * and health-change handlers that route to PainFxRuntime. Each patch is attempted on its own, so a
 * missing or failing target only logs a warning, and the other hook and the runtime setup still go
 * ahead. Finally it initializes PainFxRuntime and passes it the same Harmony instance to install
 * its frame pump.
 */
using System.IO;
using System.Reflection;
using BepInEx;
using BepInEx.Configuration;
using BepInEx.Logging;
using HarmonyLib;

namespace GarreRel.FatePainFx
{
    [BepInPlugin(Guid, Name, Version)]
    [BepInDependency("examplemodder.modmenu", BepInDependency.DependencyFlags.SoftDependency)]
    public sealed class FatePainFxPlugin : BaseUnityPlugin
    {
        public const string Guid = "garrerel.fatepainfx";
        public const string Name = "FATE Pain FX";
        public const string Version = "0.1.7";

        /// <summary>
        /// These are static so the patch callbacks, which run outside this instance, can read them.
        /// They stay null until Awake binds them.
        /// </summary>
        internal static ConfigEntry<bool> Enabled;
        internal static ConfigEntry<int> Design;
        internal static ConfigEntry<bool> Evolution;
        internal static ConfigEntry<float> Opacity;
        internal static ConfigEntry<float> FadeDuration;

        internal static ConfigEntry<bool> LowHealthEnabled;
        internal static ConfigEntry<float> LowHealthThreshold;
        internal static ConfigEntry<int> LowHealthDesign;
        internal static ConfigEntry<float> LowHealthOpacity;

        /// <summary>
        /// Log and LogWarning silently drop messages while this is null, that is, before Awake
        /// assigns it.
        /// </summary>
        private static ManualLogSource log;

        internal static void Log(string message)
        {
            if (log != null) log.LogInfo(message);
        }

        internal static void LogWarning(string message)
        {
            if (log != null) log.LogWarning(message);
        }

        private void Awake()
        {
            // This is assigned first so every later step, including failed patch attempts, can
            // report.
            log = Logger;

            Enabled = Config.Bind("Display", "Enabled", true,
                "Show a screen effect when the local player takes damage.");
            Design = Config.Bind("Display", "Design", 0,
                "Selected overlay family. Change this in FATE Mod Menu.");
            Evolution = Config.Bind("Display", "Evolution", true,
                "Use the related stronger variant when health is low.");
            Opacity = Config.Bind("Display", "Opacity", 0.72f,
                "Maximum overlay opacity, from 0 to 1.");
            FadeDuration = Config.Bind("Display", "FadeDuration", 0.8f,
                "Seconds for the overlay to fade away.");

            LowHealthEnabled = Config.Bind("Low health", "Enabled", true,
                "Show a second, fixed overlay that fades in as health falls from the "
                + "threshold (50% by default) to 0%.");
            // This is a fraction of health, not a percentage, so the default 0.5 means half
            // health.
            LowHealthThreshold = Config.Bind("Low health", "Threshold", 0.5f,
                "Health fraction where the warning starts fading in and paired designs "
                + "evolve. Change this with the 'Show warning below' slider in FATE "
                + "Mod Menu.");
            LowHealthDesign = Config.Bind("Low health", "Design", 13,
                "Warning overlay family. Change this in FATE Mod Menu.");
            LowHealthOpacity = Config.Bind("Low health", "Opacity", 0.5f,
                "Warning overlay opacity at 0% health, from 0 to 1.");

            // Info.Location is the plugin assembly's path, so this stores its containing folder
            // before the runtime is initialized.
            PainFxRuntime.PluginFolder = Path.GetDirectoryName(Info.Location);

            // This one Harmony instance, keyed by the plugin Guid, is shared by both hooks and the
            // frame pump.
            var harmony = new Harmony(Guid);
            try
            {
                // The handler is looked up by name, which also finds non-public methods. A null
                // result, when nothing matches, is handled by the check below rather than by the
                // catch.
                MethodInfo target = AccessTools.Method(
                    typeof(Tableflip.PlayerUI), "Vitals_OnDamaged");
                if (target == null)
                {
                    LogWarning("PAINFX_NO_DAMAGE_HOOK: PlayerUI.Vitals_OnDamaged was not found; "
                        + "damage overlays are unavailable.");
                }
                else
                {
                    harmony.Patch(target, postfix: new HarmonyMethod(
                        typeof(PainFxRuntime), nameof(PainFxRuntime.OnPlayerDamaged)));
                    Log("PAINFX_HOOK: PlayerUI.Vitals_OnDamaged patched");
                }
            }
            catch (System.Exception ex)
            {
                LogWarning($"PAINFX_HOOK_FAILED: could not patch PlayerUI.Vitals_OnDamaged: {ex.Message}");
            }

            // A separate try block means the health hook is still attempted even when the damage
            // hook threw.
            try
            {
                MethodInfo target = AccessTools.Method(
                    typeof(Tableflip.PlayerUI), "Vitals_OnHealthChanged");
                if (target == null)
                {
                    LogWarning("PAINFX_NO_HEALTH_HOOK: PlayerUI.Vitals_OnHealthChanged was not "
                        + "found; the warning only polls.");
                }
                else
                {
                    harmony.Patch(target, postfix: new HarmonyMethod(
                        typeof(PainFxRuntime), nameof(PainFxRuntime.OnPlayerHealthChanged)));
                    Log("PAINFX_HOOK: PlayerUI.Vitals_OnHealthChanged patched");
                }
            }
            catch (System.Exception ex)
            {
                LogWarning("PAINFX_HEALTH_HOOK_FAILED: could not patch "
                    + $"PlayerUI.Vitals_OnHealthChanged: {ex.Message}");
            }

            // This runs after both patches are attempted, whatever their outcome, so the runtime
            // starts even with no hooks installed.
            PainFxRuntime.Initialize();
            PainFxRuntime.InstallFramePump(harmony);
            Log($"PAINFX_LOADED {Version} (guid {Guid})");
        }
    }
}
