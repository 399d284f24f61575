using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace PlainSight
{
    // A coin for the thieves. A collected coin still shows until a sniper comes near ("Coins disappear
    // only when seen!"): the screen then starts SniperVisibilityTimer, the coin fades out while it
    // runs, and the screen removes it once it has expired.
    public class Coin : Character
    {
        public static Dictionary<string, Animation> CoinAnimations;
        public bool Collected;
        public Timer SniperVisibilityTimer { get; private set; }
        public bool CoinVisibilityTimerExpired { get { return SniperVisibilityTimer.Expired; } }

        public Coin()
        {
            if (CoinAnimations == null || CoinAnimations["spin"].AnimationTexture.IsDisposed)
            {
                CoinAnimations = new Dictionary<string, Animation>();
                CoinAnimations.Add("spin", new Animation("Animations\\Coin", 8, 0, Animation.AnimationTypeEnum.Looping));
            }

            CharacterAnimations = CoinAnimations;
            CurrentAnimation = new AnimationInstance(CharacterAnimations["spin"], 0, 10f);
            SniperVisibilityTimer = new Timer();
            SniperVisibilityTimer.MillisecondsUntilExpire = 1000;
        }

        public override void UpdateAnimation()
        {
            //The coin only ever spins.
        }

        public override void Draw(GameTime gameTime, SpriteBatch sb)
        {
            float alpha = SniperVisibilityTimer.Running ? 1f - SniperVisibilityTimer.Delta : 1f;
            CurrentAnimation.Draw(gameTime, sb, Position, 0f, Scale, Tint * alpha, DrawLayer);
        }
    }
}
