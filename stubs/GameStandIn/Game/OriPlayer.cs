// Stand-in for the game's players (OriPlayer): each player holds its state as fields and each
// method changes that state as its name says; Update is the player's step in a frame.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using arz.input;
using OriColli;
using OriGmk;
using OriUnit;
using Orion;
using UnityEngine;

namespace OriPlayer
{
    public class PlayerBase : UnitObjBase
    {
        /// <summary>
        /// The player's action. The game names one action in several ways; the names of one
        /// action share its values, the names the effects test side by side differ, and the
        /// ranges the effects test stay in order.
        /// </summary>
        public enum EActionIndex
        {
            // the ordinary running action
            Normal = 0,
            // jumping
            Jump = 1,
            // dead; in each of the game's triples the first name is 20, the second 21, the third 22
            Dead = 20, KillerPursuitDead = 21, NoDamageZoneDead = 22, OutKill = 20, BrakeOutKill = 21,
            TimeOutKill = 22, eAct_Anim_Shared_Dead = 20, eAct_Anim_Shared_NetDead = 21, eAct_Shooting_Dead
            = 22, Death = 20, DeathFire = 21, DeathSpwan = 22, RetryWait = 21, Retry = 22, DEAD_COMMON = 20,
            DEAD_COMMON_DAMEGE = 21, DEAD_DROWN = 22, DeadNoRingLoss = 21, DeadNoRingLossPrepare = 22,
            OnDeadCommon = 21, OnDeadFall = 22, DIE = 20, DIE_SPIKE = 21, DIE_WATER = 22, MarioDead = 20,
            TweenRiderDead = 21, BuddyDead = 22, Hitodama = 20, Gameover = 21, GameoverReleaseWait = 22,
            DEAD = 20, DEAD_ACCELERATION = 21, DTH = 22, BindBlow = 21,
            // at the goal
            Goal = 25, GoGoal = 25, GOAL = 25, GoalCallStart = 25, GoalLadder = 25,
            // spawning
            SPAWN = 26, eAct_Spawn = 26, Respown = 26, LEFT_STAGE = 26,
            // in a level cutscene
            LevelCutScene = 27, LevelCutscene = 27, LEVELCUTSCENE = 27, LEVEL_CUTSCENE = 27, LVL_MODECUTIN =
            27, LevelChange = 27, LevelStart = 27, EventDemo = 27, STS_EVENT = 27, ResultForEditStage = 27,
            eAct_Pl2D_ToLevelCutscene = 27, GIMMICK_WAIT = 27,
            // entering or leaving a special, bonus or warp stage
            GapSpecialStageOut = 30, OriginalBonusEnd = 30, ExitToBonus_StageOther = 30, SpStageExit = 30,
            SPECIAL_STAGE_ENTER = 30, EX_STAGE_EXIT = 30, EX_STAGE_GOAL = 31, WarpWait = 30, WAIT = 30,
            // on a swing
            State2DSwing = 33, RideMiniMadStart = 33, GENERALGIMMICK = 33, GF_SWING = 33, SCR_SLID = 33,
            // in a pipe, going in (35) or out (36)
            State2DPathAttack1 = 35, State2DPathAttack2 = 36, PipeInF = 35, PipeInB = 36, Pipe = 35,
            PipeExtra = 36, GIMMICK_ENTRY_PIPE = 35, GIMMICK_EXIT_PIPE = 36, PipeInStart = 35, PipeOutStart
            = 36, IN_PIPE = 35, IN_PIPE_END = 36, PIPEENTRY = 35, PIPE_EXIT = 36, PIPE_WITH_GIMMICK = 35,
            GF_PIPE = 36, PipeInOutV = 35, PipeInOutH = 36,
            // in a unique gimmick
            GimmickLight = 38, GmkWStonePassage = 38, FantasyZoneEgg = 38, GIMMICK_UNIQUE_TAIL = 38,
            GimmickHold = 38, WARP_ST_FLYING = 38, FORCED_ANM = 38, GF_DECIDE = 38, HookShotSlow = 38,
            // in an air flow
            GimmickEFTrg = 40, EfAirFlowSng = 40, EffectAirFlow = 40, GIMMICK_EF_AIR_FLOW = 40,
            EFAirFlow_Gliding = 40, GI_AIR_FLOW = 40, EFFLO = 40, EF_AIR_CURRENT = 40, EF_AirFlowStay = 40,
            // taking damage
            Damage = 42, OutDamage = 42, BE_DAMAGED = 42,
            // on a water slide
            slideStart = 44,
            // in the 3D tutorial
            ComplimentBorderRingOut = 46,
            // co-op death, 60 to 62
            SpCrown_Atc_E = 60, Crown_DamageReflection_E = 62, StockAttackDeactivate = 60,
            StockAttackInactivate = 61, StockAttackActivate = 62, eAct_Pl_Coop_DeadOffscr = 60,
            eAct_Pl_Coop_DeadOffscrEnd = 61, eAct_Pl_Coop_DeadOffscrStart = 62, DeathComDown = 60,
            DeathComFall = 61, DeathComFallWater = 62, CO_DeadCameraSlipFullInto2D = 60,
            CO_DeadCameraSlipFullInto = 61, CO_DeadCameraSlip = 62, DEAD_COMMON_LIFELESS_ENTER = 60,
            DEAD_COMMON_LIFELESS = 61, DEAD_COMMON_LIFELESS_END = 62, CoopDeath = 60, CoopDeath2 = 61,
            CoopDeath3 = 62, DamageCooperation = 60, CooperationBlow = 61, CooperationDead = 62, DeathRoot =
            60, OnDeadPointCancel = 61, OnDeadPointRestartRequest = 62, CORPSELESS_WORLDMOVE_WARP_IN = 60,
            CORPSELESS_WORLDMOVE = 61, DIE_SELF = 62, TweenRiderCpldepart = 60, TweenRiderCplDead = 61,
            TweenRiderCplRespawn = 62, COOP_DEAD_ORI = 60, COOP_DEAD_SISTER = 61, COOP_DEAD_TOURISM = 62,
            DiedWait = 60, Died = 61, Save = 62,
            // zero gravity, 70 to 72
            NoGravSquatA = 70, NoGravSquatC = 72, EF_NoGravityEnter = 70, EF_NoGravityStay = 72,
            DeactivateControllStock = 70, JustStopCtrlStock = 71, AstralHomingLostHit = 72, ZERO_GRAVITY =
            70, ZERO_GRAVITY_AIR = 71, ZERO_GRAVITY_WATER = 72,
            // PF1 energy field, 77 to 79
            State2DReactionPF1Bell = 77, State2DReactionPF1BellTop = 78, State2DReactionPF1BellBottom = 79,
            EfElectricDamage = 77, EfElectricAreaOut = 79, EF1_ENTRY = 77, EF1_OUT = 79, GF_ENE_FLD = 77,
            GF_ENE_ANY = 79, PEND_VERTICAL = 77, PEND_R = 79, PlanetEternal_Bounce = 77, PlanetEternal_Break
            = 79, eAct_Pl_LifeMate = 77, eAct_Pl_LifeMate_Out = 79, GIMMICK_PF1 = 77, GIMMICK_PF1_EXECEPTION
            = 78, GIMMICK_PF1_RELEASE = 79, PF1_ENERGY_FIELD_EVENT_START = 77, PF1_ENERGY_FIELD_EVENT_LOOP =
            78, PF1_ENERGY_FIELD_EVENT_END = 79,
            // CS mouse: every action from 100 up
            CS_MOUSE_START_TO_ROLLING = 100, FLOAT = 100,
        }

        public enum EAnimIndex
        {
            STAND = 0,
            JUMP = 10, PC0_MOD_JUMP_F = 12,
            JUMP_DASH = 13, PC0_MOD_JUMP_DASH_F = 14,
            SSG01B = 15, SSG03A = 16,
            SNG01B = 20, SNG03E = 21,
            GLIDE = 30, GLIDE_LANDING_SW = 31,
            PL0_MOD_GF_FLY_SOAR_L = 40, PC0_MOD_GF_FLY_SOAR_L_LV2 = 41,
        }

        /// <summary>
        /// The seven emeralds in the order they are collected, named also by their powers;
        /// ChaosEmeraldMax (StockMax) is none.
        /// </summary>
        public enum EEmerald
        {
            S_0 = 0, Avatar = 0, Lightning = 0,
            FREEZING = 1, Bullet = 1, Attack = 1,
            ROTOR = 2, Water = 2,
            AMY = 3, Shield = 3,
            BANDIT = 4,
            FLAME = 5,
            LIT = 6,
            White = 7,
            ChaosEmeraldMax = 8, StockMax = 8,
        }

        /// <summary>
        /// The character; Trip is both Tikal and eType_Trap, 4 like its CharaID.
        /// </summary>
        public enum EPlayerType
        {
            Sonic = 0,
            Taily = 1,
            Knuckles = 2,
            Amy = 3,
            Tikal = 4, eType_Trap = 4,
        }

        public enum ESe
        {
            WaterHitLoop_39 = 39,
            WaterHitStart_43 = 43,
            spaceGetEmeraldSuper_29 = 29,
            AuraShieldStart_200 = 200,
            DangerWater_303 = 303,
            SuperMove_401 = 401,
            ShieldStart_502 = 502,
            ShieldExp_503 = 503,
        }

        private const EActionIndex NoAction = (EActionIndex)(-1);
        private const float Gravity = 30f;
        private const float Friction = 5f;

        public int playerID;
        public EPlayerType playerType;
        public EActionIndex crntAction = EActionIndex.Normal;
        public EActionIndex nextAction = NoAction;
        public EAnimIndex crntAnimIndex = EAnimIndex.STAND;
        public float VelocityX;
        public float VelocityY;
        public float VelocityZ;
        public float groundY;
        public bool IsOnGround = true;
        public bool IsOnWall;
        public ColliPathMesh groundColli;
        public InputPlayerController inputPlyCtlr = new InputPlayerController();
        public bool IsOperatePlayer = true;
        public bool IsEventPlayer;
        public bool IsRideOnFlyingSaucer;
        public GameObject RideCoaster;
        public GameObject CrntBodyDamageObj;
        public string[] pixcelFileName = Array.Empty<string>();
        public List<string> loadedPixcelData = new List<string>();
        public List<ESe> playingSe = new List<ESe>();
        public int ringCnt;
        public bool IsBarrierState;
        public bool IsSorption;
        public bool IsSuper;
        public float invincibleSec;
        public float invincibleItemSec;
        public bool isInbinciblePaused;
        public float speedUpSec;
        public float emeraldActiveSec;
        public EEmerald crntEmeType = EEmerald.ChaosEmeraldMax;
        public EEmerald inductionEmerald = EEmerald.ChaosEmeraldMax;
        public EEmerald selectedEmeType = EEmerald.ChaosEmeraldMax;
        public EEmerald ManualSelectedEmerald = EEmerald.ChaosEmeraldMax;
        public EEmerald startEmeraldCost = EEmerald.ChaosEmeraldMax;
        public DB_PlayerStats.ETypeBit actDbState;
        public GmkMorphZone.EMorphType morphType = GmkMorphZone.EMorphType.ModeMain;

        public InputPlayerController InputPlyCtlr => inputPlyCtlr;

        public ColliPathMesh CurrentGroundColli => IsOnGround ? groundColli : null;

        public EEmerald CrntEmeType => crntEmeType;

        public EEmerald InductionEmerald => inductionEmerald;

        public bool IsInvincibleItemState => invincibleItemSec > 0;

        public int GetRingCnt() => ringCnt;

        public void AddRingCnt(int count, bool isSilent = false) => ringCnt += count;

        public void ApplyBarrier(ref bool isBarrier) => IsBarrierState = isBarrier;

        public void ApplySorption(ref bool isSorption, bool isEffect) => IsSorption = isSorption;

        public void ApplySpeedUp(ref bool isActive, int seconds = 20) => speedUpSec = isActive ? seconds : 0;

        /// <summary>
        /// Item invincibility; the invincible body hides its damage object.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void ApplyInbincible(ref bool isActive, bool isEffect)
        {
            invincibleItemSec = isActive ? 20 : 0;
            CrntBodyDamageObj.SetActive(!isActive);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void PauseInbincible(bool pause)
        {
            isInbinciblePaused = pause;
            if (IsInvincibleItemState)
                CrntBodyDamageObj.SetActive(false);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void ChangeSuper(ref bool enable) => IsSuper = enable;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void SetActDbState(bool enable, DB_PlayerStats.ETypeBit bit) => actDbState = enable ? actDbState | bit : actDbState & ~bit;

        public void AddVelocityX(ref float velocity, ref float max) => VelocityX = Math.Clamp(VelocityX + velocity, -max, max);

        public void AddVelocityY(ref float velocity, ref float max)
        {
            VelocityY = Math.Clamp(VelocityY + velocity, -max, max);
            if (VelocityY > 0)
                IsOnGround = false;
        }

        public void DoJump(ref Vector3 jumpDirAndJumpScaleForMovingGround)
        {
            VelocityY = 10f * jumpDirAndJumpScaleForMovingGround.y;
            IsOnGround = false;
            crntAction = EActionIndex.Jump;
            crntAnimIndex = EAnimIndex.JUMP;
        }

        /// <summary>
        /// A hit takes the shield, or else the rings, and gives two seconds of damage i-frames.
        /// </summary>
        public void Damage()
        {
            if (IsBarrierState)
                IsBarrierState = false;
            else
                ringCnt = 0;
            crntAction = EActionIndex.Damage;
            invincibleSec = 2f;
        }

        public void StopSe(ESe se) => playingSe.Remove(se);

        public void ResetSelectedEmeraldAll()
        {
            selectedEmeType = EEmerald.ChaosEmeraldMax;
            ManualSelectedEmerald = EEmerald.ChaosEmeraldMax;
        }

        public void NotifySelectedEmeraldManual(ref EEmerald emerald) => ManualSelectedEmerald = emerald;

        public void SetSelectedEmeType(ref EEmerald emerald) => selectedEmeType = emerald;

        public void CancelSelectedEmerald(bool isSe) => ResetSelectedEmeraldAll();

        public void ForceResetInductionEmerald() => inductionEmerald = EEmerald.ChaosEmeraldMax;

        public void SetStartEmeraldCost(ref EEmerald emerald) => startEmeraldCost = emerald;

        public bool IsEmeraldStateExecution() => crntEmeType != EEmerald.ChaosEmeraldMax && emeraldActiveSec > 0;

        /// <summary>
        /// Takes the queued next action, if any.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void UpDateActionChange()
        {
            if (nextAction == NoAction)
                return;
            crntAction = nextAction;
            nextAction = NoAction;
        }

        /// <summary>
        /// The player's step in a frame: the pad, the next action, movement and the timers.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Update()
        {
            float dt = Time.deltaTime;
            var pad = inputPlyCtlr.playerPad.nowPad;
            if (pad.analogL.x != 0)
                VelocityX = pad.analogL.x * 5f;
            if (pad.button == PlatformPad.Button.A && IsOnGround)
            {
                var up = new Vector3(0, 1, 0);
                DoJump(ref up);
            }
            if (pad.button == PlatformPad.Button.Y && selectedEmeType != EEmerald.ChaosEmeraldMax)
            {
                crntEmeType = selectedEmeType;
                emeraldActiveSec = 10f;
                ResetSelectedEmeraldAll();
            }

            UpDateActionChange();

            var position = transform.position;
            position.x += VelocityX * dt;
            position.y += VelocityY * dt;
            if (!IsOnGround)
                VelocityY -= Gravity * dt;
            else if (pad.analogL.x == 0)
                VelocityX = Math.Sign(VelocityX) * Math.Max(0, Math.Abs(VelocityX) - Friction * dt);
            if (!IsOnGround && position.y <= groundY && VelocityY <= 0)
            {
                position.y = groundY;
                VelocityY = 0;
                IsOnGround = true;
                crntAnimIndex = EAnimIndex.STAND;
                if (crntAction == EActionIndex.Jump)
                    crntAction = EActionIndex.Normal;
            }
            transform.position = position;

            invincibleSec = Math.Max(0, invincibleSec - dt);
            if (crntAction == EActionIndex.Damage && invincibleSec == 0)
                crntAction = EActionIndex.Normal;
            if (!isInbinciblePaused)
                invincibleItemSec = Math.Max(0, invincibleItemSec - dt);
            speedUpSec = Math.Max(0, speedUpSec - dt);
            emeraldActiveSec = Math.Max(0, emeraldActiveSec - dt);
            if (emeraldActiveSec == 0)
                crntEmeType = EEmerald.ChaosEmeraldMax;
        }
    }

    public class PlayerMain : PlayerBase
    {
    }

    public class PlayerMain2D : PlayerMain
    {
        private static readonly string[] PrefabNames = { "Son", "Tai", "Knu", "Amy", "Bri" };

        /// <summary>
        /// A new 2D player of the character, standing on the level's ground at the position.
        /// </summary>
        public static PlayerMain2D Create(int playerID, EPlayerType character, Vector3 position)
        {
            var player = new GameObject($"Ply_{PrefabNames[(int)character]}_M00").AddComponent<PlayerMain2D>();
            player.playerID = playerID;
            player.playerType = character;
            player.transform.position = position;
            player.groundY = position.y;
            player.CrntBodyDamageObj = new GameObject("BodyDamage");
            player.pixcelFileName = new[] { $"Ply_{PrefabNames[(int)character]}_Pixel" };
            var ground = UnityEngine.Object.FindObjectsByType<ColliPathMesh>(FindObjectsInactive.Exclude, FindObjectsSortMode.None);
            player.groundColli = ground.Length > 0 ? ground[0] : null;
            return player;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void ChangePixelPlayer(GmkMorphZone.EMorphType type) => morphType = type;

        /// <summary>
        /// Crushed between two solids: the player dies where it is.
        /// </summary>
        public void SetSandwichedDead(bool isForce = false)
        {
            crntAction = EActionIndex.Dead;
            VelocityX = 0;
            VelocityY = 0;
        }
    }

    /// <summary>
    /// The pixel rabbit form's player.
    /// </summary>
    public class PlayerRabbit2D : PlayerBase
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void ChangePixelPlayer(GmkMorphZone.EMorphType type) => morphType = type;
    }

    public class PlayerBase3D : PlayerBase
    {
    }

    public class PlayerShooting : PlayerBase
    {
    }

    public class InputPlayerController
    {
        public PlayerPad playerPad = new PlayerPad();
    }

    public class DB_PlayerStats
    {
        [Flags]
        public enum ETypeBit
        {
            bit4 = 1 << 4, OnWater = 1 << 4,
        }
    }

    /// <summary>
    /// Loads the players' resources for the characters the passing data names.
    /// </summary>
    public static class Player_ResidentCache
    {
        public static GameSceneController.PassingDataSet PassingData;
        public static readonly List<int> LoadedCharaIDs = new List<int>();

        public static void PlayerLoad_Passing(GameSceneController.PassingDataSet passingData) => PassingData = passingData;

        public static void PlayerLoad_Start()
        {
            foreach (var data in PassingData.UserControlDatas)
            {
                if (!LoadedCharaIDs.Contains(data.CharaID))
                    LoadedCharaIDs.Add(data.CharaID);
            }
        }
    }
}
