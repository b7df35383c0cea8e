/*
 * Hooks an empty Harmony prefix onto PlayerBase.Update, so every player update first calls a
 * method with no body.
 */
using System.Text.Json;
using HarmonyLib;
using Moon;
using OriPlayer;
using static OriPlayer.PlayerBase;
using EvveTix.CrowdControl;
using UnityEngine;
using Orion;
using BepInEx_CrowdControl;
using static BepInEx_CrowdControl.Effects.EffectManager;

namespace EffectPack
{
    [HarmonyPatch(typeof(PlayerBase), nameof(PlayerBase.Update))]
    class PlayerEffectProcessing
    {
        internal static Harmony _harmony;

        public static void Prefix(PlayerBase __instance)
        {
        }
    }
}
