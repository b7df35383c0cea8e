/*
 * Damages one chosen player or all players. The public Apply refuses during restart cooldown,
 * cutscenes, a completed level, pause, missing scene singletons, the results screen or the first
 * two seconds of elapsed time, then chooses the target: the leader in battle mode, each listed
 * player when all is set, otherwise the player for playerID. The private overload checks the
 * player's action, ground, depth, type, input and power-up state, and calls Damage only when all
 * pass. Most refusals return Retry; the results screen, an inactive player, the goal state and the
 * rocket state return Unavailable.
 */
using BepInEx_CrowdControl.Effects;
using BepInEx_CrowdControl.Effects.Data;
using EvveTix.CrowdControl;

namespace EffectPack
{
    [MLCC_EffectData(ID = "DamagePlayer",
                     Name = "Damage Player 1",
                     Description = "Damages Player 1",
                     Price = 30,
                     Categories = ["Player 1"],
                     Morality = Morality.Evil)]
    class DamagePlayer: MLCC_Effect
    {
        public override bool CanBeRan()
        {
            // This gate lacks the battle-mode test that the other four effects here include, and
            // in battle mode DamagePlayerBase.Apply ignores playerID and damages the leader player
            // instead.
            return Base.InLevel && !Base.InBonusStage && !Base.InEpilogue;
        }

        public override EffectResult OnTriggerEffect(CCEffectInstance effectInstance)
        {
            try
            {
                // Called with no arguments, so playerID takes its default of 0 and all stays
                // false.
                return DamagePlayerBase.Apply();
            }
            catch (System.Exception ex)
            {
                // Any exception from the checks or from Damage is logged with the class and method
                // names and reported as Retry.
                Base.PrintError(ex, nameof(DamagePlayer), nameof(OnTriggerEffect));
                return EffectResult.Retry;
            }
        }
    }

    /// <summary>
    /// The Player 2, 3 and 4 effects differ from one another only in the index passed (1, 2 or 3),
    /// the category and the log names.
    /// </summary>
    [MLCC_EffectData(ID = "DamagePlayer2",
                     Name = "Damage Player 2",
                     Description = "Damages Player 2",
                     Price = 30,
                     Categories = ["Player 2"],
                     Morality = Morality.Evil)]
    class DamagePlayer2 : MLCC_Effect
    {
        public override bool CanBeRan()
        {
            return Base.InLevel && !Base.InBonusStage && !Base.InBattleMode && !Base.InEpilogue;
        }

        public override EffectResult OnTriggerEffect(CCEffectInstance effectInstance)
        {
            try
            {
                return DamagePlayerBase.Apply(1);
            }
            catch (System.Exception ex)
            {
                Base.PrintError(ex, nameof(DamagePlayer2), nameof(OnTriggerEffect));
                return EffectResult.Retry;
            }
        }
    }

    [MLCC_EffectData(ID = "DamagePlayer3",
                     Name = "Damage Player 3",
                     Description = "Damages Player 3",
                     Price = 30,
                     Categories = ["Player 3"],
                     Morality = Morality.Evil)]
    class DamagePlayer3 : MLCC_Effect
    {
        public override bool CanBeRan()
        {
            return Base.InLevel && !Base.InBonusStage && !Base.InBattleMode && !Base.InEpilogue;
        }

        public override EffectResult OnTriggerEffect(CCEffectInstance effectInstance)
        {
            try
            {
                return DamagePlayerBase.Apply(2);
            }
            catch (System.Exception ex)
            {
                Base.PrintError(ex, nameof(DamagePlayer3), nameof(OnTriggerEffect));
                return EffectResult.Retry;
            }
        }
    }

    [MLCC_EffectData(ID = "DamagePlayer4",
                     Name = "Damage Player 4",
                     Description = "Damages Player 4",
                     Price = 30,
                     Categories = ["Player 4"],
                     Morality = Morality.Evil)]
    class DamagePlayer4 : MLCC_Effect
    {
        public override bool CanBeRan()
        {
            return Base.InLevel && !Base.InBonusStage && !Base.InBattleMode && !Base.InEpilogue;
        }

        public override EffectResult OnTriggerEffect(CCEffectInstance effectInstance)
        {
            try
            {
                return DamagePlayerBase.Apply(3);
            }
            catch (System.Exception ex)
            {
                Base.PrintError(ex, nameof(DamagePlayer4), nameof(OnTriggerEffect));
                return EffectResult.Retry;
            }
        }
    }

    [MLCC_EffectData(ID = "DamagePlayerAll",
                     Name = "Damage All Players",
                     Description = "Damages all Players",
                     Price = 50,
                     Categories = ["All Players"],
                     Morality = Morality.Evil)]
    class DamagePlayerAll : MLCC_Effect
    {
        public override bool CanBeRan()
        {
            return Base.InLevel && !Base.InBonusStage && !Base.InBattleMode && !Base.InEpilogue;
        }

        public override EffectResult OnTriggerEffect(CCEffectInstance effectInstance)
        {
            try
            {
                // The all-players effect costs 50 rather than 30; the named argument leaves
                // playerID at 0, which the all branch never reads.
                return DamagePlayerBase.Apply(all: true);
            }
            catch (System.Exception ex)
            {
                Base.PrintError(ex, nameof(DamagePlayerAll), nameof(OnTriggerEffect));
                return EffectResult.Retry;
            }
        }
    }

    class DamagePlayerBase
    {
        /// <summary>
        /// Scene-wide checks run in a fixed order, and the first one that fails decides both the
        /// log line and the result; playerID is read only when neither battle mode nor all applies.
        /// </summary>
        public static EffectResult Apply(int playerID = 0, bool all = false)
        {
            // Flags kept on Base are tested before any game singleton is fetched.
            if (Base.CooldownRestart)
            {
                Base.Logger.LogMessage(Base.SetColor("DamagePlayer: Failed - On Restart cooldown", Base.LightBlue));
                return EffectResult.Retry;
            }

            if (Base.InLevelCutscene)
            {
                Base.Logger.LogMessage(Base.SetColor("DamagePlayer: Failed - Level cutscene is active", Base.LightBlue));
                return EffectResult.Retry;
            }

            if (Base.IsLevelCompleted)
            {
                Base.Logger.LogMessage(Base.SetColor("DamagePlayer: Failed - Signpost or Capsule hit", Base.LightBlue));
                return EffectResult.Retry;
            }

            // Each singleton is null-checked, and a null one yields Retry before any of its
            // members is read below.
            var sysPauseManager = Orion.SysPauseManager.Instance;
            if (sysPauseManager == null)
            {
                Base.Logger.LogMessage(Base.SetColor("DamagePlayer: Failed - SysPauseManager is null!", Base.LightBlue));
                return EffectResult.Retry;
            }

            if (sysPauseManager.IsPause)
            {
                Base.Logger.LogMessage(Base.SetColor("DamagePlayer: Failed - Game is paused", Base.LightBlue));
                return EffectResult.Retry;
            }

            var gameSceneController = Orion.GameSceneController.Instance;
            if (gameSceneController == null)
            {
                Base.Logger.LogMessage(Base.SetColor("DamagePlayer: Failed - GameSceneController is null!", Base.LightBlue));
                return EffectResult.Retry;
            }

            // The time controller supplies ElapsedTime for the two-second check below.
            var gameSceneTimeController = Orion.GameSceneTimeController.Instance;
            if (gameSceneTimeController == null)
            {
                Base.Logger.LogMessage(Base.SetColor("DamagePlayer: Failed - Could not retrieve game time state", Base.LightBlue));
                return EffectResult.Retry;
            }

            // Either the flag or the sequence value is enough; this is the only scene-wide refusal
            // that yields Unavailable.
            if (gameSceneController.isResultSequence || gameSceneController.Sequence == Orion.GameSceneControllerBase.ESequence.ResultSequence)
            {
                Base.Logger.LogMessage(Base.SetColor("DamagePlayer: Failed - Results screen is active", Base.LightBlue));
                return EffectResult.Unavailable;
            }

            // Example: ElapsedTime 1.5 returns Retry, while 2.0 or more lets the request continue.
            if (gameSceneTimeController.ElapsedTime < 2f)
            {
                Base.Logger.LogMessage(Base.SetColor("DamagePlayer: Failed - Game time is below 2 seconds", Base.LightBlue));
                return EffectResult.Retry;
            }

            // Battle mode wins over both all and playerID, so even the all-players call would
            // target only the leader if it got here in battle mode.
            if (Base.InBattleMode)
            {
                return Apply(gameSceneController.LeaderPlayer);
            }
            else if (all)
            {
                // Starts as Retry and becomes Success once any player is damaged; per-player
                // Unavailable is not propagated. With three players where only the second can be
                // hurt, the result is Success, and if none can, it stays Retry. Every player is
                // tried, even after a success, and null entries are skipped.
                EffectResult result = EffectResult.Retry;

                foreach (var player in gameSceneController.GetPlayerList())
                {
                    if (player != null && Apply(player) == EffectResult.Success)
                    {
                        result = EffectResult.Success;
                    }
                }

                return result;
            }
            else
            {
                // The single-player effects arrive here with playerID 0 to 3, resolved through
                // GetPlayerID.
                return Apply(gameSceneController.GetPlayerID(playerID));
            }
        }

        /// <summary>
        /// Per-player checks run in this order: inactive object, blocking action or tunnel ground,
        /// depth off the allowed planes, Z movement, unsupported type, disabled input or operation,
        /// invincibility, then super and rocket state. Damage runs only after every one passes.
        /// </summary>
        private static EffectResult Apply(OriPlayer.PlayerBase targetPlayer)
        {
            // A null player is Retry; the all-players loop already skips nulls, so this mainly
            // covers the leader and GetPlayerID lookups.
            if (targetPlayer == null)
            {
                return EffectResult.Retry;
            }

            var playerAction = targetPlayer.crntAction;
            // With no current ground collision the state defaults to Normal, so the tunnel check
            // further down passes for such a player.
            var groundCollisionState = targetPlayer.CurrentGroundColli == null ? OriColli.ColliPathMesh.EAttr.Normal : targetPlayer.CurrentGroundColli.attr;
            // Logged before any refusal, so every attempt records zone, character, action, ground
            // state and position even if it then fails.
            Base.Logger.LogMessage(Base.SetColor($"DamagePlayer: Zone: {Base.ActiveLevel} - Character: {targetPlayer.playerType} - Player Action: {playerAction} - Ground Collision state: {groundCollisionState} - Player Position: {targetPlayer.transform.position.x} {targetPlayer.transform.position.y} {targetPlayer.transform.position.z}", Base.LightBlue));

            // An inactive player yields Unavailable rather than Retry.
            if (!targetPlayer.isActiveAndEnabled)
            {
                Base.Logger.LogMessage(Base.SetColor("DamagePlayer: Failed - Player not active", Base.LightBlue));
                return EffectResult.Unavailable;
            }

            // The else-if chain compares the action with each blocking state in turn; the first
            // match decides the message and result, and within the chain only the goal state
            // yields Unavailable.
            if (playerAction == OriPlayer.PlayerBase.EActionIndex.Dead ||
                playerAction == OriPlayer.PlayerBase.EActionIndex.DeadNoRingLoss ||
                playerAction == OriPlayer.PlayerBase.EActionIndex.DeadNoRingLossPrepare)
            {
                Base.Logger.LogMessage(Base.SetColor("DamagePlayer: Failed - Player is dead", Base.LightBlue));
                return EffectResult.Retry;
            }
            else if (playerAction == OriPlayer.PlayerBase.EActionIndex.Goal)
            {
                Base.Logger.LogMessage(Base.SetColor("DamagePlayer: Failed - Player is in goal state", Base.LightBlue));
                return EffectResult.Unavailable;
            }
            else if (playerAction == OriPlayer.PlayerBase.EActionIndex.Respown)
            {
                Base.Logger.LogMessage(Base.SetColor("DamagePlayer: Failed - Player is in spawn state", Base.LightBlue));
                return EffectResult.Retry;
            }
            else if (playerAction == OriPlayer.PlayerBase.EActionIndex.ResultForEditStage)
            {
                Base.Logger.LogMessage(Base.SetColor("DamagePlayer: Failed - Player is in level cutscene state", Base.LightBlue));
                return EffectResult.Retry;
            }
            else if (playerAction == OriPlayer.PlayerBase.EActionIndex.ExitToBonus_StageOther)
            {
                Base.Logger.LogMessage(Base.SetColor("DamagePlayer: Failed - Player is exiting a Special/Bonus stage", Base.LightBlue));
                return EffectResult.Retry;
            }
            else if (playerAction == OriPlayer.PlayerBase.EActionIndex.CoopDeath || playerAction == OriPlayer.PlayerBase.EActionIndex.CoopDeath2 || playerAction == OriPlayer.PlayerBase.EActionIndex.CoopDeath3)
            {
                Base.Logger.LogMessage(Base.SetColor("DamagePlayer: Failed - Player is in co-op death state", Base.LightBlue));
                return EffectResult.Retry;
            }
            else if (playerAction == OriPlayer.PlayerBase.EActionIndex.Damage)
            {
                Base.Logger.LogMessage(Base.SetColor("DamagePlayer: Failed - Player is in damage state", Base.LightBlue));
                return EffectResult.Retry;
            }
            else if (playerAction == OriPlayer.PlayerBase.EActionIndex.Pipe || playerAction == OriPlayer.PlayerBase.EActionIndex.PipeExtra)
            {
                Base.Logger.LogMessage(Base.SetColor("DamagePlayer: Failed - Player is in pipe", Base.LightBlue));
                return EffectResult.Retry;
            }
            else if (playerAction == OriPlayer.PlayerBase.EActionIndex.FantasyZoneEgg)
            {
                Base.Logger.LogMessage(Base.SetColor("DamagePlayer: Failed - Player is in a unique gimmick state", Base.LightBlue));
                return EffectResult.Retry;
            }
            else if (playerAction == OriPlayer.PlayerBase.EActionIndex.ComplimentBorderRingOut)
            {
                Base.Logger.LogMessage(Base.SetColor("DamagePlayer: Failed - Player is in 3D tutorial state", Base.LightBlue));
                return EffectResult.Retry;
            }
            else if (playerAction >= OriPlayer.PlayerBase.EActionIndex.PlanetEternal_Bounce && playerAction <= OriPlayer.PlayerBase.EActionIndex.PlanetEternal_Break)
            {
                Base.Logger.LogMessage(Base.SetColor("DamagePlayer: Failed - Player is in PF1 energy field state", Base.LightBlue));
                return EffectResult.Retry;
            }
            else if (playerAction == OriPlayer.PlayerBase.EActionIndex.EffectAirFlow)
            {
                Base.Logger.LogMessage(Base.SetColor("DamagePlayer: Failed - Player is in EF air flow state", Base.LightBlue));
                return EffectResult.Retry;
            }
            else if (groundCollisionState == OriColli.ColliPathMesh.EAttr.TubeInner || groundCollisionState == OriColli.ColliPathMesh.EAttr.TubeOuter)
            {
                Base.Logger.LogMessage(Base.SetColor("DamagePlayer: Failed - Player is in a tunnel", Base.LightBlue));
                return EffectResult.Retry;
            }

            // Depth must equal exactly 0, 3 or -3; the comparisons are exact floats, so z = 3.0
            // passes while z = 2.5 returns Retry.
            float positionZ = targetPlayer.transform.position.z;
            if (positionZ != 0f && positionZ != 3f && positionZ != -3f)
            {
                Base.Logger.LogMessage(Base.SetColor("DamagePlayer: Failed - Player is not in a safe Z axis state", Base.LightBlue));
                return EffectResult.Retry;
            }

            // Any nonzero Z velocity, however small, is refused.
            if (targetPlayer.VelocityZ != 0f)
            {
                Base.Logger.LogMessage(Base.SetColor("DamagePlayer: Failed - Player is moving in the Z axis", Base.LightBlue));
                return EffectResult.Retry;
            }

            // Each cast gives null when the player is not of that type; at least one must succeed,
            // and only the 2D result is used again, for the item-invincibility test.
            var playerMain2D = targetPlayer.TryCast<OriPlayer.PlayerMain2D>();
            var playerBase3D = targetPlayer.TryCast<OriPlayer.PlayerBase3D>();
            var playerShooting = targetPlayer.TryCast<OriPlayer.PlayerShooting>();

            if (playerMain2D == null && playerBase3D == null && playerShooting == null)
            {
                Base.Logger.LogMessage(Base.SetColor("DamagePlayer: Failed - Player is not a valid type for this effect. Must be: 2D or 3D or Shooting", Base.LightBlue));
                return EffectResult.Retry;
            }

            var inputPlayerController = targetPlayer.InputPlyCtlr;

            if (inputPlayerController == null)
            {
                Base.Logger.LogMessage(Base.SetColor("DamagePlayer: Failed - Could not retrieve input status", Base.LightBlue));
                return EffectResult.Retry;
            }

            // Input must be enabled on the pad and IsOperatePlayer must be true; the two are
            // tested separately, each with its own log line.
            if (!inputPlayerController.playerPad.InputEnable)
            {
                Base.Logger.LogMessage(Base.SetColor("DamagePlayer: Failed - Player input is disabled", Base.LightBlue));
                return EffectResult.Retry;
            }

            if (!targetPlayer.IsOperatePlayer)
            {
                Base.Logger.LogMessage(Base.SetColor("DamagePlayer: Failed - Player operation is disabled", Base.LightBlue));
                return EffectResult.Retry;
            }

            if (playerMain2D != null)
            {
                // Item invincibility is read only for the 2D type; 3D and shooting players skip
                // this check.
                if (playerMain2D.IsInvincibleItemState)
                {
                    Base.Logger.LogMessage(Base.SetColor("DamagePlayer: Failed - Player is invincible", Base.LightBlue));
                    return EffectResult.Retry;
                }
            }

            // Remaining invincibility time above zero refuses the hit for every player type, not
            // just 2D.
            if (targetPlayer.invincibleSec > 0f)
            {
                Base.Logger.LogMessage(Base.SetColor("DamagePlayer: Failed - Player has damage i-frames remaining", Base.LightBlue));
                return EffectResult.Retry;
            }

            bool isPlayerSuper = false;
            bool inCyberPixelRocketState = false;

            // Super and rocket flags are kept per player on Base; the switch picks the pair for
            // playerID 0 to 3, and any other ID leaves both false, so neither check can refuse it.
            switch (targetPlayer.playerID)
            {
                case 0:
                    isPlayerSuper = Base.IsSuperP1;
                    inCyberPixelRocketState = Base.InCyberPixelRocketP1;
                    break;
                case 1:
                    isPlayerSuper = Base.IsSuperP2;
                    inCyberPixelRocketState = Base.InCyberPixelRocketP2;
                    break;
                case 2:
                    isPlayerSuper = Base.IsSuperP3;
                    inCyberPixelRocketState = Base.InCyberPixelRocketP3;
                    break;
                case 3:
                    isPlayerSuper = Base.IsSuperP4;
                    inCyberPixelRocketState = Base.InCyberPixelRocketP4;
                    break;
                default:
                    break;
            }

            if (isPlayerSuper)
            {
                Base.Logger.LogMessage(Base.SetColor("DamagePlayer: Failed - Player is super", Base.LightBlue));
                return EffectResult.Retry;
            }

            // Tested after the super check, so a super player in this state logs the super message
            // and returns Retry, not Unavailable.
            if (inCyberPixelRocketState)
            {
                Base.Logger.LogMessage(Base.SetColor("DamagePlayer: Failed - Player in Rocket Pixel state", Base.LightBlue));
                return EffectResult.Unavailable;
            }

            // Success is returned right after the call; the method does not read back whether
            // Damage changed the player's state.
            targetPlayer.Damage();
            Base.Logger.LogMessage(Base.SetColor("DamagePlayer: Success", Base.LightBlue));
            return EffectResult.Success;
        }
    }
}
