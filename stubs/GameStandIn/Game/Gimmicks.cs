// Stand-in for the game's stage objects (OriGmk, OriColli, OriCam, OriUnit, OriEvent, OriData,
// OriBonusGame): each holds the state its methods change.
using System.Runtime.CompilerServices;
using GameStandIn;
using Moon;
using OriPlayer;
using Orion;
using UnityEngine;

namespace OriUnit
{
    public class UnitObjBase : MonoBehaviour
    {
        public enum EDirectionType
        {
            Left,
            Right,
        }

        public EDirectionType direType = EDirectionType.Right;

        public EDirectionType DireType
        {
            get => direType;
            set => direType = value;
        }
    }
}

namespace OriColli
{
    /// <summary>
    /// A piece of ground; attr says what kind. The names of one kind share its value.
    /// </summary>
    public class ColliPathMesh : MonoBehaviour
    {
        public enum EAttr
        {
            Normal = 0, Default = 0, NUL = 0, TYPE_Default = 0, none = 0,
            Tunnel = 1, Collide_Tunnel = 1, TunnelInside = 1, TubeInner = 1, TUNNELL = 1, TYPE_TunnelEntrance = 1, SLIDING_TUNNEL = 1, tunnelTagIn = 1,
            TunnelAir = 2, Collide_Tunnel_Semitransparent = 2, TunnelEdge = 2, TubeOuter = 2, TUNNELR = 2, TYPE_TunnelUnderWaterEntrance = 2, SLIDING_TUNNEL_TRIALANGLE = 2, tunnelTagInOut = 2,
        }

        public EAttr attr;
    }
}

namespace OriGmk
{
    public class GmkBumperRound : MonoBehaviour
    {
    }

    public class GmkCheckPoint : MonoBehaviour
    {
        public int Identification;
    }

    /// <summary>
    /// A checkpoint on the way: passing it with enough rings starts its guide to the bonus stage.
    /// </summary>
    public class GmkCheckPointWay : GmkCheckPoint
    {
        public bool isGuideStarted;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void StartGuide() => isGuideStarted = true;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void TransitionBonusStage() => GameLoop.LoadScene("BonusStage_01", GameSceneController.Instance.GetPlayerNum());
    }

    public class GmkMorphZone : MonoBehaviour
    {
        /// <summary>
        /// The form a morph zone turns the player into; any form besides these three is a pixel
        /// form.
        /// </summary>
        public enum EMorphType
        {
            ModeMain = 0,
            Rabbit2D = 1,
            RabbitVehicle = 2,
        }
    }

    public class GmkFlyingSaucer : MonoBehaviour
    {
        public PlayerBase rider;
        public bool isRiderGrounded;

        public void FirstRiderGround() => isRiderGrounded = true;
    }

    public class GmkFlyingSaucerBastion : MonoSingleton<GmkFlyingSaucerBastion, ConstantBool._false, ConstantBool._false>
    {
        /// <summary>
        /// Puts the player straight into a saucer at the position.
        /// </summary>
        public GmkFlyingSaucer DirectRider(Vector3 position, GameObject parent, PlayerBase player)
        {
            var saucer = new GameObject("FlyingSaucer").AddComponent<GmkFlyingSaucer>();
            saucer.transform.position = position;
            saucer.rider = player;
            player.IsRideOnFlyingSaucer = true;
            return saucer;
        }
    }
}

namespace OriCam
{
    public class CinemachineCamera2DManager : MonoSingleton<CinemachineCamera2DManager, ConstantBool._false, ConstantBool._false>
    {
        public PlayerBase followTarget;

        public void FollowStart() => followTarget = GameSceneController.Instance.LeaderPlayer;
    }
}

namespace OriEvent
{
    /// <summary>
    /// Plays a cutscene: the players' input is held for it and given back after.
    /// </summary>
    public class EventTimelineSkipper : MonoBehaviour
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void PushEnvironment() => SetPlayersInput(false);

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void PopEnvironment() => SetPlayersInput(true);

        private static void SetPlayersInput(bool enable)
        {
            foreach (var player in GameSceneController.Instance.activePlayerList)
                player.inputPlyCtlr.playerPad.InputEnable = enable;
        }
    }

    /// <summary>
    /// The item picked up in Zone05 Act2's event.
    /// </summary>
    public class EventZ05A2_Brie : MonoBehaviour
    {
        public bool isPickedUp;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Pickup() => isPickedUp = true;
    }
}

namespace OriData
{
    public class DB_TransitionsEachTimeDefine
    {
        public enum EAnimType
        {
            Fade,
        }
    }
}

namespace OriBonusGame
{
    public class PlayerBonusGame : PlayerBase
    {
    }
}
