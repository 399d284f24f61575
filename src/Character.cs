using System;
using System.Collections.Generic;
using Krypton;
using Krypton.Lights;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace PlainSight
{
    // Base of every figure in the world. Screens, players and brains set the state; Update moves the
    // character, plays the animation that fits its state and facing, and runs the one-shot states
    // (attack, smoke bomb, stun, dying) until they hand back to Stopped (or Dead).
    public class Character
    {
        public enum CharacterState { Moving, Stopped, Attacking, Stunned, IsStunning, IsDying, Dead, ThrowingSmokeBomb, Standing, Idling }

        // Facing names in angle order: 0 is right, angles grow clockwise on screen (y points down).
        static readonly string[] Facings = { "right", "downright", "down", "downleft", "left", "upleft", "up", "upright" };
        static Texture2D LightTexture;

        public Vector2 Position;
        public Vector2 Direction;
        public float FacingAngle = MathHelper.PiOver2;
        public float VelocityFactor = 1f;
        public float CharacterSpeed = 75f; // pixels per second at VelocityFactor 1
        public CharacterState CurrentCharacterState = CharacterState.Stopped;
        public bool Alive = true;
        public IAI Brain;
        public bool IsNPC = true;
        public int HitPoints = 100;
        public int MaxHitPoints = 100;
        public int Score;
        public int NetworkId;
        public bool CanAttackThisAnimationCycle = true;
        public bool IsMarkedForDeath;
        public bool CharacterMarkedAsSafe;
        public int StunDurationOverrideMilliseconds;
        public Color Tint = Color.White;
        public Color PlayerColor = Color.White;
        public float Scale = 1f;
        public float SortPosition;
        public Dictionary<string, Animation> CharacterAnimations;
        public AnimationInstance CurrentAnimation;
        public int CharacterAttackFrame;
        public Light2D CharacterLight;
        protected Rectangle boundingBoxRectangle;

        CharacterState lastState = CharacterState.Stopped;
        AnimationInstance ownAnimation;
        string currentKey;
        bool oneShotDone, gettingUp;
        float stunMilliseconds;

        public Character()
        {
            if ((LightTexture == null || LightTexture.IsDisposed) && Globals.GraphicsDevice != null)
                LightTexture = LightTextureBuilder.CreatePointLight(Globals.GraphicsDevice, 250);
            CharacterLight = new Light2D { Texture = LightTexture, Range = 150f, Color = Color.White, Intensity = 1f, Fov = MathHelper.TwoPi, IsOn = true };
        }

        // True on the frame the attack lands, until the screen's DoAttack clears CanAttackThisAnimationCycle.
        public bool IsAttacking
        {
            get
            {
                return CurrentCharacterState == CharacterState.Attacking && CanAttackThisAnimationCycle
                    && Playing("attack") && CurrentAnimation.CurrentFrameIndex == CharacterAttackFrame;
            }
        }

        // Drawing depth for depth-sorted batches: further down the screen is nearer the front.
        public float DrawLayer { get { return MathHelper.Clamp(0.5f - SortPosition / 4000f, 0f, 1f); } }

        // The opaque part of the current frame in world space (the sheet's boxes are relative to the frame's top-left).
        public virtual Rectangle BoundingBox
        {
            get
            {
                Rectangle frame = CurrentAnimation.CurrentFrameRectangle, bb = CurrentAnimation.BoundingBox;
                boundingBoxRectangle.X = (int)Math.Floor(Position.X + (bb.X - frame.Width / 2f) * Scale);
                boundingBoxRectangle.Y = (int)Math.Floor(Position.Y + (bb.Y - frame.Height / 2f) * Scale);
                boundingBoxRectangle.Width = (int)(bb.Width * Scale);
                boundingBoxRectangle.Height = (int)(bb.Height * Scale);
                return boundingBoxRectangle;
            }
        }

        bool Playing(string action)
        {
            return currentKey != null && currentKey.StartsWith(action + "_") && CurrentAnimation == ownAnimation;
        }

        string Action()
        {
            switch (CurrentCharacterState)
            {
                case CharacterState.Moving: return "walk";
                case CharacterState.Attacking: return "attack";
                case CharacterState.ThrowingSmokeBomb: return "cast";
                case CharacterState.IsStunning:
                case CharacterState.Stunned:
                case CharacterState.IsDying:
                case CharacterState.Dead: return "dying";
                default: return "stand";
            }
        }

        string AnimationKey()
        {
            float angle = FacingAngle % MathHelper.TwoPi;
            if (angle < 0) angle += MathHelper.TwoPi;
            return Action() + "_" + Facings[(int)Math.Round(angle / MathHelper.PiOver4) % 8];
        }

        // Switches to <action>_<facing> when that key changes and exists; a one-shot keeps playing through facing changes.
        public virtual void UpdateAnimation()
        {
            string action = Action(), key = AnimationKey();
            if (key == currentKey || CharacterAnimations == null || !CharacterAnimations.ContainsKey(key)) return;
            if (action != "walk" && action != "stand" && Playing(action)) return;
            currentKey = key;
            oneShotDone = false;
            CurrentAnimation = ownAnimation = new AnimationInstance(CharacterAnimations[key], 0, 10f);
            CurrentAnimation.AnimationComplete += (sender, e) => { if (sender == CurrentAnimation) oneShotDone = true; };
        }

        public virtual void Update(GameTime gameTime)
        {
            float ms = (float)gameTime.ElapsedGameTime.TotalMilliseconds;
            // An animation set from outside (subclass constructor, screen, disguise) is kept until the key changes.
            if (CurrentAnimation != ownAnimation)
            {
                ownAnimation = CurrentAnimation;
                string key = AnimationKey();
                Animation shown;
                // Kept as that key only while it shows a frame of it; otherwise the key's own animation replaces it.
                currentKey = CharacterAnimations != null && CharacterAnimations.TryGetValue(key, out shown)
                    && Array.IndexOf(shown.Frames, CurrentAnimation.CurrentFrameRectangle) >= 0 ? key : null;
            }

            if (Brain != null) Brain.Update(gameTime, this);

            if (Alive && HitPoints <= 0 && CurrentCharacterState != CharacterState.IsDying && CurrentCharacterState != CharacterState.Dead)
                CurrentCharacterState = lastState == CharacterState.Stunned ? CharacterState.Dead : CharacterState.IsDying;

            CharacterState state = CurrentCharacterState;
            if (state != lastState)
            {
                gettingUp = false;
                if (state == CharacterState.Attacking) CanAttackThisAnimationCycle = true;
                if (state == CharacterState.ThrowingSmokeBomb)
                {
                    Effects.SmokeBomb?.Trigger(Position);
                    Effects.SmokeBombSound?.Play();
                }
                // A new one-shot starts from its first frame; dying carries on from a stun that was still falling.
                if (state == CharacterState.Attacking || state == CharacterState.ThrowingSmokeBomb || state == CharacterState.IsStunning
                    || (state == CharacterState.IsDying && lastState != CharacterState.IsStunning))
                    currentKey = null;
            }

            if (state == CharacterState.Moving)
                Position += Direction * CharacterSpeed * VelocityFactor * Globals.OptionVelocityFactor * ms / 1000f;
            if (state == CharacterState.Stunned && !gettingUp)
            {
                stunMilliseconds -= ms;
                gettingUp = stunMilliseconds <= 0;
            }

            UpdateAnimation();
            if (gettingUp) CurrentAnimation.UpdateBackwards(gameTime);
            else CurrentAnimation.Update(gameTime);

            switch (state)
            {
                case CharacterState.Attacking:
                case CharacterState.ThrowingSmokeBomb:
                    if (oneShotDone || !Playing(Action()))
                    {
                        CurrentCharacterState = CharacterState.Stopped;
                        CanAttackThisAnimationCycle = true;
                    }
                    break;
                case CharacterState.IsStunning:
                    if (oneShotDone || !Playing("dying"))
                    {
                        CurrentCharacterState = CharacterState.Stunned;
                        stunMilliseconds = StunDurationOverrideMilliseconds > 0 ? StunDurationOverrideMilliseconds : Utility.Random.Next(2000, 5000);
                        StunDurationOverrideMilliseconds = 0;
                    }
                    break;
                case CharacterState.Stunned:
                    // Getting up is the dying animation played backwards to its first frame.
                    if (gettingUp && CurrentAnimation.CurrentFrameIndex == 0)
                    {
                        gettingUp = false;
                        CurrentCharacterState = CharacterState.Stopped;
                    }
                    break;
                case CharacterState.IsDying:
                    if (oneShotDone && Playing("dying")) CurrentCharacterState = CharacterState.Dead;
                    break;
            }
            if (CurrentCharacterState == CharacterState.Dead) Alive = false;

            lastState = CurrentCharacterState;
            SortPosition = Position.Y + CurrentAnimation.CurrentFrameRectangle.Height * Scale / 2f;
            if (CharacterLight != null) CharacterLight.Position = Position;
        }

        public virtual void Draw(GameTime gameTime, SpriteBatch sb)
        {
            // A sniper's "safe" mark shows as a green cast.
            Color tint = CharacterMarkedAsSafe ? new Color(Tint.ToVector4() * new Vector4(0.5f, 1f, 0.5f, 1f)) : Tint;
            CurrentAnimation.Draw(gameTime, sb, Position, 0f, Scale, tint, DrawLayer);
        }

        // First other living, undamaged character whose box meets c's; coins are never targets, and
        // reticles only for another reticle.
        public static Character FindOverlappingCharacter(Character c, List<Character> characters)
        {
            Rectangle box = c.BoundingBox;
            foreach (Character other in characters)
            {
                if (other == c || other is Coin || !other.Alive || other.HitPoints <= 0 || (other is Sniper && !(c is Sniper))) continue;
                if (other.BoundingBox.Intersects(box)) return other;
            }
            return null;
        }

        public static int SortEntitiesBySortPosition(Character a, Character b)
        {
            int order = a.SortPosition.CompareTo(b.SortPosition);
            return order != 0 ? order : a.Position.X.CompareTo(b.Position.X);
        }
    }
}
