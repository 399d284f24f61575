using System.Collections.Generic;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace PlainSight
{
    // Button prompt pictures: the joypad's, or the keyboard keys that stand in for them.
    public static class ButtonGlyphs
    {
        // Whether the keyboard pictures are shown in place of the joypad's.
        public static bool UsingKeyboard
        {
            get
            {
                return InputState.KeyboardPlayerActive && InputState.KeyboardIsActive;
            }
        }

        // The picture for a single key, or null when the key has none.
        public static Texture2D Key(Keys key)
        {
            string asset = KeyAssetFor(key);
            if (asset != null)
            {
                return Load(asset);
            }
            return null;
        }

        // The arrow block drawn as one picture.
        public static Texture2D ArrowKeys
        {
            get { return Load("keys\\keyboard_arrows_none"); }
        }

        public static Texture2D MouseMove
        {
            get { return Load("keys\\mouse_move"); }
        }

        public static Texture2D MouseLeft
        {
            get { return Load("keys\\mouse_left_outline"); }
        }

        public static Texture2D MouseRight
        {
            get { return Load("keys\\mouse_right_outline"); }
        }

        private static readonly Dictionary<string, Texture2D> Cache = new Dictionary<string, Texture2D>();

        // The picture for a joypad button, shown as its keyboard key when the keyboard is in use
        // and that key has a picture.
        public static Texture2D Get(Buttons button)
        {
            Keys key;
            if (UsingKeyboard && KeyboardPrompts.TryGetValue(button, out key))
            {
                string asset = KeyAssetFor(key);
                if (asset != null)
                {
                    return Load(asset);
                }
            }
            return Load(XboxAssets[button]);
        }

        // The asset for a key that has a picture of its own, or null.
        private static string KeyAssetFor(Keys key)
        {
            if (key >= Keys.A && key <= Keys.Z)
            {
                return "keys\\keyboard_" + (char)('a' + (key - Keys.A)) + KeyStyle;
            }
            if (key >= Keys.D0 && key <= Keys.D9)
            {
                return "keys\\keyboard_" + (char)('0' + (key - Keys.D0)) + KeyStyle;
            }
            switch (key)
            {
                case Keys.Space: return "keys\\keyboard_space_outline";
                case Keys.Escape: return "keys\\keyboard_escape_outline";
                case Keys.Enter: return "keys\\keyboard_enter_outline";
                case Keys.Tab: return "keys\\keyboard_tab_outline";
                case Keys.Back: return "keys\\keyboard_backspace_outline";
                case Keys.Up: return "keys\\keyboard_arrow_up_outline";
                case Keys.Down: return "keys\\keyboard_arrow_down_outline";
                case Keys.Left: return "keys\\keyboard_arrow_left_outline";
                case Keys.Right: return "keys\\keyboard_arrow_right_outline";
                case Keys.LeftShift: case Keys.RightShift: return "keys\\keyboard_shift_outline";
                case Keys.LeftControl: case Keys.RightControl: return "keys\\keyboard_ctrl_outline";
                case Keys.LeftAlt: case Keys.RightAlt: return "keys\\keyboard_alt_outline";
                default: return null;
            }
        }

        // Each picture is loaded once and kept.
        private static Texture2D Load(string asset)
        {
            Texture2D texture;
            if (!Cache.TryGetValue(asset, out texture))
            {
                texture = Globals.ContentManager.Load<Texture2D>(asset);
                Cache[asset] = texture;
            }
            return texture;
        }

        // The outlined key set.
        private const string KeyStyle = "_outline";

        private static readonly Dictionary<Buttons, string> XboxAssets = new Dictionary<Buttons, string>
        {
            { Buttons.A, "xbox\\button_a" },
            { Buttons.B, "xbox\\button_b" },
            { Buttons.X, "xbox\\button_x" },
            { Buttons.Y, "xbox\\button_y" },
            { Buttons.Start, "xbox\\button_start" },
            { Buttons.Back, "xbox\\button_back" },
            { Buttons.LeftShoulder, "xbox\\bumper_left" },
            { Buttons.RightShoulder, "xbox\\bumper_right" },
            { Buttons.LeftTrigger, "xbox\\trigger_left" },
            { Buttons.RightTrigger, "xbox\\trigger_right" },
            { Buttons.DPadUp, "xbox\\dpad_up" },
            { Buttons.DPadDown, "xbox\\dpad_down" },
            { Buttons.DPadLeft, "xbox\\dpad_left" },
            { Buttons.DPadRight, "xbox\\dpad_right" },
            { Buttons.LeftStick, "xbox\\stick_left" },
            { Buttons.RightStick, "xbox\\stick_right" }
        };

        // The keys that stand in for the joypad's buttons on the prompts.
        internal static readonly Dictionary<Buttons, Keys> KeyboardPrompts = new Dictionary<Buttons, Keys>
        {
            { Buttons.A, Keys.Space },
            { Buttons.Start, Keys.Space },
            { Buttons.B, Keys.Escape },
            { Buttons.Back, Keys.Escape },
            { Buttons.X, Keys.Y },
            { Buttons.Y, Keys.Y },
            { Buttons.DPadUp, Keys.Up },
            { Buttons.DPadDown, Keys.Down },
            { Buttons.DPadLeft, Keys.Left },
            { Buttons.DPadRight, Keys.Right }
        };
    }
}
