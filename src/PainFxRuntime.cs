/*
 * Draws full-screen pain overlays over the player's HUD. Initialize loads PNG textures from an
 * overlays folder under PluginFolder, and InstallFramePump adds OnFrame as a postfix to
 * PlayerUI.OnGUI. The damage and health handlers keep the health fraction and the last hit time in
 * static fields, which OnFrame reads to draw a fading hit overlay and, below the threshold, a
 * low-health overlay.
 */
using System.Collections.Generic;
using System.IO;
using HarmonyLib;
using Tableflip;
using UnityEngine;

namespace GarreRel.FatePainFx
{
    /// <summary>Keeps health and the last hit from the PlayerUI hooks; draws every frame.</summary>
    internal static class PainFxRuntime
    {
        internal static string PluginFolder;

        // By file name: "N" is overlay family N, "N_strong" its stronger variant.
        private static readonly Dictionary<string, Texture2D> overlays = new();

        private static float health = 1f;
        // Long faded before the first hit.
        private static float hitTime = float.NegativeInfinity;

        internal static void Initialize()
        {
            // PluginFolder must be set before this call, because Path.Combine throws on null.
            string folder = Path.Combine(PluginFolder, "overlays");
            if (Directory.Exists(folder))
            {
                foreach (string file in Directory.GetFiles(folder, "*.png"))
                {
                    var texture = new Texture2D(2, 2) { name = Path.GetFileNameWithoutExtension(file) };
                    ImageConversion.LoadImage(texture, File.ReadAllBytes(file));
                    // Textures are keyed by file name without extension, so 3_strong.png becomes
                    // the strong variant of family 3.
                    overlays[texture.name] = texture;
                }
            }

            if (overlays.Count == 0)
                FatePainFxPlugin.LogWarning($"PAINFX_NO_OVERLAYS: none in {folder}; nothing is drawn.");
            else
                FatePainFxPlugin.Log($"PAINFX_OVERLAYS: {overlays.Count} loaded");
        }

        internal static void InstallFramePump(Harmony harmony)
        {
            // Like the plugin's own hooks: a failure is logged and Awake still finishes.
            try
            {
                harmony.Patch(AccessTools.Method(typeof(PlayerUI), nameof(PlayerUI.OnGUI)),
                    postfix: new HarmonyMethod(typeof(PainFxRuntime), nameof(OnFrame)));
                FatePainFxPlugin.Log("PAINFX_HOOK: PlayerUI.OnGUI patched");
            }
            catch (System.Exception ex)
            {
                FatePainFxPlugin.LogWarning($"PAINFX_FRAME_HOOK_FAILED: could not patch PlayerUI.OnGUI: {ex.Message}");
            }
        }

        internal static void OnPlayerDamaged(PlayerUI __instance)
        {
            OnPlayerHealthChanged(__instance);
            hitTime = Time.time;
        }

        /// <summary>
        /// Harmony passes the patched PlayerUI in the parameter named __instance. Health is stored
        /// as a fraction, so 40 of 100 becomes 0.4.
        /// </summary>
        internal static void OnPlayerHealthChanged(PlayerUI __instance)
            => health = __instance.Health / __instance.MaxHealth;

        private static void OnFrame(PlayerUI __instance)
        {
            // Polled for the warning without the health hook; settings are read afresh each frame.
            OnPlayerHealthChanged(__instance);
            float threshold = FatePainFxPlugin.LowHealthThreshold.Value;
            bool low = health < threshold;
            if (FatePainFxPlugin.Enabled.Value)
            {
                string design = FatePainFxPlugin.Design.Value.ToString();
                // If no _strong texture was loaded, the plain family is used.
                if (low && FatePainFxPlugin.Evolution.Value && overlays.ContainsKey(design + "_strong"))
                    design += "_strong";
                // With FadeDuration 0.8 and Opacity 1, a frame 0.2 s after a hit gets 1 - 0.25 =
                // 0.75. From 0.8 s on, the alpha is zero or less, so nothing is drawn. Before any
                // hit, the infinite elapsed time makes it negative or NaN.
                Draw(design, FatePainFxPlugin.Opacity.Value
                    * (1f - (Time.time - hitTime) / FatePainFxPlugin.FadeDuration.Value));
            }

            if (FatePainFxPlugin.LowHealthEnabled.Value && low)
            {
                // With threshold 0.3 and health 0.15, alpha is LowHealthOpacity times 0.5, and it
                // nears the full LowHealthOpacity as health nears zero.
                Draw(FatePainFxPlugin.LowHealthDesign.Value.ToString(),
                    FatePainFxPlugin.LowHealthOpacity.Value * (1f - health / threshold));
            }
        }

        private static void Draw(string design, float alpha)
        {
            // Nothing when faded (NaN too) or without a texture.
            if (!(alpha > 0f) || !overlays.TryGetValue(design, out Texture2D texture)) return;
            // The GUI.color alpha sets the transparency of the draw that follows.
            GUI.color = new Color(1f, 1f, 1f, alpha);
            GUI.DrawTexture(new Rect(0, 0, Screen.width, Screen.height), texture);
        }
    }
}
