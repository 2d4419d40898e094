/*
 * Holds the Aoe carrying the Dyrnwyn marker in a thread-static field while Aoe.Initiate runs, then
 * restores the previous value, so the opacity patch knows which initiate effect to fade.
 */
using System;
using HarmonyLib;

namespace InfernalDyrnwyn
{
    [HarmonyPatch(typeof(Aoe), nameof(Aoe.Initiate))]
    internal static class DyrnwynNovaInitiatePatch
    {
        [ThreadStatic]
        internal static Aoe? ActiveNova;

        private static void Prefix(Aoe __instance, out Aoe? __state)
        {
            __state = ActiveNova;

            if (__instance != null && __instance.GetComponent<DyrnwynNovaAoeMarker>() != null)
            {
                ActiveNova = __instance;
            }
        }

        private static void Postfix(Aoe __instance, Aoe? __state)
        {
            ActiveNova = __state;
        }
    }
}
