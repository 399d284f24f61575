/*
 * Steps a sprite-sheet animation through its frames on a millisecond timer and draws the current
 * frame's source rectangle. Update adds scaled elapsed time and, once it passes MillisecondsPerFrame,
 * advances one frame forward or backward according to the direction stored on the Animation
 * object. MoveToNextFrame and MoveToPreviousFrame apply the looping, ping-pong or one-shot rule
 * and keep CurrentFrameIndex and CurrentFrameRectangle in step. A one-shot also raises
 * AnimationComplete when it reaches its end. Draw and BoundingBox read whatever frame the last
 * update left.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace PlainSight
{
    public class AnimationInstance
    {
        /// <summary>
        /// Handlers receive this instance as sender and null as the event data.
        /// </summary>
        public delegate void AnimationCompleteDelegate(object sender, object e);

        protected Animation Animation;

        public int CurrentFrameIndex;
        public Rectangle CurrentFrameRectangle;
        /// <summary>
        /// Holds milliseconds per frame: FPS 10 gives 1000 / 10 = 100, and Update compares it
        /// against elapsed milliseconds.
        /// </summary>
        public float MillisecondsPerFrame;
        /// <summary>
        /// Milliseconds gathered since the last frame change, reset to zero on each change.
        /// </summary>
        protected float FrameTimer;

        /// <summary>
        /// Set after the first completion notice and never cleared in this class, so an instance
        /// raises AnimationComplete at most once.
        /// </summary>
        private bool OneShotCallbackCalled;

        public event AnimationCompleteDelegate AnimationComplete;

        /// <summary>
        /// Converts to and from MillisecondsPerFrame; after the single-frame constructor the getter
        /// yields 1000 / float.MaxValue, effectively zero.
        /// </summary>
        public float FPS
        {
            get { return (1000.0f / MillisecondsPerFrame); }
            set { MillisecondsPerFrame = (1000.0f / value); }
        }

        public Animation.AnimationDirectionEnum AnimationDirection
        {
            get { return (Animation.AnimationDirection); }
            // Writes the direction onto the Animation object and moves the index to the end that
            // direction starts from.
            set
            {
                Animation.AnimationDirection = value;
                if (Animation.AnimationDirection == Animation.AnimationDirectionEnum.Backward)
                {
                    CurrentFrameIndex = Animation.FrameCount - 1;
                }
                else
                {
                    CurrentFrameIndex = 0;
                }
            }
        }

        /// <summary>
        /// FPS 20 yields 50 ms per frame.
        /// </summary>
        public AnimationInstance(Animation animation, int startingFrame, float FPS)
        {
            this.Animation = animation;
            MillisecondsPerFrame = 1000.0f / FPS;
            FrameTimer = 0;
            CurrentFrameIndex = startingFrame;
            CurrentFrameRectangle = animation.Frames[startingFrame];
        }

        /// <summary>
        /// With MillisecondsPerFrame at float.MaxValue, FrameTimer can never exceed it, so Update never
        /// changes frame and the instance shows startingFrame as a still image.
        /// </summary>
        public AnimationInstance(Animation animation, int startingFrame)
        {
            this.Animation = animation;
            MillisecondsPerFrame = float.MaxValue;
            FrameTimer = 0;
            CurrentFrameIndex = startingFrame;
            CurrentFrameRectangle = animation.Frames[startingFrame];
        }

        protected virtual void OnAnimationComplete()
        {
            if (AnimationComplete != null)
                AnimationComplete(this, null);
        }

        /// <summary>
        /// Ping-pong at the end repeats the last index and flips the direction so the next tick
        /// steps backward; with 4 frames the indices run 0,1,2,3,3,2,1,0,1,2,3,3 and so on.
        /// </summary>
        private void MoveToNextFrame()
        {
            if (Animation.AnimationType == Animation.AnimationTypeEnum.Looping)
            {
                CurrentFrameIndex++;
                if (CurrentFrameIndex >= Animation.FrameCount)
                {
                    CurrentFrameIndex = 0;
                }
            }

            if (Animation.AnimationType == Animation.AnimationTypeEnum.PingPong)
            {
                CurrentFrameIndex++;
                if (CurrentFrameIndex >= Animation.FrameCount)
                {
                    CurrentFrameIndex = Animation.FrameCount - 1;
                    Animation.AnimationDirection = Animation.AnimationDirectionEnum.Backward;
                }
            }

            if (Animation.AnimationType == Animation.AnimationTypeEnum.OneShot)
            {
                // One-shot stops on the last frame; the step that would pass it raises completion
                // instead of moving.
                if (CurrentFrameIndex < Animation.FrameCount - 1)
                {
                    CurrentFrameIndex++;
                }
                else
                {
                    if (!OneShotCallbackCalled)
                    {
                        OnAnimationComplete();
                        OneShotCallbackCalled = true;
                    }
                    CurrentFrameIndex = Animation.FrameCount - 1;
                }
            }

            CurrentFrameRectangle = Animation.Frames[CurrentFrameIndex];
        }

        /// <summary>
        /// Backward counterpart of MoveToNextFrame: looping wraps from 0 to the last frame,
        /// ping-pong jumps from -1 to index 1 and turns forward, and one-shot stops on frame 0 with
        /// the completion notice.
        /// </summary>
        private void MoveToPreviousFrame()
        {
            if (Animation.AnimationType == Animation.AnimationTypeEnum.Looping)
            {
                CurrentFrameIndex--;
                if (CurrentFrameIndex < 0)
                {
                    CurrentFrameIndex = (Animation.FrameCount - 1);
                }
            }
            if (Animation.AnimationType == Animation.AnimationTypeEnum.PingPong)
            {
                CurrentFrameIndex--;
                if (CurrentFrameIndex < 0)
                {
                    CurrentFrameIndex = 1;
                    Animation.AnimationDirection = Animation.AnimationDirectionEnum.Forward;
                }
            }

            if (Animation.AnimationType == Animation.AnimationTypeEnum.OneShot)
            {
                if (CurrentFrameIndex <= 0)
                {
                    if (!OneShotCallbackCalled)
                    {
                        OnAnimationComplete();
                        OneShotCallbackCalled = true;
                    }
                    CurrentFrameIndex = 0;
                }
                else
                {
                    CurrentFrameIndex--;
                }
            }
            CurrentFrameRectangle = Animation.Frames[CurrentFrameIndex];
        }

        /// <summary>
        /// A velocity factor of 2 plays twice as fast. At most one frame is stepped per call, and
        /// the overshoot is dropped because FrameTimer restarts at zero. With 100 ms per frame and
        /// 16 ms ticks, the change comes on the seventh call at 112 ms.
        /// </summary>
        public void Update(GameTime gameTime)
        {
            FrameTimer += gameTime.ElapsedGameTime.Milliseconds * Globals.OptionVelocityFactor;

            if (FrameTimer > MillisecondsPerFrame)
            {
                if (Animation.AnimationDirection == Animation.AnimationDirectionEnum.Forward)
                {
                    MoveToNextFrame();
                }
                else if (Animation.AnimationDirection == Animation.AnimationDirectionEnum.Backward)
                {
                    MoveToPreviousFrame();
                }
                FrameTimer = 0;
            }
        }

        /// <summary>
        /// Plays against the stored direction by swapping which step is called, and adds elapsed
        /// time unscaled.
        /// </summary>
        public void UpdateBackwards(GameTime gameTime)
        {
            FrameTimer += gameTime.ElapsedGameTime.Milliseconds;

            if (FrameTimer > MillisecondsPerFrame)
            {
                if (Animation.AnimationDirection == Animation.AnimationDirectionEnum.Forward)
                {
                    MoveToPreviousFrame();
                }
                if (Animation.AnimationDirection == Animation.AnimationDirectionEnum.Backward)
                {
                    MoveToNextFrame();
                }
                FrameTimer = 0;
            }
        }

        /// <summary>
        /// Follows the frame index left by the last update.
        /// </summary>
        public Rectangle BoundingBox { get => Animation.BoundingBoxes[CurrentFrameIndex]; }

        public void Draw(GameTime gameTime, SpriteBatch sb,
                         Vector2 Position, float Rotation,
                         float Scale, Color Tint, float Layer)
        {
            sb.Draw(Animation.AnimationTexture, Position, CurrentFrameRectangle, Tint, Rotation, Animation.Origin, Scale, SpriteEffects.None, Layer);
        }
    }
}
