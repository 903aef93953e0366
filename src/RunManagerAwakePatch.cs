/*
 * Builds and registers the token once the live RunManager has woken, logging any failure instead
 * of breaking the manager's Awake.
 */
using HarmonyLib;
using System;
using UnityEngine;

namespace TokenPirata;

[HarmonyPatch(typeof(RunManager), "Awake")]
internal static class RunManagerAwakePatch
{
    private static void Postfix(RunManager __instance)
    {
        // No se registra hasta que el RunManager real esta vivo.
        if (RunManager.instance != __instance)
            return;

        try
        {
            Plugin.BuildAndRegister();
        }
        catch (Exception e)
        {
            Plugin.Log.LogError($"Error creando el token pirata: {e}");
        }
    }
}
