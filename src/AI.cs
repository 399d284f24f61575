/*
 * Runs a wait-then-wander loop for one computer-controlled character, driven by calling Update
 * once per frame with that character. Reset starts it in Waiting with a random delay. When the
 * delay runs out, Update picks a target through GetNewLocation and steers the character every
 * frame until it is close, then goes back to Waiting with a new delay.
 */
using Microsoft.Xna.Framework;
using System;

namespace PlainSight
{
    public class AI : IAI
    {
        public enum AIState
        {
            MovingToLocation,
            Waiting
        }

        private const int ENEMY_DISTANCE_THRESHOLD_SQUARED = 60*60;

        public AIState CurrentAIState;

        public Vector2 TargetLocation;

        protected double WaitTime;
        protected int MinWaitTime;
        protected int MaxWaitTime;

        public AI()
        {
            Reset();
        }

        /// <summary>
        /// The wait values are milliseconds because Update subtracts elapsed milliseconds; an
        /// override should set MinWaitTime and MaxWaitTime before drawing WaitTime.
        /// </summary>
        public virtual void Reset()
        {
            MinWaitTime = 0;
            MaxWaitTime = 5000;
            WaitTime = Utility.Random.Next(MinWaitTime, MaxWaitTime);
            CurrentAIState = AIState.Waiting;
        }

        public virtual void Update(GameTime gameTime, Character c)
        {
            if (c.CurrentCharacterState == Character.CharacterState.Dead) return;

            if (c.CurrentCharacterState != Character.CharacterState.IsDying
                && c.CurrentCharacterState != Character.CharacterState.Dead
                && c.CurrentCharacterState != Character.CharacterState.IsStunning
                && c.CurrentCharacterState != Character.CharacterState.Stunned)
            {
                if (CurrentAIState == AIState.Waiting)
                {
                    WaitTime -= gameTime.ElapsedGameTime.TotalMilliseconds;

                    if (WaitTime <= 0)
                    {
                        // Zero means no target yet, so clearing it here makes the moving branch
                        // pick a new location.
                        TargetLocation = Vector2.Zero;
                        CurrentAIState = AIState.MovingToLocation;
                    }
                }

                // This is not an else, so movement starts in the same frame that waiting ends.
                if (CurrentAIState == AIState.MovingToLocation)
                {
                    if (TargetLocation == Vector2.Zero)
                            TargetLocation = GetNewLocation(c);

                        c.Direction = TargetLocation - c.Position;
                        c.Direction.Normalize();
                        c.FacingAngle = Utility.GetAngleBetweenPositions(c.Position, TargetLocation);
                        c.CurrentCharacterState = Character.CharacterState.Moving;

                        // A squared distance under 100 means within 10 units. For example, offsets
                        // of 6 and 8 give 36+64=100, which does not count as arrived yet.
                        if ((TargetLocation - c.Position).LengthSquared() < 100)
                        {
                            c.CurrentCharacterState = Character.CharacterState.Stopped;
                            CurrentAIState = AIState.Waiting;
                            WaitTime = Utility.Random.Next(MinWaitTime, MaxWaitTime);
                        }
                }
            }
        }

        protected virtual Vector2 GetNewLocation(Character c)
        {
            // The arguments work out to -600, -320, 600 and 320 around the origin.
            return Utility.GetRandomLocation(-1200/2, -640/2, 1200/2, 640/2);
        }
    }
}
