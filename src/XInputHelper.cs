using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace Spacewar
{
    /// <summary>
    /// The four game pads as the game reads them, updated once a frame. Pads 0 and 1 also take the
    /// keyboard: the Player1 and Player2 keys of the settings, one Keymap a player.
    /// </summary>
    public static class XInputHelper
    {
        public static readonly GamePadCollection GamePads = new GamePadCollection();
        private static Keymap[] keymaps = new Keymap[0];

        /// <summary>
        /// Builds the players' keymaps from the settings' key fields. A field is named after the
        /// player and the pad key, with the thumbstick ends in lower case, as in
        /// Player1ThumbstickLeftXmin.
        /// </summary>
        public static void Initialize(GameSettings settings)
        {
            keymaps = new Keymap[2];
            for (int player = 0; player < keymaps.Length; player++)
            {
                keymaps[player] = new Keymap();
                foreach (GamePadKeys key in Enum.GetValues(typeof(GamePadKeys)))
                {
                    string field = "Player" + (player + 1) + key.ToString().Replace("Min", "min").Replace("Max", "max");
                    keymaps[player].Add(key, (Keys)typeof(GameSettings).GetField(field).GetValue(settings));
                }
            }
        }

        public static void Update()
        {
            KeyboardState keyboard = Keyboard.GetState();
            for (int i = 0; i < 4; i++)
            {
                GamePads[i].Update(GamePad.GetState((PlayerIndex)i), i < keymaps.Length ? keymaps[i] : null, keyboard);
            }
        }

        public class GamePadCollection
        {
            private XInputGamePad[] pads = { new XInputGamePad(), new XInputGamePad(), new XInputGamePad(), new XInputGamePad() };

            public XInputGamePad this[int index] { get { return pads[index]; } }
            public XInputGamePad this[PlayerIndex index] { get { return pads[(int)index]; } }
        }

        /// <summary>
        /// A Pressed flag is set in the frame a button goes down, and only then.
        /// </summary>
        public class XInputGamePad
        {
            public bool APressed, BPressed, XPressed, StartPressed, BackPressed, UpPressed, DownPressed;
            public float ThumbStickLeftX, ThumbStickLeftY, RightTrigger;
            private bool aDown, bDown, xDown, startDown, backDown, upDown, downDown;

            internal void Update(GamePadState pad, Keymap keys, KeyboardState keyboard)
            {
                APressed = Press(ref aDown, pad.Buttons.A == ButtonState.Pressed || IsDown(keys, keyboard, GamePadKeys.A));
                BPressed = Press(ref bDown, pad.Buttons.B == ButtonState.Pressed || IsDown(keys, keyboard, GamePadKeys.B));
                XPressed = Press(ref xDown, pad.Buttons.X == ButtonState.Pressed || IsDown(keys, keyboard, GamePadKeys.X));
                StartPressed = Press(ref startDown, pad.Buttons.Start == ButtonState.Pressed || IsDown(keys, keyboard, GamePadKeys.Start));
                BackPressed = Press(ref backDown, pad.Buttons.Back == ButtonState.Pressed || IsDown(keys, keyboard, GamePadKeys.Back));
                UpPressed = Press(ref upDown, pad.DPad.Up == ButtonState.Pressed || IsDown(keys, keyboard, GamePadKeys.Up));
                DownPressed = Press(ref downDown, pad.DPad.Down == ButtonState.Pressed || IsDown(keys, keyboard, GamePadKeys.Down));

                ThumbStickLeftX = Axis(pad.ThumbSticks.Left.X, keys, keyboard, GamePadKeys.ThumbstickLeftXMin, GamePadKeys.ThumbstickLeftXMax);
                ThumbStickLeftY = Axis(pad.ThumbSticks.Left.Y, keys, keyboard, GamePadKeys.ThumbstickLeftYMin, GamePadKeys.ThumbstickLeftYMax);
                RightTrigger = IsDown(keys, keyboard, GamePadKeys.RightTrigger) ? 1 : pad.Triggers.Right;
            }

            private static bool Press(ref bool wasDown, bool isDown)
            {
                bool pressed = isDown && !wasDown;
                wasDown = isDown;
                return pressed;
            }

            private static bool IsDown(Keymap keys, KeyboardState keyboard, GamePadKeys key)
            {
                return keys != null && keyboard.IsKeyDown(keys.Get(key));
            }

            /// <summary>
            /// The stick's value with the keys of its two ends added, kept within -1 and 1.
            /// </summary>
            private static float Axis(float stick, Keymap keys, KeyboardState keyboard, GamePadKeys min, GamePadKeys max)
            {
                if (IsDown(keys, keyboard, max))
                    stick += 1;
                if (IsDown(keys, keyboard, min))
                    stick -= 1;
                return MathHelper.Clamp(stick, -1, 1);
            }
        }
    }
}
