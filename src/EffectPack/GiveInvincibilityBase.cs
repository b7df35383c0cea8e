/*
 * Grants invincibility to one player, to all players, or in battle mode to the leading player. The
 * public Apply checks shared game state, then the private overload checks the player and calls
 * ApplyInbincible on a 2D player. Each failed check logs a reason. Transient states such as pause,
 * cutscene or damage return Retry, while the results screen, an inactive player or the goal state
 * return Unavailable. It reads Base flags and the SysPauseManager, GameSceneController and
 * GameSceneTimeController singletons and keeps no state between calls.
 */
using Moon;
using OriPlayer;
using Orion;
using UnityEngine;
using EvveTix.CrowdControl;

namespace EffectPack
{
	internal static class GiveInvincibilityBase
	{
		/// <summary>
		/// playerID is the zero-based slot passed to GetPlayerID and is ignored when all is true or
		/// battle mode is on; checks run in this order and the first failure returns.
		/// </summary>
		public static EffectResult Apply(int playerID = 0, bool all = false)
		{
			if (Base.CooldownRestart)
			{
				Base.Logger.LogMessage(Base.SetColor("GiveInvincibility: Failed - On Restart cooldown", Base.LightBlue));
				return EffectResult.Retry;
			}

			if (Base.InLevelCutscene)
			{
				Base.Logger.LogMessage(Base.SetColor("GiveInvincibility: Failed - Level cutscene is active", Base.LightBlue));
				return EffectResult.Retry;
			}

			if (Base.IsLevelCompleted)
			{
				Base.Logger.LogMessage(Base.SetColor("GiveInvincibility: Failed - Signpost or Capsule hit", Base.LightBlue));
				return EffectResult.Retry;
			}

			var sysPause = SysPauseManager.Instance;
			if (sysPause == null)
			{
				Base.Logger.LogMessage(Base.SetColor("GiveInvincibility: Failed - SysPauseManager is null!", Base.LightBlue));
				return EffectResult.Retry;
			}

			if (sysPause.IsPause)
			{
				Base.Logger.LogMessage(Base.SetColor("GiveInvincibility: Failed - Game is paused", Base.LightBlue));
				return EffectResult.Retry;
			}

			var gameScene = GameSceneController.Instance;
			if (gameScene == null)
			{
				Base.Logger.LogMessage(Base.SetColor("GiveInvincibility: Failed - GameSceneController is null!", Base.LightBlue));
				return EffectResult.Retry;
			}

			var time = GameSceneTimeController.Instance;
			if (time == null)
			{
				Base.Logger.LogMessage(Base.SetColor("GiveInvincibility: Failed - Could not retrieve game time state", Base.LightBlue));
				return EffectResult.Retry;
			}

			if (gameScene.isResultSequence || gameScene.Sequence == GameSceneControllerBase.ESequence.Result)
			{
				Base.Logger.LogMessage(Base.SetColor("GiveInvincibility: Failed - Results screen is active", Base.LightBlue));
				return EffectResult.Unavailable;
			}

			// Effects wait until at least 2 seconds of scene time have elapsed; an elapsed time of
			// 1.5 gives Retry.
			if (time.ElapsedTime < 2)
			{
				Base.Logger.LogMessage(Base.SetColor("GiveInvincibility: Failed - Game time is below 2 seconds", Base.LightBlue));
				return EffectResult.Retry;
			}

			if (Base.InBattleMode)
			{
				return Apply(gameScene.LeaderPlayer);
			}

			// The result is Success if any non-null player succeeded, otherwise Retry, even when
			// every player was Unavailable or the list is empty; for example Retry, Success,
			// Unavailable across three players gives Success.
			if (all)
			{
				var result = EffectResult.Retry;
				foreach (var player in gameScene.GetPlayerList())
				{
					if (player == null)
						continue;

					if (Apply(player) == EffectResult.Success)
					{
						result = EffectResult.Success;
					}
				}
				return result;
			}

			var targetPlayer = gameScene.GetPlayerID(playerID);
			return Apply(targetPlayer);
		}

		/// <summary>
		/// Chosen by Apply(player) and Apply(targetPlayer) because their argument is a PlayerBase
		/// rather than an int.
		/// </summary>
		private static EffectResult Apply(PlayerBase targetPlayer)
		{
			// A null player returns Retry without logging anything.
			if (targetPlayer == null)
			{
				return EffectResult.Retry;
			}

			if (!targetPlayer.isActiveAndEnabled)
			{
				Base.Logger.LogMessage(Base.SetColor("GiveInvincibility: Failed - Player not active", Base.LightBlue));
				return EffectResult.Unavailable;
			}

			var action = targetPlayer.crntAction;

			if
			(
				action == PlayerBase.EActionIndex.Damage ||
				action == PlayerBase.EActionIndex.BindBlow ||
				action == PlayerBase.EActionIndex.Dead
			)
			{
				Base.Logger.LogMessage(Base.SetColor("GiveInvincibility: Failed - Player is dead", Base.LightBlue));
				return EffectResult.Retry;
			}

			if (action == PlayerBase.EActionIndex.Goal)
			{
				Base.Logger.LogMessage(Base.SetColor("GiveInvincibility: Failed - Player is in goal state", Base.LightBlue));
				return EffectResult.Unavailable;
			}

			if
			(
					action == PlayerBase.EActionIndex.DamageCooperation ||
					action == PlayerBase.EActionIndex.CooperationBlow ||
					action == PlayerBase.EActionIndex.CooperationDead
			)
			{
				Base.Logger.LogMessage(Base.SetColor("GiveInvincibility: Failed - Player is in co-op death state", Base.LightBlue));
				return EffectResult.Retry;
			}

			// Only PlayerMain2D instances can take the effect; any other player type gives Retry.
			var player2D = targetPlayer.TryCast<PlayerMain2D>();
			if (player2D == null)
			{
				Base.Logger.LogMessage(Base.SetColor("GiveInvincibility: Failed - Player is not a valid type for this effect. Must be: 2D", Base.LightBlue));
				return EffectResult.Retry;
			}

			var input = player2D.InputPlyCtlr;
			if (input == null)
			{
				Base.Logger.LogMessage(Base.SetColor("GiveInvincibility: Failed - Could not retrieve input status", Base.LightBlue));
				return EffectResult.Retry;
			}

			if (!input.playerPad.InputEnable)
			{
				Base.Logger.LogMessage(Base.SetColor("GiveInvincibility: Failed - Player input is disabled", Base.LightBlue));
				return EffectResult.Retry;
			}

			// ApplyInbincible takes its flag by reference, so it has to live in a local variable.
			bool isInvincible = true;
			player2D.ApplyInbincible(ref isInvincible, false);
			Base.Logger.LogMessage(Base.SetColor("GiveInvincibility: Success", Base.LightBlue));
			return EffectResult.Success;
		}
	}
}
