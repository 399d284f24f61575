/*
 * Shows a popup instructions screen with a full-screen image, an A-button icon and a pulsing
 * yellow "Go" label. Menu select or menu cancel from the controlling player closes it.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Content;
using System;

namespace PlainSight
{
    public class InstructionsScreen : GameScreen
    {
        ContentManager content;
        SpriteFont font;
        Texture2D InstructionsTexture;
        Texture2D AButton;
        Texture2D BButton;
        Texture2D YButton;

		public InstructionsScreen()
		{
		    TransitionOnTime = TimeSpan.FromSeconds(0.5);
            TransitionOffTime = TimeSpan.FromSeconds(0.5);
			IsPopup = true;
		}

		public override void LoadContent()
		{
			content = Globals.ContentManager;
			InstructionsTexture = content.Load<Texture2D>(@"Images\Instructions");
			AButton = Globals.ContentManager.Load<Texture2D>(@"xbox\button_a");
			BButton = Globals.ContentManager.Load<Texture2D>(@"xbox\button_b");
			YButton = Globals.ContentManager.Load<Texture2D>(@"xbox\button_y");
			font = ScreenManager.GameFont;
			// The game clock is reset after loading, so the time spent loading textures isn't
			// counted as one long elapsed frame.
			ScreenManager.Game.ResetElapsedTime();
		}

		public override void HandleInput(InputState input)
		{
			PlayerIndex player;
			// Select and cancel both call ExitScreen, so either confirm or back dismisses the
			// screen.
			if (input.IsMenuSelect(ControllingPlayer, out player))
			{
				this.ExitScreen();
			}

			if (input.IsMenuCancel(ControllingPlayer, out player))
			{
				this.ExitScreen();
			}
		}

		public override void Draw(GameTime gameTime)
		{
			// Animate scale
			double time = gameTime.TotalGameTime.TotalSeconds;
			// Sin runs from -1 to 1, so pulsate runs from 0 to 2 and scale from 1.0 to 1.16. At 8
			// radians per second, one pulse lasts about 0.79 seconds.
			float pulsate = (float)Math.Sin(time * 8) + 1;
			float scale = 1 + pulsate * 0.08f;

			SpriteBatch spriteBatch = ScreenManager.SpriteBatch;

			// Only the background image is multiplied by TransitionAlpha, so the button and label
			// stay fully opaque while the screen fades.
			spriteBatch.Begin();

			// Draw fullscreen instructions image
			spriteBatch.Draw(
				InstructionsTexture,
				Vector2.Zero,
				Color.White * TransitionAlpha
			);

			// A button in the bottom-right corner
			spriteBatch.Draw(
				AButton,
				new Vector2(1100, 650),
				Color.White
			);

			// "Go" label next to the A button
			spriteBatch.DrawString(
				font,
				"Go",
				new Vector2(1170,665),
				Color.Yellow,
				0f,
				Vector2.Zero,
				scale,
				SpriteEffects.None,
				0f
			);

			spriteBatch.End();
		}
	}
}
