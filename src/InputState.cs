using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace PlainSight
{
    // Reads the keyboard, the mouse and the gamepads once a frame and answers the screens'
    // questions about them. With the "keyboard" argument (InputAccess.IsEnabled) the keyboard
    // and mouse stand in for one more controller: the first player index with no gamepad, its
    // buttons on the keys that ButtonGlyphs shows and its left stick on WASD and the arrows.
    // While a text box takes typing (InputAccess.TextEntryActive) the keys act as no controller
    // and reach only the text-entry queries.
    public class InputState
    {
        public const int MaxInputs = 8;

        public readonly KeyboardState[] CurrentKeyboardStates = new KeyboardState[1];
        public readonly KeyboardState[] LastKeyboardStates = new KeyboardState[1];
        public readonly GamePadState[] CurrentGamePadStates = new GamePadState[MaxInputs];
        public readonly GamePadState[] LastGamePadStates = new GamePadState[MaxInputs];
        public MouseState CurrentMouseState;
        public MouseState LastMouseState;
        public KeyboardState CurrentTextEntryState;
        public KeyboardState LastTextEntryState;

        // Where the game's picture is shown in the window; the mouse is read in its coordinates.
        public Rectangle Picture = new Rectangle(0, 0, ScreenManager.PictureWidth, ScreenManager.PictureHeight);

        private readonly MoveStickFilter[] StickFilters = new MoveStickFilter[MaxInputs];
        private readonly MoveKeyFilter KeyFilter = new MoveKeyFilter();
        private readonly Vector2[] LeftSticks = new Vector2[MaxInputs];

        // The keyboard plays as a controller (the "keyboard" argument).
        public static bool KeyboardIsActive
        {
            get { return InputAccess.IsEnabled; }
        }

        // The keyboard was the last controller used, so prompts show its keys.
        public static bool KeyboardPlayerActive { get; set; }

        public InputState()
        {
            for (int i = 0; i < MaxInputs; i++)
                StickFilters[i] = new MoveStickFilter();
        }

        // The player index the keyboard plays as: the first one with no gamepad connected.
        public PlayerIndex KeyboardPlayer
        {
            get
            {
                for (int i = 0; i < MaxInputs; i++)
                    if (!CurrentGamePadStates[i].IsConnected)
                        return (PlayerIndex)i;
                return (PlayerIndex)(MaxInputs - 1);
            }
        }

        public void Update()
        {
            LastKeyboardStates[0] = CurrentKeyboardStates[0];
            LastTextEntryState = CurrentTextEntryState;
            LastMouseState = CurrentMouseState;
            for (int i = 0; i < MaxInputs; i++)
            {
                LastGamePadStates[i] = CurrentGamePadStates[i];
                CurrentGamePadStates[i] = ReadGamePad(i);
            }

            CurrentTextEntryState = ReadKeyboard();
            bool keyboardPlays = KeyboardIsActive && !InputAccess.TextEntryActive;
            CurrentKeyboardStates[0] = keyboardPlays ? CurrentTextEntryState : new KeyboardState();
            CurrentMouseState = KeyboardIsActive ? ReadMouse() : new MouseState();

            UpdateSticks();
        }

        protected virtual KeyboardState ReadKeyboard()
        {
            return Keyboard.GetState();
        }

        protected virtual MouseState ReadMouse()
        {
            return Mouse.GetState();
        }

        protected virtual GamePadState ReadGamePad(int index)
        {
            return GamePad.GetState(index);
        }

        // Works out the sticks and which device was used last from the current states.
        private void UpdateSticks()
        {
            for (int i = 0; i < MaxInputs; i++)
            {
                LeftSticks[i] = StickFilters[i].Filter(CurrentGamePadStates[i].ThumbSticks.Left);
                if (CurrentGamePadStates[i].IsConnected && CurrentGamePadStates[i].Buttons != LastGamePadStates[i].Buttons)
                    KeyboardPlayerActive = false;
            }

            KeyboardState k = CurrentKeyboardStates[0];
            MoveKeys keys = KeyFilter.Filter(
                k.IsKeyDown(Keys.W) || k.IsKeyDown(Keys.Up),
                k.IsKeyDown(Keys.S) || k.IsKeyDown(Keys.Down),
                k.IsKeyDown(Keys.A) || k.IsKeyDown(Keys.Left),
                k.IsKeyDown(Keys.D) || k.IsKeyDown(Keys.Right));
            Vector2 stick = new Vector2((keys.Right ? 1 : 0) - (keys.Left ? 1 : 0), (keys.Up ? 1 : 0) - (keys.Down ? 1 : 0));
            if (stick != Vector2.Zero)
                stick.Normalize();
            LeftSticks[(int)KeyboardPlayer] += stick;

            if (k.GetPressedKeyCount() > LastKeyboardStates[0].GetPressedKeyCount())
                KeyboardPlayerActive = true;
        }

        // The mouse position in the game's 1280x720 picture.
        public Vector2 MousePosition
        {
            get
            {
                if (Picture.Width == 0 || Picture.Height == 0)
                    return Vector2.Zero;
                return new Vector2(
                    (CurrentMouseState.X - Picture.X) * ScreenManager.PictureWidth / (float)Picture.Width,
                    (CurrentMouseState.Y - Picture.Y) * ScreenManager.PictureHeight / (float)Picture.Height);
            }
        }

        public Vector2 MouseDifference
        {
            get { return new Vector2(CurrentMouseState.X - LastMouseState.X, CurrentMouseState.Y - LastMouseState.Y); }
        }

        public bool IsNewMouseLeftClick()
        {
            return CurrentMouseState.LeftButton == ButtonState.Pressed && LastMouseState.LeftButton == ButtonState.Released;
        }

        public bool IsNewMouseRightClick()
        {
            return CurrentMouseState.RightButton == ButtonState.Pressed && LastMouseState.RightButton == ButtonState.Released;
        }

        // Up is positive, as on a gamepad.
        public Vector2 GetLeftThumbstick(PlayerIndex playerIndex)
        {
            return LeftSticks[(int)playerIndex];
        }

        public Vector2 GetRightThumbstick(PlayerIndex playerIndex)
        {
            return CurrentGamePadStates[(int)playerIndex].ThumbSticks.Right;
        }

        // Whether the keyboard plays for controllingPlayer (any player when null).
        private bool KeyboardPlaysFor(PlayerIndex? controllingPlayer, out PlayerIndex playerIndex)
        {
            playerIndex = KeyboardPlayer;
            return controllingPlayer == null || controllingPlayer == playerIndex;
        }

        public bool IsNewKeyPress(Keys key, PlayerIndex? controllingPlayer, out PlayerIndex playerIndex)
        {
            return KeyboardPlaysFor(controllingPlayer, out playerIndex) &&
                   CurrentKeyboardStates[0].IsKeyDown(key) && LastKeyboardStates[0].IsKeyUp(key);
        }

        public bool IsKeyDown(Keys key, PlayerIndex? controllingPlayer, out PlayerIndex playerIndex)
        {
            return KeyboardPlaysFor(controllingPlayer, out playerIndex) && CurrentKeyboardStates[0].IsKeyDown(key);
        }

        // A gamepad button, or the key that stands in for it.
        public bool IsNewButtonPress(Buttons button, PlayerIndex? controllingPlayer, out PlayerIndex playerIndex)
        {
            return IsButton(button, controllingPlayer, out playerIndex, true);
        }

        public bool IsButtonDown(Buttons button, PlayerIndex? controllingPlayer, out PlayerIndex playerIndex)
        {
            return IsButton(button, controllingPlayer, out playerIndex, false);
        }

        private bool IsButton(Buttons button, PlayerIndex? controllingPlayer, out PlayerIndex playerIndex, bool newPress)
        {
            for (int i = 0; i < MaxInputs; i++)
            {
                if (controllingPlayer != null && (int)controllingPlayer.Value != i)
                    continue;
                playerIndex = (PlayerIndex)i;
                if (CurrentGamePadStates[i].IsButtonDown(button) && (!newPress || LastGamePadStates[i].IsButtonUp(button)))
                    return true;
            }

            // Start's key (Space) already plays A: the screens name the key they take for Start
            // themselves (Space to start a round, Escape to pause), so attacking never pauses.
            Keys key;
            if (button != Buttons.Start && ButtonGlyphs.KeyboardPrompts.TryGetValue(button, out key))
                return newPress
                    ? IsNewKeyPress(key, controllingPlayer, out playerIndex)
                    : IsKeyDown(key, controllingPlayer, out playerIndex);

            playerIndex = PlayerIndex.One;
            return false;
        }

        public bool IsMenuSelect(PlayerIndex? controllingPlayer, out PlayerIndex playerIndex)
        {
            return IsNewButtonPress(Buttons.A, controllingPlayer, out playerIndex) ||
                   IsNewButtonPress(Buttons.Start, controllingPlayer, out playerIndex) ||
                   IsNewKeyPress(Keys.Enter, controllingPlayer, out playerIndex);
        }

        public bool IsMenuCancel(PlayerIndex? controllingPlayer, out PlayerIndex playerIndex)
        {
            return IsNewButtonPress(Buttons.B, controllingPlayer, out playerIndex) ||
                   IsNewButtonPress(Buttons.Back, controllingPlayer, out playerIndex);
        }

        public bool IsMenuUp(PlayerIndex? controllingPlayer)
        {
            PlayerIndex playerIndex;
            return IsNewButtonPress(Buttons.DPadUp, controllingPlayer, out playerIndex) ||
                   IsNewButtonPress(Buttons.LeftThumbstickUp, controllingPlayer, out playerIndex);
        }

        public bool IsMenuDown(PlayerIndex? controllingPlayer)
        {
            PlayerIndex playerIndex;
            return IsNewButtonPress(Buttons.DPadDown, controllingPlayer, out playerIndex) ||
                   IsNewButtonPress(Buttons.LeftThumbstickDown, controllingPlayer, out playerIndex);
        }

        // The keys as typed into a text box, whether or not the keyboard plays.
        public bool IsNewTextEntryKeyPress(Keys key)
        {
            return CurrentTextEntryState.IsKeyDown(key) && LastTextEntryState.IsKeyUp(key);
        }

        public bool IsTextEntryKeyDown(Keys key)
        {
            return CurrentTextEntryState.IsKeyDown(key);
        }
    }
}
