/*
 * Runs the lobby where up to eight controllers join a chosen game mode before it starts.
 * HandleInput turns button presses into joins, leaves, team swaps and the start request, and
 * JoinPlayer and GameReadyToStart keep PlayerList balanced and valid for the mode. Draw lays out
 * one slot per controller, reusing a single shared character sprite per team at each occupied
 * slot. Pressing Start only arms FadeOutTimer, which plays the fly-in and then, on expiry, hands
 * the same PlayerList to the gameplay screen for the mode; while the timer runs, input is ignored.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using System;
using System.Collections.Generic;

namespace PlainSight
{
    /// <summary>
    /// Shown as a popup, so the screen beneath keeps drawing and is darkened in Draw.
    /// </summary>
    public class ControllerSelectionScreen : GameScreen
    {
        private SpriteFont font;
        private Texture2D _line;
        private Texture2D BlankTexture;
        private Rectangle _horzLine;
        private Rectangle _vertLine;
        /// <summary>
        /// Its length sets how many slots Draw lays out, and each index is cast to a PlayerIndex,
        /// so slot i always belongs to controller i.
        /// </summary>
        private static readonly string[] SlotNames = new string[] { "One", "Two", "Three", "Four", "Five", "Six", "Seven", "Eight" };
        /// <summary>
        /// Slots per row; more slots than this switch GetSlotPositions to a two-row layout.
        /// </summary>
        private const int SlotColumns = 4;
        /// <summary>
        /// Vertical center of the first row in two-row mode, with the second row TwoRowSpacing
        /// lower.
        /// </summary>
        private const float TwoRowFirstCenterY = 190f;
        private const float TwoRowSpacing = 195f;
        /// <summary>
        /// Scale for the sniper sprite when slots fill two rows.
        /// </summary>
        private const float ReticleScale = 0.75f;
        private const float IconDropY = 20f;

        private LoadingScreenFlyIn FlyIn;

        private Timer FadeOutTimer;

        /// <summary>
        /// Glyph textures are looked up from ButtonGlyphs on every access rather than stored.
        /// </summary>
        private Texture2D _aButton { get { return ButtonGlyphs.Get(Buttons.A); } }
        private Texture2D _bButton { get { return ButtonGlyphs.Get(Buttons.B); } }
        private Texture2D _yButton { get { return ButtonGlyphs.Get(Buttons.Y); } }
        private Texture2D _startButton { get { return ButtonGlyphs.Get(Buttons.Start); } }
        private Texture2D _backButton { get { return ButtonGlyphs.Get(Buttons.Back); } }
        private Texture2D _dpadleft { get { return ButtonGlyphs.Get(Buttons.DPadLeft); } }
        private Texture2D _dpadright { get { return ButtonGlyphs.Get(Buttons.DPadRight); } }
        private Texture2D ShoulderRight { get { return ButtonGlyphs.Get(Buttons.RightShoulder); } }
        private Texture2D ShoulderLeft { get { return ButtonGlyphs.Get(Buttons.LeftShoulder); } }

        private string SignInText = "Join in!";
        private string ChooseTeamText = "Choose Team";
        private string BackText = "Back";
        private string GoText = "Go!";

        /// <summary>
        /// Sets localized labels, rebuilds the shared player color ring and sets the transition
        /// times.
        /// </summary>
        public ControllerSelectionScreen(GameMode gameMode)
        {
            if (Globals.Language == "schinese")
            {
                SignInText = "加入！";
                ChooseTeamText = "选择阵营";
                BackText = "返回";
                GoText = "开始！";
            }
            mode = gameMode;
            // Replaces the static color list each time this screen is constructed, so every lobby
            // starts from the same palette.
            Player.AllColors = new LinkedList<Color>();

            Player.AllColors.AddFirst(Color.Yellow);
            // Each color goes in before the last node, which stays Yellow, giving DarkOrange, Red,
            // Indigo, Green, PaleGreen, DeepPink, SteelBlue, LightGray, Yellow: nine colors for
            // eight slots.
            Player.AllColors.AddBefore(Player.AllColors.Last, Color.DarkOrange);
            Player.AllColors.AddBefore(Player.AllColors.Last, Color.Red);
            Player.AllColors.AddBefore(Player.AllColors.Last, Color.Indigo);
            Player.AllColors.AddBefore(Player.AllColors.Last, Color.Green);
            Player.AllColors.AddBefore(Player.AllColors.Last, Color.PaleGreen);
            Player.AllColors.AddBefore(Player.AllColors.Last, Color.DeepPink);
            Player.AllColors.AddBefore(Player.AllColors.Last, Color.SteelBlue);
            Player.AllColors.AddBefore(Player.AllColors.Last, Color.LightGray);

            TransitionOnTime = TimeSpan.FromSeconds(.85f);
            TransitionOffTime = TimeSpan.FromSeconds(.5f);
            this.IsPopup = true;
        }

        public override void LoadContent()
        {
            ContentManager content = Globals.ContentManager;
            // Turns keyboard play off, even though arrow keys, Space and Escape are still read in
            // HandleInput.
            InputState.KeyboardPlayerActive = false;
            FlyIn = new LoadingScreenFlyIn();
            FadeOutTimer = new Timer();
            // The timer runs as long as the fly-in animation, so the gameplay screen loads once
            // the fly-in finishes.
            FadeOutTimer.MillisecondsUntilExpire = LoadingScreenFlyIn.DurationMilliseconds;
            FadeOutTimer.OnTimerExpired += new OnTimerExpiredHandler(FadeOutTimer_OnTimerExpired);

            // A fresh list on each load; this same list is later passed to the gameplay screen.
            PlayerList = new List<Player>();
            // One instance per team, shared by every slot of that team; Draw moves it to each slot
            // before drawing.
            ninja = new Ninja();
            sniper = new Sniper();
            knight = new BlueKnight();
            everyone = new Everyone();

            int w = ScreenManager.PictureWidth;
            int h = ScreenManager.PictureHeight;

            font = ScreenManager.GameFont;
            _line = content.Load<Texture2D>(@"images\orb");
            BlankTexture = content.Load<Texture2D>(@"images\blank");
            _horzLine = new Rectangle(0, h / 2, w, 1);
            _vertLine = new Rectangle(w / 2, 0, 1, h);
        }

        /// <summary>
        /// Picks the gameplay screen for the mode and loads it with PlayerList, which at that point
        /// holds the joined players with their teams and colors.
        /// </summary>
        private void FadeOutTimer_OnTimerExpired(Timer t)
        {
            if (mode == GameMode.NinjaParty)
            {
                LoadingScreen.Load(ScreenManager, true, ControllingPlayer,
                                               new NinjaPartyGameplayScreen(PlayerList));
            }
            if (mode == GameMode.NinjaParty2)
            {
                LoadingScreen.Load(ScreenManager, true, ControllingPlayer,
                                               new NinjaParty2GameplayScreen(PlayerList));
            }
            if (mode == GameMode.NinjaBattleground)
            {
                LoadingScreen.Load(ScreenManager, true, ControllingPlayer,
                                               new NinjaBattlegroundGameplayScreen(PlayerList));
            }
            if (mode == GameMode.CatchAThief)
            {
                LoadingScreen.Load(ScreenManager, true, ControllingPlayer,
                                               new CatchAThiefGameplayScreen(PlayerList));
            }
            if (mode == GameMode.Assassin)
            {
                LoadingScreen.Load(ScreenManager, true, ControllingPlayer,
                                               new AssassinGameplayScreen(PlayerList));
            }
            if (mode == GameMode.KnightsVsNinjas)
            {
                LoadingScreen.Load(ScreenManager, true, ControllingPlayer,
                                               new KnightsVsNinjasGameplayScreen(PlayerList));
            }
            if (mode == GameMode.DeathRace)
            {
                LoadingScreen.Load(ScreenManager, true, ControllingPlayer,
                                               new DeathRaceGameplayScreen(PlayerList));
            }
        }

        public override void Update(GameTime gameTime, bool otherScreenHasFocus,
                                                       bool coveredByOtherScreen)
        {
            base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);

            // Animates the shared character sprites only while this screen is active.
            if (IsActive)
            {
                ninja.Update(gameTime);
                sniper.Update(gameTime);
                everyone.Update(gameTime);
                knight.Update(gameTime);
            }
        }

        private GameMode mode;
        private Ninja ninja;
        private Sniper sniper;
        private Everyone everyone;
        private BlueKnight knight;

        /// <summary>
        /// Gives the sprite and label centers for a slot. With eight slots, slot 5 lands in column
        /// 1, row 1: x = 256 * 2 = 512, and the row center is 190 + 195 = 385. With four or fewer
        /// slots, everything sits on one row centered at y = 360. Columns fall at x = 256, 512, 768
        /// and 1024.
        /// </summary>
        private void GetSlotPositions(int slot, int slotCount, out Vector2 characterPos, out Vector2 namePos)
        {
            bool useTwoRows = slotCount > SlotColumns;
            int column = slot % SlotColumns;
            int row = useTwoRows ? slot / SlotColumns : 0;
            float rowCenterY = useTwoRows
                ? TwoRowFirstCenterY + (row * TwoRowSpacing)
                : 360f;
            float x = ((256 * (column + 1)));
            // The sprite sits above the row center by half the A glyph's height, pushed down by
            // IconDropY; the name goes below it with a 15 px gap.
            characterPos = new Vector2(x, rowCenterY - (_aButton.Height / 2) + IconDropY);
            namePos = new Vector2(x, rowCenterY + (_aButton.Height / 2) + 15f);
        }

        private List<Player> PlayerList;

        /// <summary>
        /// Adds a controller once; a second join from the same index is ignored. The new player's
        /// team depends on the mode.
        /// </summary>
        private void JoinPlayer(PlayerIndex playerIndex)
        {
            if (PlayerList.Exists((Player p) => p.PlayerIndex == playerIndex))
                return;
            Player newPlayer = new Player(playerIndex);

            if (mode == GameMode.NinjaParty || mode == GameMode.NinjaParty2 || mode == GameMode.NinjaBattleground)
            {
                newPlayer.Team = Team.Ninja;
                newPlayer.OtherTeam = Team.Ninja;
            }

            // Balances teams and favors Knight on a tie: joins go Knight, Ninja, Knight, Ninja and
            // so on, with Ninja chosen only when knights strictly outnumber ninjas.
            if (mode == GameMode.KnightsVsNinjas)
            {
                int ninjaCount = 0;
                int knightCount = 0;
                foreach (Player p in PlayerList)
                {
                    if (p.Team == Team.Ninja)
                        ninjaCount++;
                    if (p.Team == Team.Knight)
                        knightCount++;
                }
                if (knightCount > ninjaCount)
                {
                    newPlayer.Team = Team.Ninja;
                    newPlayer.OtherTeam = Team.Knight;
                }
                else
                {
                    newPlayer.Team = Team.Knight;
                    newPlayer.OtherTeam = Team.Ninja;
                }
            }

            // Same balancing with Sniper favored on a tie, so the first player to join becomes a
            // Sniper.
            if (mode == GameMode.CatchAThief || mode == GameMode.Assassin)
            {
                int sniperCount = 0;
                int pcCount = 0;
                foreach (Player p in PlayerList)
                {
                    if (p.Team == Team.Sniper)
                    {
                        sniperCount++;
                    }
                    if (p.Team == Team.PC)
                    {
                        pcCount++;
                    }
                }
                if (sniperCount > pcCount)
                {
                    newPlayer.Team = Team.PC;
                    newPlayer.OtherTeam = Team.Sniper;
                }
                else
                {
                    newPlayer.Team = Team.Sniper;
                    newPlayer.OtherTeam = Team.PC;
                }
            }

            if (mode == GameMode.DeathRace)
            {
                newPlayer.Team = Team.PC;
                newPlayer.OtherTeam = Team.PC;
            }


            PlayerList.Add(newPlayer);

            //Ensure no two players share a color
            List<Color> currColors = new List<Color>();
            Color currColor = newPlayer.PlayerColor;
            foreach (Player p in PlayerList)
            {
                if (p.PlayerIndex != playerIndex)
                {
                    currColors.Add(p.PlayerColor);
                }
            }
            if (currColors.Contains(currColor))
            {
                do
                {
                    currColor = newPlayer.NextColor();
                } while (currColors.Contains(currColor));
            }
        }

        /// <summary>
        /// Does nothing while the start fade runs, so the roster can't change after Start is
        /// pressed. A null player filter accepts any controller, and playerIndex reports which one
        /// pressed.
        /// </summary>
        public override void HandleInput(InputState input)
        {
            PlayerIndex playerIndex;
            if (FadeOutTimer.Running)
                return;
            if (input.IsNewButtonPress(Buttons.A, null, out playerIndex))
            {
                Effects.AttackSound.Play();
                JoinPlayer(playerIndex);
            }
            if (input.IsNewButtonPress(Buttons.B, null, out playerIndex))
            {
                Effects.AttackSound.Play();
                if (PlayerList.Exists((Player p) => p.PlayerIndex == playerIndex))
                {
                    // Leaving removes the player entirely, so a rejoin gets a new team and color.
                    PlayerList.RemoveAll((Player p) => p.PlayerIndex == playerIndex);
                }
            }

            // The OR chain stops at the first true press, so playerIndex comes from that input.
            // Only a player already in the list can swap teams.
            if (input.IsNewButtonPress(Buttons.DPadRight, null, out playerIndex)
                || input.IsNewButtonPress(Buttons.DPadLeft, null, out playerIndex)
                || input.IsNewKeyPress(Keys.Left, null, out playerIndex)
                || input.IsNewKeyPress(Keys.Right, null, out playerIndex))
            {
                if (mode == GameMode.CatchAThief || mode == GameMode.Assassin)
                {
                    if (PlayerList.Exists((Player p) => p.PlayerIndex == playerIndex))
                    {
                        Player temp = PlayerList.Find((Player p) => p.PlayerIndex == playerIndex);
                        // Toggles between the two sides; a player on any other team becomes a
                        // Sniper.
                        if (temp.Team != Team.Sniper)
                        {
                            temp.Team = Team.Sniper;
                            temp.OtherTeam = Team.PC;
                        }
                        else
                        {
                            temp.Team = Team.PC;
                            temp.OtherTeam = Team.Sniper;
                        }
                    }
                }
                if (mode == GameMode.KnightsVsNinjas)
                {
                    if (PlayerList.Exists((Player p) => p.PlayerIndex == playerIndex))
                    {
                        Player temp = PlayerList.Find((Player p) => p.PlayerIndex == playerIndex);
                        if (temp.Team != Team.Knight)
                        {
                            temp.Team = Team.Knight;
                            temp.OtherTeam = Team.Ninja;
                        }
                        else
                        {
                            temp.Team = Team.Ninja;
                            temp.OtherTeam = Team.Knight;
                        }
                    }
                }
            }

            // Only the controlling player's Back exits, while Escape below exits for any input.
            if (input.IsNewButtonPress(Buttons.Back, ControllingPlayer, out playerIndex))
            {
                Effects.AttackSound.Play();
                ExitScreen();
            }

            if (input.IsNewButtonPress(Buttons.Start, null, out playerIndex)
                || input.IsNewKeyPress(Keys.Space, null, out playerIndex))
            {
                // Start is refused until GameReadyToStart passes; the Running check stops a second
                // press from restarting the timer.
                if (GameReadyToStart() && !FadeOutTimer.Running)
                {
                    FadeOutTimer.Start();
                }
            }
            if (input.IsNewKeyPress(Keys.Escape, null, out playerIndex))
            {
                ExitScreen();
            }
        }

        /// <summary>
        /// Needs at least two players. Free-for-all modes accept any mix, while team modes need two
        /// different teams present: two knights gives false, a knight and a ninja gives true.
        /// </summary>
        private bool GameReadyToStart()
        {
            if (PlayerList.Count <= 1)
                return false;
            if (mode == GameMode.NinjaParty || mode == GameMode.NinjaParty2 || mode == GameMode.DeathRace || mode == GameMode.NinjaBattleground)
            {
                return true;
            }
            else
            {
                Team firstTeam = PlayerList[0].Team;
                foreach (Player p in PlayerList)
                {
                    if (p.Team != firstTeam)
                        return true;
                }
                return false;
            }
        }
        
        public override void Draw(GameTime gameTime)
        {
            // Sine plus one ranges over 0 to 2, so scale pulses between 1 and 1.16, about 1.3
            // times per second.
            float pulse = (float)Math.Sin(gameTime.TotalGameTime.TotalSeconds * 8) + 1;

            float scale = 1 + pulse * 0.08f;

            // Darken down any other screens that were drawn beneath the popup.
            ScreenManager.FadeBackBufferToBlack(TransitionAlpha);

            SpriteBatch sb = ScreenManager.SpriteBatch;
            sb.Begin();

            Color color = new Color(255, 255, 255) * TransitionAlpha;

            if (mode == GameMode.CatchAThief || mode == GameMode.Assassin || mode == GameMode.KnightsVsNinjas)
            {
                float _chooseX = PromptBar.Center(font, ChooseTeamText);
                // Swaps between the right and left d-pad glyph every whole second to hint at both
                // directions.
                PromptBar.DrawGlyph(sb, gameTime.TotalGameTime.Seconds % 2 == 0 ? _dpadright : _dpadleft, new Vector2(_chooseX, 550), color);
                PromptBar.DrawLabel(sb, font, ChooseTeamText, new Vector2(_chooseX + 75, 560), color);
            }

            // next in the right lane
            float _goX = PromptBar.Right(font, GoText);
            float _goTextX = _goX + 75;
            // The Start glyph and Go label dim to 35% until the roster is valid; once valid, the
            // label turns yellow and pulses.
            PromptBar.DrawGlyph(sb, _startButton, new Vector2(_goX, 550), color * (GameReadyToStart() ? 1 : .35f));
            if (!GameReadyToStart())
                PromptBar.DrawLabel(sb, font, GoText, new Vector2(_goTextX, 560), color * .35f);
            else
                PromptBar.DrawLabel(sb, font, GoText, new Vector2(_goTextX, 560), Color.Yellow * TransitionAlpha, scale);

            // far left
            PromptBar.DrawGlyph(sb, _backButton, new Vector2(PromptBar.Left, 550), color);
            PromptBar.DrawLabel(sb, font, BackText, new Vector2(PromptBar.Left + 75, 560), color);

            // Always eight, so GetSlotPositions uses two rows and every slot is drawn whether it
            // is filled or not.
            int playerCount = SlotNames.Length;

            //Player Entries
            for (int i = 0; i < playerCount; i++)
            {
                PlayerIndex playerIndex = (PlayerIndex)i;
                Vector2 characterPosition;
                Vector2 namePosition;
                GetSlotPositions(i, playerCount, out characterPosition, out namePosition);

                string Text = "Player " + SlotNames[i];
                if (Globals.Language == "schinese")
                {
                    Text = "玩家 " + (i + 1);
                }
                Player player = PlayerList.Find((Player p) => p.PlayerIndex == playerIndex);

                if (player != null)
                {
                    // Player names are assigned here in Draw rather than when joining, in the same
                    // form the slot shows.
                    player.PlayerName = Text;
                }
                else
                {
                    // An empty slot shows the A glyph with the join prompt instead of a name.
                    Text = SignInText;
                }
                Vector2 size = font.MeasureString(Text);
                // Zeroing Y means subtracting size / 2 centers the text only horizontally.
                size.Y = 0;
                
                if (player == null)
                {
                    sb.Draw(_aButton, characterPosition, null, color, 0, new Vector2(_aButton.Width / 2, _aButton.Height / 2), 1f, SpriteEffects.None, 1f);
                    sb.DrawString(font, Text, namePosition - (size / 2), Color.White * TransitionAlpha);
                }
                else
                {
                    if (player.Team == Team.Sniper)
                    {
                        sniper.Tint = player.PlayerColor * TransitionAlpha;
                        sniper.Position = characterPosition;
                        // Because playerCount is eight, this always takes ReticleScale.
                        sniper.Scale = playerCount > SlotColumns ? ReticleScale : 1f;
                        // The sniper's ammo display follows the Death Race option in that mode and
                        // the thief/assassin option otherwise.
                        sniper.ShotCount = mode == GameMode.DeathRace ? Globals.OptionDeathRaceShotCount : Globals.OptionThiefAssassinShotCount;
                        sniper.Draw(gameTime, sb);
                    }
                    else if (player.Team == Team.Knight)
                    {
                        knight.Tint = Color.White * TransitionAlpha;
                        knight.Position = characterPosition;
                        knight.Draw(gameTime, sb);
                    }
                    else if (player.Team == Team.Ninja)
                    {
                        ninja.Tint = Color.White * TransitionAlpha;
                        ninja.Position = characterPosition;
                        ninja.Draw(gameTime, sb);
                    }
                    else
                    {
                        everyone.Tint = Color.White * TransitionAlpha;
                        everyone.Position = characterPosition;
                        everyone.Draw(gameTime, sb);
                    }
                    // The name is drawn in the player's color, which is kept unique by JoinPlayer.
                    sb.DrawString(font, Text, namePosition - (size / 2), player.PlayerColor * TransitionAlpha);
                }
            }
            
            sb.End();
            // The fly-in is drawn after End, on top of the lobby, only while the start timer runs.
            if (FadeOutTimer.Running)
                FlyIn.Draw(ScreenManager.SpriteBatch, FadeOutTimer.Delta);
        }
    }
}
