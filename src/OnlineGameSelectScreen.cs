/*
 * Runs the online game-mode menu, where the host picks one of seven modes and each client mirrors
 * the host's highlight. On the host, each entry gets a Selected handler that broadcasts
 * GoToTeamSelect with the chosen mode and opens team selection, and Update broadcasts the
 * highlighted index whenever it changes. Clients subscribe to NetworkManager events in LoadContent
 * and drop them in UnloadContent. They accept only the host's messages and follow its highlight,
 * its mode choice and its return to the lobby. Client input is limited to Back/Escape, which
 * leaves the lobby, while Draw and UpdateMenuEntryLocations slide both panels and the entries by
 * the squared transition position.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace PlainSight
{
	// Game mode selection menu.
	// HOST can cursor-browse; CLIENT sees read-only highlight
	public class OnlineGameSelectScreen : MenuScreen
	{
		// Screen slide offset — left panel slides off left, right panel slides off right
		Vector2 offsetLeft;
		Vector2 offsetRight;

		string GameSelectText = "Select Game";
		string WaitingForHostText = "Waiting for host...";

		/// <summary>
		/// Starts at -1, which no valid index equals, so the host's first Update sends its current
		/// highlight even if it never moves the cursor.
		/// </summary>
		int LastSentHighlight = -1;

        // Play order of the menu entries.
        static readonly GameMode[] ModeOrder = new GameMode[]
        {
            GameMode.NinjaParty2,           //  0  Ninja Party
            GameMode.CatchAThief,           //  1  Catch A Thief
            GameMode.DeathRace,             //  2  Death Race
            GameMode.KnightsVsNinjas,       //  3  Knights vs. Ninjas
            GameMode.Assassin,              //  4  Assassin
            GameMode.NinjaBattleground,     //  5  Ninja Battle Royale
            GameMode.NinjaParty,            //  6  Ninja Party Classic
        };


		/// <summary>
		/// The offsets are scaled by TransitionPosition squared. At 0.5 the factor is 0.25, so the
		/// left panel sits 250 px left of rest and the right panel 500 px right; at 0 both are at
		/// rest.
		/// </summary>
		public OnlineGameSelectScreen() : base("")
		{
			TransitionOnTime  = System.TimeSpan.FromMilliseconds(500);
			offsetLeft        = new Vector2(-1000f, 0f);
			offsetRight       = new Vector2(2000f, 0f);

			if (Globals.Language == "schinese") 
			{
				GameSelectText		= "选择游戏";
				WaitingForHostText  = "等待房主选择...";
            }
        }

		public override void LoadContent()
		{
			base.LoadContent();
			Globals.ResetRoundTotals();
			InitializeMenuEntries();

			// These events stay subscribed until UnloadContent removes them, so the two methods
			// must keep the same pair of handlers.
			NetworkManager.MessageReceived += OnMessageReceived;
			NetworkManager.SessionEnded    += OnSessionEnded;
		}

		public override void UnloadContent()
		{
			NetworkManager.MessageReceived -= OnMessageReceived;
			NetworkManager.SessionEnded    -= OnSessionEnded;
			base.UnloadContent();
		}

		void InitializeMenuEntries()
		{
			// One entry per mode, in ModeOrder.
			string[] englishLabels = new string[]
			{
				"Ninja Party",
				"Catch A Thief",
				"Death Race",
				"Knights vs. Ninjas",
				"Assassin",
				"Ninja Battle Royale",
				"Ninja Party Classic",
			};
			// Both label arrays must line up with ModeOrder, because entry i is turned into a mode
			// with ModeOrder[i] in ModeSelected and Draw.
			string[] chineseLabels = new string[]
			{
				"忍者派对",
				"捉贼行动",
				"死亡竞速",
				"骑士对忍者",
				"刺客",
				"忍者大逃杀",
				"忍者派对 经典版",
            };

			string[] labels = (Globals.Language == "schinese") ? chineseLabels : englishLabels;

			menuEntries.Clear();

            for (int i = 0; i < labels.Length; i++)
            {
                MenuEntry entry = new MenuEntry(labels[i]);
                // Only the host gets Selected handlers, so a client's entries do nothing even if
                // selected.
                if (NetworkManager.IsHost)
                {
                    // Copies i because a for-loop variable is shared across iterations, and
                    // without the copy every lambda would see labels.Length when it ran.
                    int modeIndex = i;
                    entry.Selected += (sender, e) => ModeSelected(modeIndex);
                }

                menuEntries.Add(entry);
            }
        }

		void OnMessageReceived(NetMessageType type, Steamworks.CSteamID sender, byte[] data)
		{
			// Messages from any peer other than the host are dropped, so only the host can steer
			// this screen.
			if (sender != NetworkManager.HostId)
				return;

			if (type == NetMessageType.GameSelectHighlight && data.Length >= 1)
			{
				int index = data[0];
				// data[0] is a byte, so the index is never negative. The bound check rejects
				// values past the entry count, so a byte of 9 is ignored with seven entries.
				if (index >= 0 && index < menuEntries.Count)
					selectedEntryIndex = index;
			}

			// Host picked a mode — follow it to team selection
			if (type == NetMessageType.GoToTeamSelect && data.Length >= 1 && !NetworkManager.IsHost)
			{
				// This byte is the GameMode value written by ModeSelected, not a menu index.
				GameMode mode = (GameMode)data[0];
				ScreenManager.AddScreen(new OnlineTeamSelectScreen(mode, false), null);
			}

			// Host went back to lobby — client follows
			if (type == NetMessageType.GoToLobby && !NetworkManager.IsHost)
				LoadingScreen.Load(ScreenManager, false, null, new GameScreen[] { new LobbyScreen() });
		}

		void OnSessionEnded(string reason)
		{
			// Rebuilds the main-menu stack and passes the session's end reason on to
			// PlayModeMenuScreen.
			LoadingScreen.Load(ScreenManager, false, null,
				new GameScreen[] { new MainMenuBackgroundScreen(), new PlayModeMenuScreen(reason) });
		}

		public override void HandleInput(InputState input)
		{
			// Host handles their own input normally
			if (NetworkManager.IsHost)
			{
				base.HandleInput(input);
				return;
			}

			// Client: only allow leaving, block everything else
			if (input.IsNewButtonPress(Buttons.Back, null, out PlayerIndex pi) ||
				input.IsNewKeyPress(Keys.Escape, null, out pi))
			{
				// Leaving passes null as the reason, unlike OnSessionEnded.
				Effects.AttackSound.Play();
				NetworkManager.LeaveLobby();
				LoadingScreen.Load(ScreenManager, false, null,
					new GameScreen[] { new MainMenuBackgroundScreen(), new PlayModeMenuScreen(null) });
			}
		}

		/// <summary>
		/// Converts the menu index to a mode through ModeOrder. Clients are told first, and then
		/// the host pushes its own team-select screen with the same mode.
		/// </summary>
		void ModeSelected(int modeIndex)
		{
			// Tell all clients which mode host picked → they move to team selection too
			byte[] data = new byte[] { (byte)ModeOrder[modeIndex] };
			NetworkManager.SendToAll(NetMessageType.GoToTeamSelect, data, true);

			ScreenManager.AddScreen(new OnlineTeamSelectScreen(ModeOrder[modeIndex], false), null);
		}

		/// <summary>
		/// GoToLobby carries no payload, and clients check only the message type for it.
		/// </summary>
		protected override void OnCancel(PlayerIndex playerIndex)
        {
			// Host goes back to lobby — tell clients to follow
			NetworkManager.SendToAll(NetMessageType.GoToLobby, null, true);
			LoadingScreen.Load(ScreenManager, false, null, new GameScreen[] { new LobbyScreen() });
		}

		public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
		{
			base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);

			// Host broadcasts highlight index whenever it changes
			if (NetworkManager.IsHost && selectedEntryIndex != LastSentHighlight)
			{
				// Records the index before sending, so the next change is sent once and unchanged
				// frames send nothing.
				LastSentHighlight = selectedEntryIndex;
				NetworkManager.SendToAll(NetMessageType.GameSelectHighlight, new byte[] { (byte)selectedEntryIndex }, true);
			}
		}

		public override void Draw(GameTime gameTime)
		{
			SpriteBatch spriteBatch = ScreenManager.SpriteBatch;
			Vector2 position = new Vector2(300, 180);
			float ease = (float)System.Math.Pow(TransitionPosition, 2);

			spriteBatch.Begin();

			// Left panel: "Select Game" frame, sliding with the squared transition position.
			Rectangle leftPanel = new Rectangle(300 - 180, 100, 360, 540);
			leftPanel.Offset((int)(offsetLeft.X * ease), (int)(offsetLeft.Y * ease));
			spriteBatch.Draw(panel, leftPanel, Color.White);

			string strLeft   = GameSelectText;
			Vector2 leftPos  = position;
			Vector2 leftOrig = ScreenManager.MenuFont.MeasureString(strLeft) / 2;
			// The heading is larger and blue for the host, who can choose, and smaller and grey
			// for clients.
			Color leftColor  = NetworkManager.IsHost ? Color.Blue : new Color(55, 55, 55);
			float leftScale  = NetworkManager.IsHost ? 1.25f : 0.9f;
			spriteBatch.DrawString(ScreenManager.MenuFont, strLeft, leftPos + offsetLeft * ease, leftColor, 0f, leftOrig, leftScale, SpriteEffects.None, 0f);

			if (!NetworkManager.IsHost)
			{
				Vector2 size = ScreenManager.GameFont.MeasureString(WaitingForHostText);
				Vector2 labelPos = new Vector2(PromptBar.RightOf(size.X), 660);
				PromptBar.DrawLabel(spriteBatch, ScreenManager.GameFont, WaitingForHostText, labelPos, Color.Yellow * TransitionAlpha);
			}

			// Right panel: thumbnail box only.
			Rectangle rightPanel = new Rectangle(540, 160, 680, 400);
			Rectangle thumbBox   = new Rectangle(560, 180, 640, 360);
			rightPanel.Offset((int)(offsetRight.X * ease), (int)(offsetRight.Y * ease));
			thumbBox.Offset((int)(offsetRight.X * ease), (int)(offsetRight.Y * ease));

			// Guards the ModeOrder lookup against an out-of-range index such as -1, and then
			// neither the right panel nor the thumbnail is drawn.
			bool modeSelected = selectedEntryIndex >= 0 && selectedEntryIndex < ModeOrder.Length;
			if (modeSelected)
				spriteBatch.Draw(panel, rightPanel, Color.White);

			spriteBatch.End();

			// Thumbnail is drawn after the batch has ended
			if (modeSelected)
				InstructionScreens.DrawThumbnail(spriteBatch, ModeOrder[selectedEntryIndex], thumbBox);

			// Called last, so whatever the base draws lands over the panels and the thumbnail.
			base.Draw(gameTime);
		}

		protected override void UpdateMenuEntryLocations()
		{
			Vector2 position = new Vector2(0f, 275f);
			float ease = (float)System.Math.Pow(TransitionPosition, 2);

			// All entries centred under the "Select Game" frame (centre x = 300).
			int leftCenterX = 300;

			for (int i = 0; i < menuEntries.Count; i++)
            {
                MenuEntry entry = menuEntries[i];

                // Resetting X on each pass keeps the added offset from building up in X. The Y
                // part of offsetLeft is zero, so Y grows only by entry heights. For example, a
                // 200-wide entry starts at x = 200 and at ease 0.25 ends at x = -50.
                position.X = leftCenterX - entry.GetWidth(this) / 2;
				position += offsetLeft * ease;
				entry.Position = position;
				position.Y += entry.GetHeight(this);
			}
		}
	}
}
