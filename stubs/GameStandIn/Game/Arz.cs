// Stand-in for the game's input library (arz.input): the physical pad is read into each player's
// pad once a frame.
using System.Runtime.CompilerServices;
using UnityEngine;

namespace arz.input
{
    public class PlatformPad
    {
        /// <summary>
        /// The pad's buttons; no button is NUL, None or NONE.
        /// </summary>
        public enum Button
        {
            NUL = 0, None = 0, NONE = 0,
            A = 1,
            B = 2,
            X = 3,
            Y = 4,
        }

        /// <summary>
        /// What the physical controller holds; nobody holds it here.
        /// </summary>
        public static Button HeldButton;
        public static Vector2 HeldStick;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void Poll()
        {
            foreach (var player in Object.FindObjectsByType<OriPlayer.PlayerBase>(FindObjectsInactive.Include, FindObjectsSortMode.None))
            {
                var pad = player.inputPlyCtlr.playerPad.nowPad;
                pad.UpdateButton(HeldButton);
                pad.analogL = HeldStick;
                pad.analogR = Vector2.zero;
            }
        }
    }

    public class PadState
    {
        public PlatformPad.Button button;
        public Vector2 analogL;
        public Vector2 analogR;

        public void UpdateButton(PlatformPad.Button button) => this.button = button;
    }

    public class PlayerPad
    {
        public bool InputEnable = true;
        public PadState nowPad = new PadState();
    }
}
