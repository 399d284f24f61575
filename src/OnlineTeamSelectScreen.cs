/*
 * Runs the online pre-match lobby, where each connected player picks a team if the mode has teams
 * and then marks themselves ready. LoadContent clears the local ready flag, gives the player a
 * starting team and subscribes to network events; UnloadContent must remove those handlers again.
 * HandleInput changes the local team or ready state through NetworkManager, or lets the host send
 * everyone back to game select. Once every player is ready and the teams are valid, Update runs a
 * countdown; when it ends, the host broadcasts StartGame with the mode as one byte, and clients
 * react to it in OnMessageReceived. StartGame then starts the fly-in timer, and when that timer
 * expires the matching gameplay screen is loaded, while Draw shows the prompts, the player grid,
 * the countdown and the fly-in.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Steamworks;

namespace PlainSight
{
    // Team pre-game for online versus. Up to 8 players are shown in a grid of 4 per row;
    // the host gets "(host)" appended.
    public class OnlineTeamSelectScreen : GameScreen
    {
        /// <summary>
        /// TimeOnScreen must go above this value before a countdown can be armed, because Update
        /// compares it with &lt;=.
        /// </summary>
        private const int MinimumScreenTimeMilliseconds = 2000;
        /// <summary>
        /// Shown to players as whole seconds rounded up, so the countdown reads 3, 2, 1.
        /// </summary>
        private const int CountdownMilliseconds = 3000;

        GameMode mode;
        /// <summary>
        /// When true, LoadContent leaves each player's current team as it is instead of assigning a
        /// starting team.
        /// </summary>
        bool KeepTeams;
        /// <summary>
        /// Counts up in milliseconds, and only on frames where the screen is active.
        /// </summary>
        float TimeOnScreen;
        /// <summary>
        /// Set once by StartGame; from then on input, the countdown and any further start requests
        /// are ignored.
        /// </summary>
        bool SentStartGame;
        LoadingScreenFlyIn FlyIn;
        /// <summary>
        /// Runs for the fly-in duration; its expiry is what loads the gameplay screen, and Draw
        /// shows the fly-in only while it runs.
        /// </summary>
        Timer FlyInTimer;
        /// <summary>
        /// On the host this is its own mode; on a client it is the mode decoded from the host's
        /// StartGame byte.
        /// </summary>
        GameMode PendingMode;

        SpriteFont font;
        Ninja ninja;
        Sniper sniper;
        Everyone everyone;
        BlueKnight knight;

        /// <summary>
        /// Looked up on every access; the A glyph's height also sets the vertical layout of every
        /// slot.
        /// </summary>
        private Texture2D _aButton => ButtonGlyphs.Get(Buttons.A);
        private Texture2D _bButton => ButtonGlyphs.Get(Buttons.B);
        private Texture2D _dpadleft => ButtonGlyphs.Get(Buttons.DPadLeft);
        private Texture2D _dpadright => ButtonGlyphs.Get(Buttons.DPadRight);

        /// <summary>
        /// -1 means no countdown is running, a positive value is the milliseconds left, and 0 means
        /// the countdown has ended and the screen is waiting for the start.
        /// </summary>
        float CountdownRemaining = -1;

        // 4 slots per row. With more than 4 players we need a 2-row grid; up to 4 players
        // keep the single-row layout.
        const int SlotColumns = 4;
        // First-row icon center y and the spacing between rows in 2-row mode.
        const float TwoRowFirstCenterY = 190f;
        /// <summary>
        /// With these values the two rows are centered at y 190 and y 385.
        /// </summary>
        const float TwoRowSpacing = 195f;
        // Name tag under each player's icon, shared by 1-row and 2-row modes.
        const float NameScale = 0.75f;
        /// <summary>
        /// Names wider than this after scaling are shrunk by NameFitScale.
        /// </summary>
        const float NameMaxWidth = 236f;
        const float ReticleScale = 0.75f;
        const float IconDropY = 20f; // each character sits this many px lower than its grid center

        string ChooseTeamText = "Choose Team";
        string BackText = "Back";
        string ReadyText = "Ready";
        string NotReadyText = "Not Ready";
        string StartingText = "Starting...";
        string StartingInText = "Starting in {0}...";
        string HostTagText = "(host)";

        public OnlineTeamSelectScreen(GameMode gameMode, bool keepTeams = false)
        {
            this.mode = gameMode;
            this.KeepTeams = keepTeams;
            TransitionOnTime = TimeSpan.FromSeconds(0.85f);
            TransitionOffTime = TimeSpan.FromSeconds(0.5);
            IsPopup = true;

            // Only the "schinese" language replaces the English defaults; every other language
            // keeps them.
            if (Globals.Language == "schinese")
            {
                ChooseTeamText = "选择阵营";
                BackText = "返回";
                ReadyText = "准备完毕";
                NotReadyText = "未准备";
                StartingText = "即将开始...";
                StartingInText = "{0} 秒后开始...";
                HostTagText = "(房主)";
            }
        }

        public override void LoadContent()
        {
            font = ScreenManager.GameFont;
            ninja = new Ninja();
            sniper = new Sniper();
            knight = new BlueKnight();
            everyone = new Everyone();

            FlyIn = new LoadingScreenFlyIn();
            FlyInTimer = new Timer();
            FlyInTimer.MillisecondsUntilExpire = LoadingScreenFlyIn.DurationMilliseconds;
            FlyInTimer.OnTimerExpired += FlyInTimer_OnTimerExpired;

            // The ready flag is cleared on entry, so each player has to confirm again every time
            // this screen opens.
            NetworkManager.SetReady(false);
            if (!KeepTeams)
                NetworkManager.SetTeam(GetInitialTeam());
            // Both handlers must be removed in UnloadContent, or a closed screen would still react
            // to host messages and session ends.
            NetworkManager.MessageReceived += OnMessageReceived;
            NetworkManager.SessionEnded += OnSessionEnded;
        }

        public override void UnloadContent()
        {
            // Stopping the timer here keeps its expiry handler from loading a gameplay screen
            // after this screen is gone.
            if (FlyInTimer != null && FlyInTimer.Running)
                FlyInTimer.Stop();
            NetworkManager.MessageReceived -= OnMessageReceived;
            NetworkManager.SessionEnded -= OnSessionEnded;
            base.UnloadContent();
        }

        private bool IsTeamMode()
        {
            return IsTeamMode(mode);
        }

        internal static bool IsTeamMode(GameMode gameMode)
        {
            return Utility.IsTeamMode(gameMode);
        }

        /// <summary>
        /// Swaps between the two sides of a paired mode, for example Knight becomes Ninja and
        /// Sniper becomes PC; in any other mode the team comes back unchanged.
        /// </summary>
        internal static Team OppositeTeam(GameMode gameMode, Team current)
        {
            if (gameMode == GameMode.KnightsVsNinjas)
                return current == Team.Knight ? Team.Ninja : Team.Knight;
            if (gameMode == GameMode.CatchAThief || gameMode == GameMode.Assassin)
                return current == Team.Sniper ? Team.PC : Team.Sniper;
            return current;
        }

        private Team GetInitialTeam()
        {
            // If the local player is not in the list, IndexOf gives -1 and slot 0 is used instead.
            int slot = NetworkManager.Players.IndexOf(NetworkManager.LocalPlayer);
            if (slot < 0)
                slot = 0;
            return GetInitialTeam(slot);
        }

        private Team GetInitialTeam(int slot)
        {
            // Teams alternate by slot: slots 0 and 2 get Knight and slots 1 and 3 get Ninja; the
            // Sniper/PC modes split the same way, Death Race puts everyone on PC, and any other
            // mode uses Ninja.
            if (mode == GameMode.KnightsVsNinjas) return slot % 2 == 0 ? Team.Knight : Team.Ninja;
            if (mode == GameMode.CatchAThief || mode == GameMode.Assassin) return slot % 2 == 0 ? Team.Sniper : Team.PC;
            if (mode == GameMode.DeathRace) return Team.PC;
            return Team.Ninja;
        }

        private void ToggleTeam()
        {
            NetworkPlayer player = NetworkManager.LocalPlayer;
            // With no local player there is nothing to change.
            if (player == null)
                return;
            if (IsTeamMode())
                NetworkManager.SetTeam(OppositeTeam(mode, player.Team));
        }

        private bool TeamsAreValid()
        {
            if (!IsTeamMode())
                return true;

            // Any team mode other than Knights vs Ninjas is counted as Sniper against PC.
            Team teamA = mode == GameMode.KnightsVsNinjas ? Team.Knight : Team.Sniper;
            Team teamB = mode == GameMode.KnightsVsNinjas ? Team.Ninja : Team.PC;
            int aCount = 0;
            int bCount = 0;
            // Players on a team outside this pair are not counted, so three knights and no ninjas
            // makes the check fail.
            foreach (NetworkPlayer p in NetworkManager.Players)
            {
                if (p.Team == teamA) aCount++;
                if (p.Team == teamB) bCount++;
            }
            return aCount > 0 && bCount > 0;
        }

        private void OnMessageReceived(NetMessageType type, CSteamID sender, byte[] data)
        {
            // Only messages from the host are acted on, and the host ignores them entirely, since
            // it already acts on its own decisions.
            if (sender != NetworkManager.HostId || NetworkManager.IsHost)
                return;
            if (type == NetMessageType.GoToGameSelect)
                ExitScreen();
            // The length check stops a StartGame message with an empty payload from reading past
            // the end of the array.
            if (type == NetMessageType.StartGame && data.Length >= 1)
                StartGame((GameMode)data[0]);
        }

        private void OnSessionEnded(string reason)
        {
            // When the session ends for any reason, this screen closes.
            ExitScreen();
        }

        public override void HandleInput(InputState input)
        {
            PlayerIndex playerIndex;
            NetworkPlayer player = NetworkManager.LocalPlayer;

            // Once the start has begun, no team, ready or back input is accepted.
            if (SentStartGame)
                return;

            if (IsTeamMode())
            {
                // A ready player cannot change team; they have to unready with B first.
                if (player != null && !player.IsReady)
                    if (input.IsNewButtonPress(Buttons.DPadRight, null, out playerIndex) || input.IsNewButtonPress(Buttons.DPadLeft, null, out playerIndex) || input.IsNewKeyPress(Keys.Left, null, out playerIndex) || input.IsNewKeyPress(Keys.Right, null, out playerIndex))
                    {
                        Effects.AttackSound.Play();
                        ToggleTeam();
                    }
            }

            if (input.IsNewButtonPress(Buttons.A, null, out playerIndex) || input.IsNewKeyPress(Keys.Space, null, out playerIndex) || input.IsNewKeyPress(Keys.Enter, null, out playerIndex))
            {
                // Readying is refused while the teams are invalid, which matches the grayed-out
                // Ready prompt.
                if (player != null && !player.IsReady && TeamsAreValid())
                {
                    Effects.StunSound.Play();
                    NetworkManager.SetReady(true);
                }
            }

            // B first cancels the local ready state; only when the player is not ready does the
            // host back out, and a client who is not ready gets no effect.
            if (input.IsNewButtonPress(Buttons.B, null, out playerIndex) || input.IsNewButtonPress(Buttons.Back, null, out playerIndex) || input.IsNewKeyPress(Keys.Escape, null, out playerIndex))
            {
                if (player != null && player.IsReady)
                {
                    Effects.StunSound.Play();
                    NetworkManager.SetReady(false);
                }
                else if (NetworkManager.IsHost)
                {
                    Effects.AttackSound.Play();
                    // Clients leave through their GoToGameSelect handler when this message
                    // arrives.
                    NetworkManager.SendToAll(NetMessageType.GoToGameSelect, null, true);
                    ExitScreen();
                }
            }
        }

        public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);

            // While another screen has focus, neither time on screen nor the countdown moves
            // forward.
            if (!IsActive)
                return;

            TimeOnScreen += (float)gameTime.ElapsedGameTime.TotalMilliseconds;

            ninja.Update(gameTime);
            sniper.Update(gameTime);
            everyone.Update(gameTime);

            if (SentStartGame)
                return;

            // If any condition fails, the countdown resets to -1, so a single player unreadying
            // means the full three seconds start again later.
            if (TimeOnScreen <= MinimumScreenTimeMilliseconds || NetworkManager.Players.Count < 2 || !NetworkManager.AllPlayersReady() || !TeamsAreValid())
            {
                CountdownRemaining = -1;
                return;
            }

            // The first frame on which all conditions hold only arms the countdown; counting down
            // begins on the next frame.
            if (CountdownRemaining < 0)
            {
                CountdownRemaining = CountdownMilliseconds;
                return;
            }

            // Held at zero, so a client waiting for the host's start does not count down again.
            CountdownRemaining = Math.Max(0f, CountdownRemaining - (float)gameTime.ElapsedGameTime.TotalMilliseconds);

            // Only the host starts the game. A client's countdown stays at 0 until the host's
            // StartGame message arrives, and the host sends that message before starting locally.
            if (NetworkManager.IsHost && CountdownRemaining <= 0)
            {
                NetworkManager.SendToAll(NetMessageType.StartGame, new byte[] { (byte)mode }, true);
                StartGame(mode);
            }
        }

        private void StartGame(GameMode gameMode)
        {
            // Guards against a second start, such as the host's message arriving after one has
            // already begun.
            if (SentStartGame)
                return;

            SentStartGame = true;
            PendingMode = gameMode;
            // Loading waits until the fly-in animation has run for its full duration.
            FlyInTimer.Start();
        }

        void FlyInTimer_OnTimerExpired(Timer t)
        {
            LoadGameplayScreen(PendingMode);
        }

        private void LoadGameplayScreen(GameMode gameMode)
        {
            // Each online mode gets its own screen built from the roster; any other mode falls
            // back to a LobbyScreen instead.
            if (gameMode == GameMode.NinjaParty)
                LoadingScreen.Load(ScreenManager, true, null, new OnlineNinjaPartyScreen(NetGameSession.BuildRosterPlayers()));
            else if (gameMode == GameMode.NinjaParty2)
                LoadingScreen.Load(ScreenManager, true, null, new OnlineNinjaParty2Screen(NetGameSession.BuildRosterPlayers()));
            else if (gameMode == GameMode.NinjaBattleground)
                LoadingScreen.Load(ScreenManager, true, null, new OnlineNinjaBattlegroundScreen(NetGameSession.BuildRosterPlayers()));
            else if (gameMode == GameMode.KnightsVsNinjas)
                LoadingScreen.Load(ScreenManager, true, null, new OnlineKnightsVsNinjasScreen(NetGameSession.BuildRosterPlayers()));
            else if (gameMode == GameMode.DeathRace)
                LoadingScreen.Load(ScreenManager, true, null, new OnlineDeathRaceScreen(NetGameSession.BuildRosterPlayers()));
            else if (gameMode == GameMode.CatchAThief)
                LoadingScreen.Load(ScreenManager, true, null, new OnlineCatchAThiefScreen(NetGameSession.BuildRosterPlayers()));
            else if (gameMode == GameMode.Assassin)
                LoadingScreen.Load(ScreenManager, true, null, new OnlineAssassinScreen(NetGameSession.BuildRosterPlayers()));
            else
                LoadingScreen.Load(ScreenManager, false, null, new LobbyScreen());
        }

        private void DrawCharacterForTeam(GameTime gameTime, Team team, Vector2 position, Color tint)
        {
            // One shared instance of each character is moved to each slot and drawn there in turn;
            // teams other than Sniper, Knight and Ninja, such as PC, are drawn with the Everyone
            // figure.
            if (team == Team.Sniper)
            {
                sniper.Tint = tint;
                sniper.Position = position;
                sniper.Scale = ReticleScale;
                // The shot count shown is the Death Race option in that mode and the
                // thief/assassin option in all others.
                sniper.ShotCount = mode == GameMode.DeathRace ? Globals.OptionDeathRaceShotCount : Globals.OptionThiefAssassinShotCount;
                sniper.Draw(gameTime, ScreenManager.SpriteBatch);
            }
            else if (team == Team.Knight)
            {
                knight.Tint = tint;
                knight.Position = position;
                knight.Draw(gameTime, ScreenManager.SpriteBatch);
            }
            else if (team == Team.Ninja)
            {
                ninja.Tint = tint;
                ninja.Position = position;
                ninja.Draw(gameTime, ScreenManager.SpriteBatch);
            }
            else
            {
                everyone.Tint = tint;
                everyone.Position = position;
                everyone.Draw(gameTime, ScreenManager.SpriteBatch);
            }
        }

        private void GetSlotPositions(int slot, int slotCount, out Vector2 characterPos, out Vector2 namePos)
        {
            // Example: with 6 players, slot 5 is in two-row mode at column 1 and row 1, which
            // gives center x 512 and y 385. With a single row the centers sit at y 360 and x 256,
            // 512, 768 and 1024.
            bool twoRow = slotCount > SlotColumns;
            int col = slot % SlotColumns;
            int row = twoRow ? slot / SlotColumns : 0;
            float iconCenterY = twoRow ? TwoRowFirstCenterY + row * TwoRowSpacing : 360f;
            float iconCenterX = 256 * (col + 1);
            // Push the character down a touch so the gap between the icon and the name grows.
            // The name stays half an icon height + 15px below the grid center.
            characterPos = new Vector2(iconCenterX, iconCenterY - _aButton.Height / 2 + IconDropY);
            namePos = new Vector2(iconCenterX, iconCenterY + _aButton.Height / 2 + 15);
        }

        // Shrink a name just enough to fit the slot, but never above the shared NameScale.
        private float NameFitScale(string name)
        {
            // Example: a width of 400 gives a fit of 0.59, which is used; a width of 200 gives
            // 1.18, which is capped at 0.75. A width of zero returns NameScale so there is no
            // division by zero.
            float width = font.MeasureString(name).X;
            if (width <= 0) return NameScale;
            float fit = NameMaxWidth / width;
            return fit < NameScale ? fit : NameScale;
        }

        public override void Draw(GameTime gameTime)
        {
            // blink swings between 0 and 2, so the countdown text pulses in scale between 1 and
            // 1.16.
            float blink = (float)Math.Sin(gameTime.TotalGameTime.TotalSeconds * 8) + 1;
            float scale = 1 + blink * 0.08f;

            ScreenManager.FadeBackBufferToBlack(TransitionAlpha);
            SpriteBatch spriteBatch = ScreenManager.SpriteBatch;
            Color color = new Color(255, 255, 255) * TransitionAlpha;

            spriteBatch.Begin();

            NetworkPlayer localPlayer = NetworkManager.LocalPlayer;
            bool localReady = localPlayer != null && localPlayer.IsReady;

            if (IsTeamMode() && !localReady)
            {
                float chooseX = PromptBar.Center(font, ChooseTeamText);
                // The glyph switches between right and left once per second.
                PromptBar.DrawGlyph(spriteBatch, gameTime.TotalGameTime.Seconds % 2 == 0 ? _dpadright : _dpadleft, new Vector2(chooseX, 550), color);
                PromptBar.DrawLabel(spriteBatch, font, ChooseTeamText, new Vector2(chooseX + 75, 560), color);
            }

            if (!localReady)
            {
                // The Ready prompt is grayed out while the teams are invalid, because HandleInput
                // would reject the press anyway.
                Color readyColor = TeamsAreValid() ? color : Color.Gray * 0.5f * TransitionAlpha;
                float readyX = PromptBar.Right(font, ReadyText);
                PromptBar.DrawGlyph(spriteBatch, _aButton, new Vector2(readyX, 550), readyColor);
                PromptBar.DrawLabel(spriteBatch, font, ReadyText, new Vector2(readyX + 75, 560), readyColor);
            }

            // The Back prompt is shown only in the cases where B does something.
            if (NetworkManager.IsHost || localReady)
            {
                PromptBar.DrawGlyph(spriteBatch, _bButton, new Vector2(PromptBar.Left, 550), color);
                PromptBar.DrawLabel(spriteBatch, font, BackText, new Vector2(PromptBar.Left + 75, 560), color);
            }

            // At most MaxPlayers slots are drawn, however many players are listed.
            int drawCount = Math.Min(NetworkManager.Players.Count, NetworkManager.MaxPlayers);
            for (int i = 0; i < drawCount; i++)
            {
                NetworkPlayer player = NetworkManager.Players[i];
                // Slots beyond the color table reuse its last color.
                Color slotColor = LobbyScreen.SlotColors[Math.Min(i, LobbyScreen.SlotColors.Length - 1)];
                Vector2 characterPos, namePos;
                GetSlotPositions(i, drawCount, out characterPos, out namePos);

                DrawCharacterForTeam(gameTime, player.Team, characterPos, Color.White * TransitionAlpha);

                string name = player.Name;
                if (player.IsHost)
                    name = name + " " + HostTagText;
                float nameScale = NameFitScale(name);
                float nameWidth = font.MeasureString(name).X * nameScale;
                // Subtracting half of the scaled width centers the name on the slot.
                spriteBatch.DrawString(font, name, namePos - new Vector2(nameWidth / 2f, 0), slotColor * TransitionAlpha, 0, Vector2.Zero, nameScale, SpriteEffects.None, 0);

                string statusText = player.IsReady ? ReadyText : NotReadyText;
                Color statusColor = player.IsReady ? Color.Lime : Color.Gray;
                float statusWidth = font.MeasureString(statusText).X * NameScale;
                // The status is drawn one scaled line below the name at the fixed NameScale, so
                // only the name itself shrinks.
                spriteBatch.DrawString(font, statusText, namePos + new Vector2(-statusWidth / 2f, font.LineSpacing * NameScale), statusColor * TransitionAlpha, 0, Vector2.Zero, NameScale, SpriteEffects.None, 0);
            }

            if (SentStartGame || CountdownRemaining > 0)
            {
                // Rounding up means 2500 ms shows 3 and 1 ms shows 1; at exactly 0 nothing is
                // shown until the start begins.
                string countdownText = SentStartGame ? StartingText : string.Format(StartingInText, (int)Math.Ceiling(CountdownRemaining / 1000));
                Vector2 textSize = font.MeasureString(countdownText);
                // Using half the text size as the origin keeps the text centered on (1100, 575) as
                // it pulses.
                spriteBatch.DrawString(font, countdownText, new Vector2(1100, 575), Color.Yellow * TransitionAlpha, 0, textSize / 2, scale, SpriteEffects.None, 0);
            }

            spriteBatch.End();

            // The fly-in is drawn after End, on top of everything else, and it advances through
            // the timer's Delta.
            if (FlyInTimer.Running)
                FlyIn.Draw(spriteBatch, FlyInTimer.Delta);
        }
    }
}
