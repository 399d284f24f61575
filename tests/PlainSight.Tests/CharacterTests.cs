/*
 * Drives a Ninja and its animations directly by calling Update with fixed frame times, then checks
 * movement, facing, attack timing, stun, death and frame stepping. Run advances a character by
 * whole 20 ms frames. Shows tells which named animation is playing by matching the current frame
 * rectangle against that animation's frame at the same index. Each test opens a GameHarness first
 * and disposes it at the end.
 */
using System;
using Microsoft.Xna.Framework;
using Xunit;

namespace PlainSight.Tests
{
    public class CharacterTests
    {
        /// <summary>
        /// Every character update in these tests sees 20 ms elapsed, so 50 frames make one second
        /// of game time.
        /// </summary>
        static readonly GameTime Frame = new GameTime(TimeSpan.Zero, TimeSpan.FromMilliseconds(20));

        static void Run(Character c, int frames)
        {
            for (int i = 0; i < frames; i++)
                c.Update(Frame);
        }

        /// <summary>
        /// Compares rectangles only, so it tells animations apart only where their frames at the
        /// current index differ.
        /// </summary>
        static bool Shows(Character c, string key)
        {
            return c.CurrentAnimation.CurrentFrameRectangle == c.CharacterAnimations[key].Frames[c.CurrentAnimation.CurrentFrameIndex];
        }

        [Fact]
        public void MovesByDirectionSpeedAndFacesTheWayItWalks()
        {
            using (GameHarness game = new GameHarness())
            {
                Ninja ninja = new Ninja();
                ninja.CharacterSpeed = 100f;
                ninja.VelocityFactor = 2f;
                ninja.Direction = new Vector2(0, -1);
                ninja.FacingAngle = -MathHelper.PiOver2;
                ninja.CurrentCharacterState = Character.CharacterState.Moving;
                Run(ninja, 50);
                // Speed 100 times factor 2 over 50 × 20 ms = 1 s gives 200 units along direction
                // (0, -1), checked to one decimal place. The walk_up animation follows from the
                // facing angle of -π/2.
                Assert.Equal(-200f, ninja.Position.Y, 1);
                Assert.True(Shows(ninja, "walk_up"));

                // Stopping with a facing of 3π/4 is expected to switch to the matching standing
                // animation while the position holds.
                ninja.FacingAngle = MathHelper.PiOver4 * 3;
                ninja.CurrentCharacterState = Character.CharacterState.Stopped;
                Run(ninja, 1);
                Assert.True(Shows(ninja, "stand_downleft"));
                Assert.Equal(-200f, ninja.Position.Y, 1);

                // The box follows the position and the frame's opaque part.
                Rectangle box = ninja.BoundingBox;
                Assert.True(box.Contains((int)ninja.Position.X, (int)ninja.Position.Y));
            }
        }

        [Fact]
        public void AttackLandsOnceOnItsFrameThenStops()
        {
            using (GameHarness game = new GameHarness())
            {
                Ninja ninja = new Ninja();
                ninja.CurrentCharacterState = Character.CharacterState.Attacking;
                int landed = 0;
                // The loop ends as soon as the state leaves Attacking, with 200 frames (4 s) as
                // the bound.
                for (int i = 0; i < 200 && ninja.CurrentCharacterState == Character.CharacterState.Attacking; i++)
                {
                    ninja.Update(Frame);
                    // IsAttacking is expected only on the attack frame. Clearing
                    // CanAttackThisAnimationCycle, as a landed hit would, keeps it from reporting
                    // again in the same cycle.
                    if (ninja.IsAttacking)
                    {
                        Assert.Equal(ninja.CharacterAttackFrame, ninja.CurrentAnimation.CurrentFrameIndex);
                        landed++;
                        ninja.CanAttackThisAnimationCycle = false;
                    }
                }
                Assert.Equal(1, landed);
                Assert.Equal(Character.CharacterState.Stopped, ninja.CurrentCharacterState);
                // Once the attack animation has finished, the flag is set back for the next
                // attack.
                Assert.True(ninja.CanAttackThisAnimationCycle);
            }
        }

        [Fact]
        public void StunFallsRecoversAndLostHitPointsKill()
        {
            using (GameHarness game = new GameHarness())
            {
                Ninja ninja = new Ninja();
                // A 500 ms stun is 25 frames, well inside the 200 frames run afterwards.
                ninja.StunDurationOverrideMilliseconds = 500;
                ninja.CurrentCharacterState = Character.CharacterState.IsStunning;
                Run(ninja, 2);
                Assert.True(Shows(ninja, "dying_down"));
                Run(ninja, 200);
                Assert.Equal(Character.CharacterState.Stopped, ninja.CurrentCharacterState);
                Assert.True(ninja.Alive);

                // Lowering hit points is enough: the next update moves the character into IsDying
                // without any other call.
                ninja.HitPoints -= 1000;
                Run(ninja, 1);
                Assert.Equal(Character.CharacterState.IsDying, ninja.CurrentCharacterState);
                Run(ninja, 200);
                Assert.Equal(Character.CharacterState.Dead, ninja.CurrentCharacterState);
                Assert.False(ninja.Alive);
            }
        }

        [Fact]
        public void AnimationStepsOnFromItsStartingFrameAndBackFromItsLast()
        {
            using (GameHarness game = new GameHarness())
            {
                Animation walk = new Ninja().CharacterAnimations["walk_right"];
                // Starts at frame 3 at 10 frames a second, so a single 150 ms update moves one
                // frame, to 4.
                AnimationInstance instance = new AnimationInstance(walk, 3, 10f);
                Run(instance);
                Assert.Equal(4, instance.CurrentFrameIndex);
                Assert.Equal(walk.Frames[4], instance.CurrentFrameRectangle);

                // The direction is kept on the animation every ninja shares, so it is put back.
                try
                {
                    // Switching to Backward is expected to put the instance on the last frame,
                    // whose bounding box it then reports, and one update steps to the frame before
                    // it.
                    instance.AnimationDirection = Animation.AnimationDirectionEnum.Backward;
                    Assert.Equal(walk.BoundingBoxes[walk.FrameCount - 1], instance.BoundingBox);
                    Run(instance);
                    Assert.Equal(walk.FrameCount - 2, instance.CurrentFrameIndex);
                }
                finally
                {
                    instance.AnimationDirection = Animation.AnimationDirectionEnum.Forward;
                }
            }
        }

        // One update long enough for a frame change at 10 frames a second.
        static void Run(AnimationInstance instance)
        {
            instance.Update(new GameTime(TimeSpan.Zero, TimeSpan.FromMilliseconds(150)));
        }
    }
}
