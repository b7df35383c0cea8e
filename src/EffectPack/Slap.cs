/*
 * Registers three Crowd Control effects that slap player 3, player 4 or every player by handing
 * SlapBase.Apply a zero-based player index or the all flag. Each effect is offered only during
 * regular level play, and any exception thrown while applying it is logged and reported as Retry
 * instead of escaping to the effect framework.
 */
using BepInEx_CrowdControl;
using BepInEx_CrowdControl.Effects;
using BepInEx_CrowdControl.Effects.Data;

using Orion;

using EvveTix.CrowdControl;

namespace EffectPack
{
  [MLCC_EffectData(
		ID = "Slap3",
		Name = "Slap - Player 3",
		Description = "Sends Player 3 to the air",
		Price = 20,
		Categories = new[] {
      "Player 3",
    },
    Morality = Morality.Good)]
  class SlapPlayer3 : MLCC_Effect
  {
    public override bool CanBeRan()
    {
      // Shared availability rule for all three slap effects: the player must be in a level, and
      // the epilogue, battle mode, special stages and bonus stages are all excluded.
      return Base.InLevel && !Base.InEpilogue && !Base.InBattleMode && !Base.InSpecialStage && !Base.InBonusStage;
    }

    public override EffectResult OnTriggerEffect(CCEffectInstance effectInstance)
    {
      try
      {
        // Indices are zero-based, so Player 3 is passed as 2 and Player 4 as 3.
        return SlapBase.Apply(2);
      }
      catch (System.Exception e)
      {
        Base.PrintError(e, "Slap3", "OnTriggerEffect");
        // Any exception is logged under this effect's ID and reported as Retry rather than as a
        // failure.
        return EffectResult.Retry;
      }
    }
  }

  [MLCC_EffectData(
		ID = "Slap4",
		Name = "Slap - Player 4",
		Description = "Sends Player 4 to the air",
		Price = 20,
		Categories = new[] {
      "Player 4",
    },
    Morality = Morality.Good)]
  class SlapPlayer4 : MLCC_Effect
  {
    public override bool CanBeRan()
    {
      return Base.InLevel && !Base.InEpilogue && !Base.InBattleMode && !Base.InSpecialStage && !Base.InBonusStage;
    }

    public override EffectResult OnTriggerEffect(CCEffectInstance effectInstance)
    {
      try
      {
        return SlapBase.Apply(3);
      }
      catch (System.Exception e)
      {
        Base.PrintError(e, "Slap4", "OnTriggerEffect");
        return EffectResult.Retry;
      }
    }
  }

  [MLCC_EffectData(
		ID = "SlapAll",
		Name = "Slap - All",
		Description = "Sends all Players to the air",
		Price = 40,
		Categories = new[] {
      "All Players",
    },
    Morality = Morality.Good)]
  class SlapPlayerAll : MLCC_Effect
  {
    public override bool CanBeRan()
    {
      return Base.InLevel && !Base.InEpilogue && !Base.InBattleMode && !Base.InSpecialStage && !Base.InBonusStage;
    }

    public override EffectResult OnTriggerEffect(CCEffectInstance effectInstance)
    {
      try
      {
        // The slap goes to every player through the all flag, with 0 passed as the index argument.
        return SlapBase.Apply(0, true);
      }
      catch (System.Exception e)
      {
        Base.PrintError(e, "SlapAll", "OnTriggerEffect");
        return EffectResult.Retry;
      }
    }
  }
}
