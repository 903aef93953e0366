using System;
using System.IO;
using System.Linq;
using REPOLib.Modules;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace TokenPirata.Tests;

// The host's part, as the example plays it. Harmony patches once per process, so the plugin is
// loaded once, from a cfg file written where BepInEx reads it.
internal static class Host
{
    public const string TokenId = "Valuables/Valuable Token Pirata";
    public static readonly string LoadLog;

    static Host()
    {
        Directory.CreateDirectory("BepInEx/config");
        File.WriteAllText("BepInEx/config/BrileRen.TokenPirata.cfg",
            "[General]\nProbabilidadPorNivel = 100\nValorMinimo = 60000\nValorMaximo = 50000\nTamano = 2\n\n[Efectos]\nTamanoAviso = 7\n");
        LoadLog = Capture(() => new GameObject("BepInEx_Manager").AddComponent<Plugin>());
        GameAssets.AddValuable(GameAssets.GoldenCoin);
    }

    public static string Capture(Action action)
    {
        var screen = Console.Out;
        var captured = new StringWriter();
        Console.SetOut(captured);
        try { action(); }
        finally { Console.SetOut(screen); }
        return captured.ToString();
    }

    // Forgets the session's registration, then wakes a RunManager.
    public static string Register(params PrefabRef[] tiny)
    {
        Plugin.TokenRef = null;
        NetworkPrefabs.Registered.Remove(TokenId);
        return Wake(tiny);
    }

    // A new RunManager wakes as the game's singleton; its one level holds the given tiny valuables.
    public static string Wake(params PrefabRef[] tiny)
    {
        if (RunManager.instance != null)
            Object.Destroy(RunManager.instance.gameObject);
        RunManager.instance = null;
        var presets = ScriptableObject.CreateInstance<LevelValuables>();
        presets.tiny.AddRange(tiny);
        var level = ScriptableObject.CreateInstance<Level>();
        level.ValuablePresets.Add(presets);
        var run = new GameObject("Run Manager");
        run.SetActive(false);
        var manager = run.AddComponent<RunManager>();
        manager.levels.Add(level);
        manager.levelCurrent = level;
        return Capture(() => run.SetActive(true));
    }

    // A new level, single player, with the cfg's settings and one volume per type, 2 m apart in a row.
    public static ValuableVolume[] Level(params ValuableVolume.Type[] types)
    {
        if (Plugin.TokenRef == null)
            Register();
        foreach (var old in Object.FindObjectsByType<Component>(FindObjectsSortMode.None).Where(c => c is ValuableVolume or ValuableObject))
            Object.Destroy(old.gameObject);
        Time.RunFrame(10f); // lets an earlier notice run out
        (Plugin.SpawnChance.Value, Plugin.Effects.Value, Plugin.AnnounceGrab.Value, Plugin.HudVolume.Value) = (100f, true, true, 0.7f);
        SemiFunc.Multiplayer = false;
        RunManager.instance.levelCurrent = RunManager.instance.levels[0];
        return types.Select((type, i) =>
        {
            var volume = new GameObject(type.ToString()).AddComponent<ValuableVolume>();
            volume.VolumeType = type;
            volume.transform.position = new Vector3(i * 2f, 0f, 0f);
            return volume;
        }).ToArray();
    }

    // A grabbable golden coin lying in the volume.
    public static void Occupy(ValuableVolume volume) =>
        Object.Instantiate(Resources.Load<GameObject>(GameAssets.GoldenCoin), volume.transform.position, Quaternion.identity);

    // Generation ends; returns the token that spawned, or null.
    public static GameObject Spawn(out string log)
    {
        log = Capture(() => new GameObject("Level Generator").AddComponent<LevelGenerator>().GenerateDoneApply());
        return Object.FindObjectsByType<TokenEffects>(FindObjectsSortMode.None).FirstOrDefault()?.gameObject;
    }

    public static void Frames(int count)
    {
        for (int i = 0; i < count; i++)
            Time.RunFrame();
    }

    public static (bool Beam, bool Sparkles) Effects(GameObject token) => (
        token.transform.Find("Token Pirata Beam").gameObject.activeSelf,
        token.transform.Find("Token Pirata Sparkles").GetComponent<ParticleSystem>().emission.enabled);
}
