// The host's part, and no more: BepInEx's chainloader adds the plugin, the game puts up its
// RunManager and a level, and frames run with the token lying still, then grabbed.
// Usage: dotnet run --project example -- [volume types...]   (default: Tiny Small Medium Big)
using System;
using System.Linq;
using TokenPirata;
using UnityEngine;
using Object = UnityEngine.Object;

var types = (args.Length > 0 ? args : new[] { "Tiny", "Small", "Medium", "Big" }).Select(Enum.Parse<ValuableVolume.Type>).ToList();

// BepInEx: settings come from BepInEx/config/BrileRen.TokenPirata.cfg under the working folder.
new GameObject("BepInEx_Manager").AddComponent<Plugin>();

// The game: its assets, then the RunManager, whose Awake registers the token.
GameAssets.AddValuable(GameAssets.GoldenCoin);
var level = ScriptableObject.CreateInstance<Level>();
var runManager = new GameObject("Run Manager").AddComponent<RunManager>();
runManager.levels.Add(level);
runManager.levelCurrent = level;

// A level with one valuable volume per type, 2 m apart in a row, then the end of generation.
for (int i = 0; i < types.Count; i++)
{
    var volume = new GameObject($"Valuable Volume {types[i]}").AddComponent<ValuableVolume>();
    volume.VolumeType = types[i];
    volume.transform.position = new Vector3(i * 2f, 0f, 0f);
}
new GameObject("Level Generator").AddComponent<LevelGenerator>().GenerateDoneApply();

var token = Object.FindObjectsByType<ValuableObject>(FindObjectsSortMode.None).FirstOrDefault();
if (token == null)
{
    Console.WriteLine("No token spawned in this level.");
    return;
}

var value = token.valuePreset;
Console.WriteLine($"Token at {token.transform.position}, value {value.valueMin}-{value.valueMax}, scale {token.transform.localScale}");

for (int i = 0; i < 60; i++)
    Time.RunFrame();
Report("Still for 1 s");

Console.WriteLine("Grabbing the token.");
token.GetComponent<PhysGrabObject>().grabbed = true;
Time.RunFrame();
Report("Grabbed");

void Report(string when)
{
    var beam = token.transform.Find("Token Pirata Beam");
    var sparkles = token.transform.Find("Token Pirata Sparkles")?.GetComponent<ParticleSystem>();
    Console.WriteLine($"{when}: coin at {token.transform.Find("Token Pirata Visual").localPosition}, " +
        $"beam {(beam != null && beam.gameObject.activeSelf ? "shows" : "hidden")}, " +
        $"sparkles {(sparkles != null && sparkles.emission.enabled ? "emit" : "off")}");
}
