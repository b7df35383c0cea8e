/*
 * Runs queued Crowd Control actions on the game's own update by acting as a Harmony prefix to
 * SysInputManager.Update. Each action is dequeued under a lock on the shared queue and run. An
 * action that throws is logged and held in a local queue. After the drain it is appended back, so
 * it runs again on a later update instead of looping within the same one.
 */
using System;
using System.Collections.Generic;
using System.Text.Json;
using HarmonyLib;
using Moon;
using OriPlayer;
using System.Collections;
using static OriPlayer.PlayerBase;
using EvveTix.CrowdControl;
using UnityEngine;
using Orion;
using BepInEx_CrowdControl;
using static BepInEx_CrowdControl.Effects.EffectManager;

namespace EffectPack
{
    [HarmonyPatch(typeof(SysInputManager), nameof(SysInputManager.Update))]
    class EffectProcessing
    {
        internal static Harmony _harmony;


        public static void Prefix()
        {
            try
            {
                // The count is read without the lock as a quick exit when nothing is queued.
                if (CrowdControl.ActionQueue.Count == 0) return;


                Queue<Action> retryQueue = new Queue<Action>();


                while (CrowdControl.ActionQueue.Count > 0)
                {
                    Action action;
                    lock (CrowdControl.ActionQueue)
                        action = CrowdControl.ActionQueue.Dequeue();


                    try
                    {
                        action();
                    }
                    catch (Exception ex)
                    {
                        Base.PrintError(ex, "EffectProcessing", "Prefix");
                        retryQueue.Enqueue(action);
                    }
                }


                if (retryQueue.Count > 0)
                {
                    // Appended under the producers' lock, so an action enqueued by another thread
                    // during the drain is kept.
                    lock (CrowdControl.ActionQueue)
                        foreach (var failed in retryQueue)
                            CrowdControl.ActionQueue.Enqueue(failed);
                }
            }
            catch
            {
            }
        }
    }
}
