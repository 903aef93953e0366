/*
 * After level generation, the host may place one token. TrySpawn rolls the configured chance,
 * shuffles the tiny-to-medium valuable volumes and prefers one with no physics-grab object inside.
 * It then spawns the registered network prefab there, and any exception is logged rather than
 * thrown into the generator.
 */
using HarmonyLib;
using REPOLib.Modules;
using System;
using System.Linq;
using UnityEngine;

namespace TokenPirata;

[HarmonyPatch(typeof(LevelGenerator), "GenerateDoneApply")]
internal static class LevelGeneratorDonePatch
{
    private static void Postfix()
    {
        try
        {
            TrySpawn();
        }
        catch (Exception e)
        {
            Plugin.Log.LogError($"Error haciendo aparecer el token pirata: {e}");
        }
    }

    private static void TrySpawn()
    {
        // Stops when no prefab is registered, on clients that are not the host, or outside a
        // level. With ProbabilidadPorNivel at 5, a roll below 5 spawns; at 0 nothing does.
        if (Plugin.TokenRef == null || !SemiFunc.IsMasterClientOrSingleplayer() || !SemiFunc.RunIsLevel())
            return;

        // La tirada la hace solo el host
        if (UnityEngine.Random.Range(0f, 100f) >= Plugin.SpawnChance.Value)
            return;

        var available = UnityEngine.Object.FindObjectsByType<ValuableVolume>(FindObjectsSortMode.None)
            .Where(volume => volume.VolumeType <= ValuableVolume.Type.Medium) // tiny, small y medium
            .OrderBy(_ => UnityEngine.Random.value)
            .ToList();

        if (available.Count == 0)
        {
            Plugin.Log.LogWarning("Este nivel no tiene sitios para objetos de valor. No aparece token.");
            return;
        }

        var mask = SemiFunc.LayerMaskGetPhysGrabObject();
        // Takes the first shuffled volume whose box is empty. If every volume is occupied, the
        // first shuffled one is used anyway.
        var volume = available.FirstOrDefault(v => v.OverlapBoxCheck(mask).Length == 0) ?? available[0];

        Vector3 position = volume.transform.position + Vector3.up * 0.05f;

        var spawned = NetworkPrefabs.SpawnNetworkPrefab(Plugin.TokenRef, position, volume.transform.rotation);
        if (spawned != null)
            Plugin.Log.LogInfo($"Token pirata aparecio en {position}.");
    }
}
