/*
 * Shows a popup pause menu over online gameplay whose entries depend on role and language. The
 * host gets Restart and Quit, a client gets Leave, and the Music and Sound volume entries appear
 * only when the language is not Chinese. Every action is handed to the owning
 * OnlineGameplayScreen. Volume input is read while a volume entry is highlighted, and any change
 * is saved once when the screen unloads, which also notifies the owner.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace PlainSight
{
	// Pause menu during online gameplay
	// HOST: Resume, Restart, Music/Sound volume, Quit
	// CLIENT: Resume, Music/Sound volume, Leave
	// Restart and Quit are host-only
	internal class OnlinePauseMenuScreen : MenuScreen
	{
		public OnlineGameplayScreen Owner;

		string PausedText = "Paused";

		// Panel ease-in offset
		Vector2 offset;

		MenuValueAdjuster VolumeAdjuster = new MenuValueAdjuster();
		/// <summary>
		/// Set by any successful adjustment and read once in UnloadContent, so settings are saved
		/// at most once per pause.
		/// </summary>
		bool VolumeChanged;

		public OnlinePauseMenuScreen(OnlineGameplayScreen owner) : base("")
		{
			Owner = owner;
			IsPopup = true;
			// This offset is scaled linearly by TransitionPosition, so at 0.5 the panel sits 500
			// px below its rest position.
			offset = new Vector2(0f, 1000f);

			string resumeText = "Resume";
			string restartText = "Restart";
			string quitText = "Quit";
			string leaveText = "Leave";
			if (Globals.Language == "schinese")
			{
				PausedText = "已暂停";
				resumeText = "继续";
				restartText = "重新开始";
				quitText = "退出";
				leaveText = "离开";
			}

			// Resume — everyone
			MenuEntry resumeGameMenuEntry = new MenuEntry(resumeText);
			resumeGameMenuEntry.Selected += ResumeSelected;
			MenuEntries.Add(resumeGameMenuEntry);

			// Restart — host only
			if (NetworkManager.IsHost)
			{
				MenuEntry restartGameMenuEntry = new MenuEntry(restartText);
				restartGameMenuEntry.Selected += RestartSelected;
				MenuEntries.Add(restartGameMenuEntry);
			}

			// Volume entries — only shown for non-Chinese.
			if (Globals.Language != "schinese")
			{
				MenuEntries.Add(new VolumeMenuEntry("Music", VolumeMenuEntry.Channel.Music));
				MenuEntries.Add(new VolumeMenuEntry("Sound", VolumeMenuEntry.Channel.Sound));
			}

			// Quit / Leave
			if (NetworkManager.IsHost)
			{
				MenuEntry quitGameMenuEntry = new MenuEntry(quitText);
				quitGameMenuEntry.Selected += QuitSelected;
				MenuEntries.Add(quitGameMenuEntry);
			}
			else
			{
				MenuEntry leaveMenuEntry = new MenuEntry(leaveText);
				leaveMenuEntry.Selected += LeaveSelected;
				MenuEntries.Add(leaveMenuEntry);
			}
		}

		public override void HandleInput(InputState input)
		{
			base.HandleInput(input);

			// Skips volume handling while the screen is not Active, for example during a
			// transition.
			if (ScreenState != ScreenState.Active)
				return;

			// Volume slider - adjusted when a volume entry is highlighted.
			int volumeDelta = VolumeAdjuster.Read(input, ControllingPlayer);
			var volumeEntry = SelectedEntry as VolumeMenuEntry;
			// Adjust runs only for a nonzero delta on a highlighted volume entry. The tick and the
			// flag follow only when it returns true.
			if (volumeEntry != null && volumeDelta != 0 && volumeEntry.Adjust(volumeDelta))
			{
				Effects.StunSound.Play();   // menu tick sound
				VolumeChanged = true;
			}
		}

		public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
		{
			base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);

			VolumeAdjuster.Update(gameTime);
		}

		public override void UnloadContent()
		{
			// Runs on every unload, whichever entry or cancel closed the menu.
			Owner.OnPauseMenuClosed(this);

			if (VolumeChanged)
				AudioSettings.Save(ScreenManager.StorageDevice);

			base.UnloadContent();
		}

		void ResumeSelected(object sender, PlayerIndexEventArgs e)
		{
			ExitScreen();
		}

		void RestartSelected(object sender, PlayerIndexEventArgs e)
		{
			// The menu exits before the owner restarts.
			ExitScreen();
			Owner.RestartGame();
		}

		void QuitSelected(object sender, PlayerIndexEventArgs e)
		{
			// Quit and Leave do not call ExitScreen here and leave closing to the owner.
			Owner.QuitToGameSelect();
		}

		void LeaveSelected(object sender, PlayerIndexEventArgs e)
		{
			Owner.LeaveSession(null);
		}

		protected override void OnCancel(PlayerIndex playerIndex)
		{
			// Same as selecting Resume
			ExitScreen();
		}

		public override void Draw(GameTime gameTime)
		{
			SpriteBatch spriteBatch = ScreenManager.SpriteBatch;
			spriteBatch.Begin();

			// Panel grows to fit the entry count, ease slide applied.
			Rectangle bounds = PausePanel.Bounds(ScreenManager.MenuFont, PausedText, menuEntries.Count, ScreenManager.GraphicsDevice.Viewport.Width);
			bounds.Offset((int)(offset.X * TransitionPosition), (int)(offset.Y * TransitionPosition));
			spriteBatch.Draw(panel, bounds, Color.White);

			Vector2 position = new Vector2(640f, 180f);
			Vector2 strOrigin = ScreenManager.MenuFont.MeasureString(PausedText) / 2f;
			spriteBatch.DrawString(ScreenManager.MenuFont, PausedText, position + offset * TransitionPosition,
				new Color(55, 55, 55), 0f, strOrigin, 1.25f, SpriteEffects.None, 0f);

			spriteBatch.End();

			base.Draw(gameTime);
		}

		// Walks down the panel from y=275, stepping by each entry's measured height.
		protected override void UpdateMenuEntryLocations()
		{
			Vector2 position = new Vector2(0f, 275f);
			for (int i = 0; i < menuEntries.Count; i++)
			{
				MenuEntry entry = menuEntries[i];

				// Centre each entry horizontally on the back buffer.
				position.X = ScreenManager.GraphicsDevice.Viewport.Width / 2 - entry.GetWidth(this) / 2;
				// The slide offset is added to a copy, so position itself only steps down by entry
				// heights.
				entry.Position = position + offset * TransitionPosition;
				position.Y += entry.GetHeight(this);
			}
		}
	}
}
