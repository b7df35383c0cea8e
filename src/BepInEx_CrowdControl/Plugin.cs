/*
 * Sets up the plug-in when the loader calls Load. It hands the log and settings to shared code,
 * applies the Harmony patches, creates the Crowd Control connection, registers this assembly's
 * effects and then connects.
 */
using System;
using System.Reflection;
using BepInEx;
using BepInEx.Unity.IL2CPP;
using BepInEx_CrowdControl.Effects;
using EffectPack;
using EvveTix.CrowdControl;
using HarmonyLib;
using OriPlayer;

namespace BepInEx_CrowdControl
{
    /// <summary>
    /// The plug-in's start: BepInEx calls Load once the game is up.
    /// </summary>
    [BepInPlugin(GUID, "Crowd Control Effect Pack", "1.0.0")]
    public class Plugin : BasePlugin
    {
        public const string GUID = "evvetix.crowdcontrol.effectpack";

        public override void Load()
        {
            Base.Logger = Log;
            // Any non-empty NO_COLOR value counts as set.
            Base.IsNoColorSet = !string.IsNullOrEmpty(Environment.GetEnvironmentVariable("NO_COLOR"));
            KillPlayer.SetSandwichedDeadMethod = AccessTools.Method(typeof(PlayerMain2D), "SetSandwichedDead");

            var assembly = Assembly.GetExecutingAssembly();
            Log.LogMessage($"Build date: {BuildDateAttribute.GetBuildDate(assembly):u}");

            var harmony = new Harmony(GUID);
            harmony.PatchAll(assembly);
            // The effect-processing classes get the same Harmony instance that holds every patch
            // made here.
            EffectProcessing._harmony = PlayerEffectProcessing._harmony = harmony;
            // Lib.Harmony patches only the last target of a patch method that carries two; the
            // first targets are patched here.
            harmony.Patch(AccessTools.Method(typeof(PlayerMain2D), "ChangePixelPlayer"), prefix: new HarmonyMethod(typeof(Base), nameof(Base.Hook_ChangePixelPlayer)));
            harmony.Patch(AccessTools.Method(typeof(PlayerBase), "ApplyInbincible"), postfix: new HarmonyMethod(typeof(Base), nameof(Base.Hook_ApplyInbincible_Post)));

            // The constructor stores itself in CrowdControl.instance, which RegisterEffects fills
            // and Connect uses, so it must come first.
            new CrowdControl();
            EffectManager.RegisterEffects(assembly);
            Log.LogMessage($"Registered {CrowdControl.instance.effectsByID.Count} effects; connecting to Crowd Control at {CrowdControl.Address}");
            // Connect starts the reader and update threads and returns at once, so the effects
            // must be registered before it runs.
            CrowdControl.instance.Connect();
        }
    }
}
