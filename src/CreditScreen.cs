/*
 * Shows one credits image that slides up into place and hands off to a new main menu on any select
 * or cancel press. Draw places the texture at (640, 360), shifted by offset times the square of
 * TransitionPosition, so it rises from 1000 pixels below as the transition finishes. Both inputs
 * play a sound and go through OnCancel, which runs the base cancel and then adds a fresh
 * MainMenuScreen with the loading fly-away flag cleared.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System;

namespace PlainSight
{
    public class CreditScreen : MenuScreen
    {
        private Vector2 offset;

        private Texture2D CreditsTexture;

        public CreditScreen() : base("")
        {
            TransitionOnTime = TimeSpan.FromMilliseconds(500);
            offset = new Vector2(0, 1000);
        }

        public override void LoadContent()
        {
            base.LoadContent();

            CreditsTexture = Globals.ContentManager.Load<Texture2D>(@"images/creditsswitch");
        }

        protected override void OnCancel(PlayerIndex playerIndex)
        {
            base.OnCancel(playerIndex);

            Globals.DoLoadingScreenFlyAway = false;
            ScreenManager.AddScreen(new MainMenuScreen(), null);
        }

        public override void HandleInput(InputState input)
        {
            if (input.IsMenuSelect(null, out PlayerIndex playerIndex))
            {
                Effects.AttackSound.Play();
                OnCancel(playerIndex);
            }
            if (input.IsMenuCancel(null, out playerIndex))
            {
                Effects.AttackSound.Play();
                OnCancel(playerIndex);
            }
        }

        public override void Draw(GameTime gameTime)
        {
            // Squaring eases the slide: at TransitionPosition 0.5 the image sits 0.25 × 1000 = 250
            // pixels below its rest point.
            float transitionOffset = (float)Math.Pow(TransitionPosition, 2);
            ScreenManager.SpriteBatch.Begin();

            Vector2 CreditsPosition = new Vector2(640, 360);
            ScreenManager.SpriteBatch.Draw(CreditsTexture, CreditsPosition + (offset * transitionOffset), null, Color.White, 0.0f, CreditsTexture.MidPoint(), 1, SpriteEffects.None, 0);

            ScreenManager.SpriteBatch.End();

            base.Draw(gameTime);
        }
    }
}
