using System;
using Microsoft.Xna.Framework;

namespace PlainSight
{
    // A layer of the screen stack: a menu, a gameplay screen, a popup. It transitions on when
    // added, and transitions off before it is removed.
    public abstract class GameScreen
    {
        // A popup leaves the screens beneath it drawn and transitioning on.
        public bool IsPopup { get; protected set; }

        public TimeSpan TransitionOnTime { get; protected set; } = TimeSpan.Zero;

        public TimeSpan TransitionOffTime { get; protected set; } = TimeSpan.Zero;

        // 0 when fully on, 1 when fully off.
        public float TransitionPosition { get; protected set; } = 1;

        // 1 when fully on, 0 when fully off.
        public float TransitionAlpha
        {
            get { return 1f - TransitionPosition; }
        }

        public ScreenState ScreenState { get; protected set; } = ScreenState.TransitionOn;

        // Set when the screen is leaving for good: it is removed once its transition ends.
        public bool IsExiting { get; protected internal set; }

        // The top screen that is on or transitioning on, while the game window has focus.
        public bool IsActive
        {
            get
            {
                return !otherScreenHasFocus &&
                       (ScreenState == ScreenState.TransitionOn || ScreenState == ScreenState.Active);
            }
        }

        private bool otherScreenHasFocus;

        public ScreenManager ScreenManager { get; internal set; }

        // The player whose input this screen takes, or null to take input from any player.
        public PlayerIndex? ControllingPlayer { get; protected internal set; }

        public virtual void LoadContent() { }

        public virtual void UnloadContent() { }

        // Runs every frame for every screen on the stack, covered or not.
        public virtual void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            this.otherScreenHasFocus = otherScreenHasFocus;

            if (IsExiting)
            {
                ScreenState = ScreenState.TransitionOff;
                if (!UpdateTransition(gameTime, TransitionOffTime, 1))
                    ScreenManager.RemoveScreen(this);
            }
            else if (coveredByOtherScreen)
            {
                ScreenState = UpdateTransition(gameTime, TransitionOffTime, 1)
                    ? ScreenState.TransitionOff
                    : ScreenState.Hidden;
            }
            else
            {
                ScreenState = UpdateTransition(gameTime, TransitionOnTime, -1)
                    ? ScreenState.TransitionOn
                    : ScreenState.Active;
            }
        }

        // Moves TransitionPosition towards its end; false once it is there.
        private bool UpdateTransition(GameTime gameTime, TimeSpan time, int direction)
        {
            float transitionDelta = time == TimeSpan.Zero
                ? 1
                : (float)(gameTime.ElapsedGameTime.TotalMilliseconds / time.TotalMilliseconds);

            TransitionPosition += transitionDelta * direction;

            if ((direction < 0 && TransitionPosition <= 0) || (direction > 0 && TransitionPosition >= 1))
            {
                TransitionPosition = MathHelper.Clamp(TransitionPosition, 0, 1);
                return false;
            }
            return true;
        }

        // Only the top active screen gets input.
        public virtual void HandleInput(InputState input) { }

        public virtual void Draw(GameTime gameTime) { }

        // Transitions the screen off and removes it then; with no off transition it goes at once.
        public void ExitScreen()
        {
            if (TransitionOffTime == TimeSpan.Zero)
                ScreenManager.RemoveScreen(this);
            else
                IsExiting = true;
        }
    }
}
