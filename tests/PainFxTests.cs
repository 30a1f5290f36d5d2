/*
 * Tests the pain overlay plugin end to end. A static constructor runs the plugin's private Awake
 * once and keeps its console output. Each test then drives a PlayerUI by dealing damage or setting
 * health, advances Time.time, and compares the text each OnGUI frame writes.
 */
using System;
using System.IO;
using System.Reflection;
using GarreRel.FatePainFx;
using Tableflip;
using UnityEngine;
using Xunit;

// Through the plugin's Awake, run once; each test restores the settings it sets.
public class PainFxTests
{
    /// <summary>
    /// Console output of the single Awake call, checked for warnings, the overlay count and the
    /// final load line.
    /// </summary>
    private static readonly string loadLog;
    private readonly PlayerUI ui = new();

    static PainFxTests() => loadLog = Capture(() => typeof(FatePainFxPlugin)
        .GetMethod("Awake", BindingFlags.NonPublic | BindingFlags.Instance)
        .Invoke(new FatePainFxPlugin(), null));

    public PainFxTests() => Time.time += 100; // past earlier hits

    private static string Capture(Action action)
    {
        var output = new StringWriter();
        // Each call installs a fresh writer, so only the output of this action is returned.
        Console.SetOut(output);
        action();
        return output.ToString().Trim();
    }

    private string Frame(float seconds = 0)
    {
        // Moves the shared clock forward before drawing, so a fade is measured from the last hit.
        Time.time += seconds;
        return Capture(ui.OnGUI);
    }

    [Fact]
    public void AwakeLoadsOverlaysAndPatchesEveryHook()
    {
        Assert.DoesNotContain("[Warning]", loadLog);
        Assert.Contains("PAINFX_OVERLAYS: 3 loaded", loadLog);
        Assert.EndsWith("PAINFX_LOADED 0.1.7 (guid garrerel.fatepainfx)", loadLog);
    }

    [Fact]
    public void HitShowsDesignFadingWhileEnabled()
    {
        ui.TakeDamage(10);
        Assert.Equal("draw 0 alpha 0.72", Frame());
        // The fade is read at three points: 0.72 at the hit, 0.36 after 0.4 s, and nothing once
        // another 0.5 s has passed.
        Assert.Equal("draw 0 alpha 0.36", Frame(0.4f));
        Assert.Equal("", Frame(0.5f));

        FatePainFxPlugin.Enabled.Value = false;
        ui.TakeDamage(10);
        Assert.Equal("", Frame());
        FatePainFxPlugin.Enabled.Value = true;
    }

    [Fact]
    public void LowHealthEvolvesPairedDesignOnly()
    {
        ui.TakeDamage(60);
        // The trailing newline pins the exact design name, and StartsWith allows a further draw
        // line after it.
        Assert.StartsWith("draw 0_strong alpha 0.72\n", Frame());
        FatePainFxPlugin.Evolution.Value = false;
        Assert.StartsWith("draw 0 alpha", Frame());
        FatePainFxPlugin.Evolution.Value = true;
        FatePainFxPlugin.Design.Value = 13; // no 13_strong
        Assert.StartsWith("draw 13 alpha 0.72", Frame());
        FatePainFxPlugin.Design.Value = 0;
    }

    [Fact]
    public void WarningFollowsPolledHealthWhileEnabled()
    {
        ui.Health = 25; // no hook runs, so the frame polls it
        Assert.Equal("draw 13 alpha 0.25", Frame());

        FatePainFxPlugin.LowHealthEnabled.Value = false;
        Assert.Equal("", Frame());
        FatePainFxPlugin.LowHealthEnabled.Value = true;
    }

    [Fact]
    public void ChangedSettingsTakeEffectOnNextFrame()
    {
        ui.TakeDamage(10);
        Assert.Equal("draw 0 alpha 0.72", Frame());
        FatePainFxPlugin.Opacity.Value = 0.5f;
        Assert.Equal("draw 0 alpha 0.50", Frame());
        FatePainFxPlugin.Design.Value = 5; // no 5.png
        // A design with no image draws nothing rather than falling back to another design.
        Assert.Equal("", Frame());
        FatePainFxPlugin.Opacity.Value = 0.72f;
        FatePainFxPlugin.Design.Value = 0;
    }
}
