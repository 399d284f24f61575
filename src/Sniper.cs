using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Krypton.Lights;

namespace PlainSight
{
    public class Sniper : Character
    {
        public static Dictionary<string, Animation> SniperAnimations;

        public Timer ShotTimer;
        Texture2D Bullet;
        public int ShotCount;

        public int ShotCooldown
        {
            get
            {
                if (Globals.OptionSniperShotCooldown == 0) return 50;
                return Globals.OptionSniperShotCooldown;
            }
        }

        public Sniper()
        {
            if (SniperAnimations == null || SniperAnimations["reticle"].AnimationTexture.IsDisposed)
            {
                SniperAnimations = new Dictionary<string, Animation>();
                SniperAnimations.Add("reticle", new Animation("Animations\\SniperReticle", 1, 0, Animation.AnimationTypeEnum.OneShot));
            }
            Bullet = Globals.ContentManager.Load<Texture2D>("images\\bullet");

            CharacterAnimations = SniperAnimations;
            CurrentAnimation = new AnimationInstance(CharacterAnimations["reticle"], 0);
            CharacterSpeed = 400f;
            CanAttackThisAnimationCycle = true;
            ShotCount = 3;
            IsNPC = false;
        }

        public override Rectangle BoundingBox
        {
            get
            {
                boundingBoxRectangle.X = (int)Position.X - (int)(20f * Scale);
                boundingBoxRectangle.Y = (int)Position.Y - (int)(20f * Scale);
                boundingBoxRectangle.Width = (int)(20f * Scale);
                boundingBoxRectangle.Height = (int)(20f * Scale);
                return boundingBoxRectangle;
            }
        }
        public override void UpdateAnimation()
        {
            //Don't alter the fact we're one frame, and this animation never changes.
        }

        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);
            CurrentCharacterState = CharacterState.Moving; //He can't be attacking, or the character will animate when he shouldn't be.
            SortPosition = 1000f; //Make sure we're always on top.

            //If our timer is running, then lerp our color based on our cooldown time.  This creates the reloading effect.
            if (ShotTimer != null)
            {
                if (ShotTimer.Running)
                {
                    Tint = ShotTimer.ColorLerp(Color.Gray, Color.White);
                    Scale = ShotTimer.FloatLerp(0.5f, 1f);
                }
            }

        }

        public override void Draw(GameTime gameTime, SpriteBatch sb)
        {
            base.Draw(gameTime, sb);
            if (ShotCount <= 0) return; //Don't draw the bullet count if it's supposed to be dead.
            //Don't show the bullet while it is reloading.
            if (ShotTimer == null || !ShotTimer.Running)
            {
                Vector2 bulletShadowOffset = new Vector2(-2, -2);
                Vector2 bulletVector = (Position) + (new Vector2(20, 50) * Scale);
                Vector2 bulletVectorTwo = (Position) + (new Vector2(-30f, 40) * Scale);
                sb.Draw(Bullet, bulletShadowOffset + bulletVector, null, Color.Black * (Tint.A / 255f), 0f, Bullet.MidPoint(), 0.3f * Scale, SpriteEffects.None, DrawLayer);
                sb.DrawString(Globals.GameFont, ShotCount.ToString(), bulletShadowOffset+bulletVectorTwo, Color.Black * (Tint.A/255f), 0f, Vector2.Zero, Scale, SpriteEffects.None, 0f);

                sb.Draw(Bullet, bulletVector, null, Color.White * (Tint.A / 255f), 0f, Bullet.MidPoint(), 0.3f * Scale, SpriteEffects.None, DrawLayer);
                sb.DrawString(Globals.GameFont, ShotCount.ToString(), bulletVectorTwo, Tint, 0f, Vector2.Zero, Scale, SpriteEffects.None, 0f);
            }
        }

        public void ResetAttackStatus(Timer t)
        {
            //Don't unlock the attack if we're out of bullets.
            if (ShotCount >= 1)
            {
                CanAttackThisAnimationCycle = true;
                Tint = PlayerColor;
            }
            else
            {
                Tint = PlayerColor; //But do unlock the tint value.
                TimerManager.Instance.Add(50, SniperLastShot);
            }
        }

        void SniperLastShot(Timer t)
        {
            Tint = Color.Transparent;
            Globals.KryptonLightEngine.Lights.Remove(CharacterLight);
            CharacterSpeed = 0f;
            Alive = false;
        }
    }
}
