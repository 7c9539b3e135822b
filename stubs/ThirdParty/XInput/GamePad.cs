// Stand-in for XInputDotNetPure's GamePad: the state of each player's gamepad, which a host or test sets.
// Stand-in additions: GamePad.SetState(PlayerIndex, GamePadState) and ResetState(); the state structs take their values
// through object initialisers, e.g. new GamePadState { Buttons = new GamePadButtons { Start = ButtonState.Pressed },
// ThumbSticks = new GamePadThumbSticks { Left = new GamePadThumbSticks.StickValue(0f, 1f) } }.
// A pad never set reads as all released, sticks at 0.
using System.Collections.Generic;

namespace XInputDotNetPure
{
    public enum PlayerIndex { One, Two, Three, Four }

    public enum ButtonState { Released, Pressed }

    public static class GamePad
    {
        private static readonly Dictionary<PlayerIndex, GamePadState> states = new Dictionary<PlayerIndex, GamePadState>();

        public static GamePadState GetState(PlayerIndex playerIndex)
        {
            GamePadState state;
            states.TryGetValue(playerIndex, out state);
            return state;
        }

        public static void SetState(PlayerIndex playerIndex, GamePadState state)
        {
            states[playerIndex] = state;
        }

        public static void ResetState()
        {
            states.Clear();
        }
    }

    public struct GamePadState
    {
        public GamePadButtons Buttons { get; init; }
        public GamePadThumbSticks ThumbSticks { get; init; }
    }

    public struct GamePadButtons
    {
        public ButtonState Start { get; init; }
        public ButtonState LeftShoulder { get; init; }
        public ButtonState RightShoulder { get; init; }
        public ButtonState B { get; init; }
        public ButtonState Y { get; init; }
    }

    public struct GamePadThumbSticks
    {
        public struct StickValue
        {
            public StickValue(float x, float y)
            {
                X = x;
                Y = y;
            }

            public float X { get; }
            public float Y { get; }
        }

        public StickValue Left { get; init; }
        public StickValue Right { get; init; }
    }
}
