using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace PlainSight
{
    // Reads left/right input from the d-pad, arrow keys or left thumbstick
    // and applies auto-repeat timing, so a held direction repeats, faster
    // the longer it is held.
    public class MenuValueAdjuster
    {
        private const int RepeatDelay = 150;
        private const int FasterRepeatDelay = 100;
        private const int FastestRepeatDelay = 50;
        private const float StickThreshold = 0.75f;

        int timer = RepeatDelay;
        bool canAct = true;

        int repeatCount;
        bool directionIsDown;

        /// <summary>
        /// Checks what the delta is and if it is not '0' we know they pressed
        /// some direction and then move onto that direction
        /// </summary>
        public int Read(InputState input, PlayerIndex? controllingPlayer)
        {
            int delta = ReadDirection(input, controllingPlayer);

            directionIsDown = (delta != 0);

            if (!directionIsDown || !canAct)
                return 0;

            canAct = false;

            return delta;
        }

        /// <summary>
        /// Applies the auto-repeat logic.
        /// </summary>
        public void Update(GameTime gameTime)
        {
            if (!directionIsDown)
            {
                // If the direction is neither left nor right, we are eligible
                // to act again as soon as a direction is pressed.
                canAct = true;
                timer = RepeatDelay;
                repeatCount = 0;
            }
            else if (!canAct)
            {
                // If we are waiting to autorepeat, have we waited long enough?
                timer -= gameTime.ElapsedGameTime.Milliseconds;

                if (timer <= 0)
                {
                    // Autorepeat!
                    canAct = true;
                    repeatCount++;

                    timer = RepeatDelay;

                    if (repeatCount > 2)
                        timer = FasterRepeatDelay;

                    if (repeatCount > 4)
                        timer = FastestRepeatDelay;
                }
            }
        }

        /// <summary>
        /// Helper for reading the left or -1 or right +1 keys
        /// </summary>
        private static int ReadDirection(InputState input, PlayerIndex? controllingPlayer)
        {
            PlayerIndex player;

            float ThumbX = ThumbstickX(input, controllingPlayer);

            if (input.IsButtonDown(Buttons.DPadLeft, controllingPlayer, out player) ||
                input.IsKeyDown(Keys.Left, controllingPlayer, out player) ||
                ThumbX < -StickThreshold)
            {
                return -1;
            }

            if (input.IsButtonDown(Buttons.DPadRight, controllingPlayer, out player) ||
                input.IsKeyDown(Keys.Right, controllingPlayer, out player) ||
                ThumbX > StickThreshold)
            {
                return 1;
            }

            return 0;
        }

        private static float ThumbstickX(InputState input, PlayerIndex? controllingPlayer)
        {
            if (controllingPlayer != null)
            {
                return input.GetLeftThumbstick((PlayerIndex)controllingPlayer).X;
            }

            float ThumbReturn = 0;
            for (int i = 0; i < InputState.MaxInputs; i++)
            {
                float Test = input.GetLeftThumbstick((PlayerIndex)i).X;
                if (System.Math.Abs(Test) > System.Math.Abs(ThumbReturn))
                    ThumbReturn = Test;

            }

            return ThumbReturn;
        }
    }
}
