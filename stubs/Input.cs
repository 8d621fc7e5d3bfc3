// Stand-in for XNA 3.1's input (Microsoft.Xna.Framework.Input): no gamepad is connected and nothing
// shakes. The keyboard's held keys come from text lines: each line, taken at the start of the next
// frame (one line a frame, queued), is the set of keys held from then on, Keys names split by
// spaces; an empty line releases them all. Game.Run feeds standard input here, tests feed lines
// through QueueLine.
using System;
using System.Collections.Generic;

namespace Microsoft.Xna.Framework.Input
{
    public enum Keys
    {
        None = 0, Back = 8, Tab = 9, Enter = 13, Pause = 19, CapsLock = 20, Escape = 27, Space = 32,
        PageUp = 33, PageDown = 34, End = 35, Home = 36, Left = 37, Up = 38, Right = 39, Down = 40,
        PrintScreen = 44, Insert = 45, Delete = 46,
        D0 = 48, D1, D2, D3, D4, D5, D6, D7, D8, D9,
        A = 65, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        LeftWindows = 91, RightWindows = 92, Apps = 93,
        NumPad0 = 96, NumPad1, NumPad2, NumPad3, NumPad4, NumPad5, NumPad6, NumPad7, NumPad8, NumPad9,
        Multiply = 106, Add = 107, Separator = 108, Subtract = 109, Decimal = 110, Divide = 111,
        F1 = 112, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
        NumLock = 144, Scroll = 145,
        LeftShift = 160, RightShift = 161, LeftControl = 162, RightControl = 163, LeftAlt = 164, RightAlt = 165,
        OemSemicolon = 186, OemPlus = 187, OemComma = 188, OemMinus = 189, OemPeriod = 190, OemQuestion = 191,
        OemTilde = 192, OemOpenBrackets = 219, OemPipe = 220, OemCloseBrackets = 221, OemQuotes = 222
    }

    public struct KeyboardState
    {
        private HashSet<Keys> held;

        internal KeyboardState(HashSet<Keys> held)
        {
            this.held = held;
        }

        public bool IsKeyDown(Keys key)
        {
            return held != null && held.Contains(key);
        }
    }

    public static class Keyboard
    {
        private static Queue<string> lines = new Queue<string>();
        private static HashSet<Keys> held = new HashSet<Keys>();

        public static void QueueLine(string line)
        {
            lock (lines)
                lines.Enqueue(line);
        }

        /// <summary>Called by Game.Tick at the start of each frame.</summary>
        internal static void NextFrame()
        {
            string line;
            lock (lines)
            {
                if (lines.Count == 0)
                    return;
                line = lines.Dequeue();
            }
            HashSet<Keys> keys = new HashSet<Keys>();
            foreach (string name in line.Split(new char[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries))
            {
                Keys key;
                if (Enum.TryParse(name, true, out key))
                    keys.Add(key);
                else
                    Console.Error.WriteLine("unknown key: " + name);
            }
            held = keys;
        }

        public static KeyboardState GetState()
        {
            return new KeyboardState(held);
        }
    }

    public enum ButtonState { Released, Pressed }

    public struct GamePadButtons
    {
        public ButtonState A, B, X, Start, Back;
    }

    public struct GamePadDPad
    {
        public ButtonState Up, Down;
    }

    public struct GamePadThumbSticks
    {
        public Vector2 Left;
    }

    public struct GamePadTriggers
    {
        public float Right;
    }

    public struct GamePadState
    {
        public GamePadButtons Buttons;
        public GamePadDPad DPad;
        public GamePadThumbSticks ThumbSticks;
        public GamePadTriggers Triggers;
    }

    public static class GamePad
    {
        /// <summary>No pad is connected: every button is released, every stick and trigger at rest.</summary>
        public static GamePadState GetState(PlayerIndex player)
        {
            return new GamePadState();
        }

        public static bool SetVibration(PlayerIndex player, float leftMotor, float rightMotor)
        {
            return false;
        }
    }
}
