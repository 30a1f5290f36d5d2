// The start, the host's part only: the loader calls Awake; the game hits the player once an
// argument and runs frames 0.2 s apart through the default 0.8 s fade.
using System;
using System.Reflection;
using GarreRel.FatePainFx;
using Tableflip;
using UnityEngine;

typeof(FatePainFxPlugin).GetMethod("Awake", BindingFlags.NonPublic | BindingFlags.Instance)
    .Invoke(new FatePainFxPlugin(), null);
var ui = new PlayerUI();
foreach (string damage in args)
{
    ui.TakeDamage(float.Parse(damage));
    Console.WriteLine($"hit {damage}, health {ui.Health}");
    for (int frame = 0; frame < 5; frame++)
    {
        ui.OnGUI();
        Time.time += 0.2f;
    }
}
