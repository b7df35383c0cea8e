/*
 * Grants the magnet to one player, to all players, or in battle mode to the leading player. The
 * public Apply checks shared game state, then the private overload checks the player and calls
 * ApplySorption on a 2D player. Each failed check logs a reason. Transient states such as pause,
 * cutscene or damage return Retry. A character swap this act, the results screen, an inactive
 * player, the goal state or an already active magnet return Unavailable. It reads Base flags and
 * the SysPauseManager, GameSceneController and GameSceneTimeController singletons and keeps no
 * state of its own.
 */
using Moon;
using OriPlayer;
using Orion;
using UnityEngine;
using EvveTix.CrowdControl;

namespace EffectPack
{
	internal static class GiveMagnetBase
	{
		/// <summary>
		/// playerID is the zero-based slot given to GetPlayerID and is ignored when all is true or
		/// battle mode is on; checks run in this order and the first failure ends the call.
		/// </summary>
		public static EffectResult Apply(int playerID = 0, bool all = false)
		{
			if (Base.CooldownRestart)
			{
				Base.Logger.LogMessage(Base.SetColor("GiveMagnet: Failed - On Restart cooldown", Base.LightBlue));
				return EffectResult.Retry;
			}

			if (Base.InLevelCutscene)
			{
				Base.Logger.LogMessage(Base.SetColor("GiveMagnet: Failed - Level cutscene is active", Base.LightBlue));
				return EffectResult.Retry;
			}

			if (Base.IsLevelCompleted)
			{
				Base.Logger.LogMessage(Base.SetColor("GiveMagnet: Failed - Signpost or Capsule hit", Base.LightBlue));
				return EffectResult.Retry;
			}

			// Unlike the invincibility effect, a character swap in the current act rejects the
			// magnet outright as Unavailable.
			if (Base.HasChangedCharacterInZone)
			{
				Base.Logger.LogMessage(Base.SetColor("GiveMagnet: Failed - Character was swapped this Act", Base.LightBlue));
				return EffectResult.Unavailable;
			}

			var sysPause = SysPauseManager.Instance;
			if (sysPause == null)
			{
				Base.Logger.LogMessage(Base.SetColor("GiveMagnet: Failed - SysPauseManager is null!", Base.LightBlue));
				return EffectResult.Retry;
			}

			if (sysPause.IsPause)
			{
				Base.Logger.LogMessage(Base.SetColor("GiveMagnet: Failed - Game is paused", Base.LightBlue));
				return EffectResult.Retry;
			}

			var gameScene = GameSceneController.Instance;
			if (gameScene == null)
			{
				Base.Logger.LogMessage(Base.SetColor("GiveMagnet: Failed - GameSceneController is null!", Base.LightBlue));
				return EffectResult.Retry;
			}

			var time = GameSceneTimeController.Instance;
			if (time == null)
			{
				Base.Logger.LogMessage(Base.SetColor("GiveMagnet: Failed - Could not retrieve game time state", Base.LightBlue));
				return EffectResult.Retry;
			}

			if (gameScene.isResultSequence || gameScene.Sequence == GameSceneControllerBase.ESequence.Result)
			{
				Base.Logger.LogMessage(Base.SetColor("GiveMagnet: Failed - Results screen is active", Base.LightBlue));
				return EffectResult.Unavailable;
			}

			// Scene time must reach 2 seconds first; at 1.9 seconds the request comes back as
			// Retry.
			if (time.ElapsedTime < 2)
			{
				Base.Logger.LogMessage(Base.SetColor("GiveMagnet: Failed - Game time is below 2 seconds", Base.LightBlue));
				return EffectResult.Retry;
			}

			if (Base.InBattleMode)
			{
				return Apply(gameScene.LeaderPlayer);
			}

			// The result is Success if any non-null player took the magnet, otherwise Retry,
			// including when all were Unavailable or the list is empty; for example Unavailable,
			// Success, Retry gives Success.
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
		/// Reached through Apply(player) and Apply(targetPlayer) because the argument is a
		/// PlayerBase, not an int.
		/// </summary>
		private static EffectResult Apply(PlayerBase targetPlayer)
		{
			if (targetPlayer == null)
			{
				return EffectResult.Retry;
			}

			if (!targetPlayer.isActiveAndEnabled)
			{
				Base.Logger.LogMessage(Base.SetColor("GiveMagnet: Failed - Player not active", Base.LightBlue));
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
				Base.Logger.LogMessage(Base.SetColor("GiveMagnet: Failed - Player is dead", Base.LightBlue));
				return EffectResult.Retry;
			}

			if (action == PlayerBase.EActionIndex.Goal)
			{
				Base.Logger.LogMessage(Base.SetColor("GiveMagnet: Failed - Player is in goal state", Base.LightBlue));
				return EffectResult.Unavailable;
			}

			if
			(
					action == PlayerBase.EActionIndex.DamageCooperation ||
					action == PlayerBase.EActionIndex.CooperationBlow ||
					action == PlayerBase.EActionIndex.CooperationDead
			)
			{
				Base.Logger.LogMessage(Base.SetColor("GiveMagnet: Failed - Player is in co-op death state", Base.LightBlue));
				return EffectResult.Retry;
			}

			// Only PlayerMain2D players can hold the magnet; other player types get Retry.
			var player2D = targetPlayer.TryCast<PlayerMain2D>();
			if (player2D == null)
			{
				Base.Logger.LogMessage(Base.SetColor("GiveMagnet: Failed - Player is not a valid type for this effect. Must be: 2D", Base.LightBlue));
				return EffectResult.Retry;
			}

			var input = player2D.InputPlyCtlr;
			if (input == null)
			{
				Base.Logger.LogMessage(Base.SetColor("GiveMagnet: Failed - Could not retrieve input status", Base.LightBlue));
				return EffectResult.Retry;
			}

			if (!input.playerPad.InputEnable)
			{
				Base.Logger.LogMessage(Base.SetColor("GiveMagnet: Failed - Player input is disabled", Base.LightBlue));
				return EffectResult.Retry;
			}

			// An existing magnet returns Unavailable, so ApplySorption is never called on a player
			// that already has one.
			if (player2D.IsSorption)
			{
				Base.Logger.LogMessage(Base.SetColor("GiveMagnet: Failed - Player already has a magnet", Base.LightBlue));
				return EffectResult.Unavailable;
			}

			// ApplySorption takes the flag by reference, which is why it is held in a local.
			bool isSorption = true;
			player2D.ApplySorption(ref isSorption, true);
			Base.Logger.LogMessage(Base.SetColor("GiveMagnet: Success", Base.LightBlue));
			return EffectResult.Success;
		}
	}
}
