/*
 * Draws one full-screen texture behind other screens. LoadContent loads it by a lower-cased asset
 * name through a private ContentManager, and UnloadContent frees it. Draw stretches it over the
 * viewport, darkened by TransitionAlpha during the half-second transitions on and off.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace PlainSight;

internal class BackgroundScreen : GameScreen
{
	private ContentManager content;

	private Texture2D backgroundTexture;

	private string BackgroundAssetName;

	public BackgroundScreen(string AssetName)
	{
		// Lower-cased once here, so the asset is always loaded under the lower-case name.
		BackgroundAssetName = AssetName.ToLowerInvariant();
		TransitionOnTime = TimeSpan.FromSeconds(0.5);
		TransitionOffTime = TimeSpan.FromSeconds(0.5);
	}

	public override void LoadContent()
	{
		// Its own manager, so that unloading it leaves the shared content to the other screens.
		content = new ContentManager(ScreenManager.Game.Services, Globals.ContentManager.RootDirectory);
		backgroundTexture = content.Load<Texture2D>(BackgroundAssetName);
	}

	public override void UnloadContent()
	{
		content.Unload();
	}

	public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
	{
		// Always passes false, so the base never treats this screen as covered, even with other
		// screens drawn on top.
		base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen: false);
	}

	public override void Draw(GameTime gameTime)
	{
		SpriteBatch spriteBatch = ScreenManager.SpriteBatch;
		Viewport viewport = ScreenManager.GraphicsDevice.Viewport;
		Rectangle destinationRectangle = new Rectangle(0, 0, viewport.Width, viewport.Height);
		spriteBatch.Begin();
		// TransitionAlpha goes into all three color channels and alpha is left alone. The texture
		// therefore fades to and from black instead of becoming see-through.
		spriteBatch.Draw(backgroundTexture, destinationRectangle, new Color(TransitionAlpha, TransitionAlpha, TransitionAlpha));
		spriteBatch.End();
	}
}
