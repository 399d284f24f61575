/*
 * Runs one round of play as an abstract screen that game modes extend through virtual hooks such
 * as OnHit, IsGameOver, InitializeGame and the draw methods. The constructor sorts and slots the
 * players, and the screen starts in the Instructions state. A menu-select press moves to Intro,
 * whose single Update calls InitializeGame (clearing the world through ResetWorld) and enters
 * Playing. Each Playing frame updates players and characters, moves dead ones into DeadBodies and
 * counts down the clock; once IsGameOver holds, a three-second timer dims the room and lights the
 * players, then the state becomes Complete and the score prompts offer a replay or a menu. The
 * character lists, the light list and the Krypton engine in Globals are the state these steps
 * share.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Krypton;
using Krypton.Lights;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
namespace PlainSight
{
	abstract class GamePlayScreen : GameScreen
	{
        #region Declarations

        /// <summary>
        /// Created fresh each time the round ends; its ColorLerp and FloatLerp values drive the
        /// end-of-round fade, and its expiry event moves CompleteTimerRunning to Complete.
        /// </summary>
        Timer EndOfLevelTimer;
		/// <summary>
		/// Milliseconds left in the round: set to Globals.OptionRoundLength * 1000 by ResetWorld,
		/// reduced by each Playing frame's elapsed time, and treated as time-up by IsGameOver once
		/// it drops below zero.
		/// </summary>
		protected int CountdownTimer;
		/// <summary>
		/// Runs for 1000 ms from construction; while it runs, its Delta positions the ten
		/// loading-screen pieces that slide away over the instructions screen.
		/// </summary>
		Timer FadeInTimer;

        protected SpriteFont font;


        /// <summary>
        /// The active players, sorted by player index
        /// </summary>
		protected List<Player> PlayerList;
        /// <summary>
        /// Filled through the out parameters of the input queries with the pad that pressed, then
        /// handed to the pause menu or loading screen as the controlling player.
        /// </summary>
        protected PlayerIndex ActingPlayer;
        
        protected Camera2D camera;
        
        /// <summary>
        /// Sheet cut into the ten pieces described by SourceRectangles for the opening slide-away
        /// animation.
        /// </summary>
        Texture2D LoadingScreenTexture;
		/// <summary>
		/// Characters still updated each frame; dead ones other than Snipers are moved from here
		/// into DeadBodies, which is drawn first in a dark tint and kept sorted by sort position.
		/// </summary>
		protected List<Character> EnemiesAndPlayers;
		protected List<Character> DeadBodies;
		
        /// <summary>
        /// Flow used by this class: Instructions, then Intro for one Update, then Playing, then
        /// CompleteTimerRunning during the fade, then Complete, from which a select press returns
        /// to Intro.
        /// </summary>
        protected enum GamePlayState
		{
			Instructions,
			Intro,
			SpawnNewEnemies,
			Playing,
			Dead,
			Complete,
			CompleteTimerRunning
		}

		protected GamePlayState CurrentGamePlayState;
		
		
		/// <summary>
		/// Drawn at its native size from the screen origin, without the camera transform, by
		/// DrawBackground.
		/// </summary>
		protected Texture2D LevelBackground;
		/// <summary>
		/// Lights that the end-of-round fade turns down from intensity 1 to 0; ResetWorld empties
		/// it for each round.
		/// </summary>
		protected List<Light2D> LevelLights;
		/// <summary>
		/// Ambient color at the start of the round, kept so the fade can lerp from it to a dark
		/// grey.
		/// </summary>
		protected Color AmbientLight;


        /// <summary>
        /// Number of score slots: two rows of four.
        /// </summary>
        internal const int MaxScoreSlots = 8;

        /// <summary>Vertical gap between the two score rows.</summary>
        internal const int ScoreRowSpacing = 90;

        /// <summary>
        /// Slot positions in picture coordinates, filled in LoadContent; for example slot 5 is
        /// column 1, row 1, giving x = width / 5 * 2 and y = height / 2 - 200 + 90.
        /// </summary>
        protected Vector2[] CharacterScorePositions;
		
		/// <summary>
		/// Where each player's character stood when the round ended, indexed by Player.Slot.
		/// </summary>
		Vector2[] DeathPosition;

		/// <summary>
		/// Index i of these three arrays describes the same intro piece: its area in
		/// LoadingScreenTexture, where it is drawn at the start, and where it ends off screen.
		/// </summary>
		Rectangle[] SourceRectangles;
		Vector2[] StartingPositions;
		Vector2[] EndingPositions;

        /// <summary>
        /// Glyph textures are looked up on each access rather than stored.
        /// </summary>
        protected Texture2D AButton { get { return ButtonGlyphs.Get(Buttons.A); } }
        protected Texture2D BButton { get { return ButtonGlyphs.Get(Buttons.B); } }
        protected Texture2D XButton { get { return ButtonGlyphs.Get(Buttons.X); } }
        
        protected Texture2D InstructionScreen;

        /// <summary>
        /// Decides whether the swap-teams option is shown and accepted, and is passed on to the
        /// controller selection screen.
        /// </summary>
        protected GameMode CurrentGameMode;

        #endregion

        #region Constructors

        /// <summary>
        /// Sorts the given list in place, so the caller's list is reordered too, then gives each
        /// player a Slot equal to its place in that order (0, 1, 2 ...) and resets its name and win
        /// counts before the round begins.
        /// </summary>
        public GamePlayScreen(List<Player> ActivePlayers)
		{
			this.TransitionOnTime = TimeSpan.FromSeconds(.5);
			this.TransitionOffTime = TimeSpan.FromSeconds(.5);

			this.FadeInTimer = new Timer();
			this.FadeInTimer.MillisecondsUntilExpire = 1000;
			this.FadeInTimer.Start();

            PlayerList = ActivePlayers;
            PlayerList.Sort(SortPlayersByIndex);
            for (int i = 0; i < PlayerList.Count; i++) PlayerList[i].Slot = i;
            foreach(Player p in PlayerList)
            {
                p.PlayerName = "Guest";
                p.DeathRaceWins = 0;
                p.NinjaPartyWins = 0;
            }

            this.Initialize();

            this.CurrentGamePlayState = GamePlayState.Instructions;
		}

        /// <summary>
        /// These the positional data for the intro animation
        /// The purpose of this is to reduce the amount of loops anf if
        /// checks associated with the intro and to make the intro easier
        /// to modify
        /// </summary>
        private void Initialize()
		{
			// Ten pieces; the loop in Draw that renders them is fixed at 10 as well.
			this.SourceRectangles = new Rectangle[10];
			this.StartingPositions = new Vector2[10];
			this.EndingPositions = new Vector2[10];

            // Rectangles in the loading-screen sheet; each piece is first drawn at its own sheet
            // coordinates, so together they rebuild the picture at the origin.
            SourceRectangles[0] = new Rectangle(0, 0, 352, 241);
            SourceRectangles[1] = new Rectangle(351, 0, 265, 423);
            SourceRectangles[2] = new Rectangle(616, 0, 254, 195);
            SourceRectangles[3] = new Rectangle(872, 0, 136, 194);
            SourceRectangles[4] = new Rectangle(1008, 0, 135, 195);
            SourceRectangles[5] = new Rectangle(1144, 0, 136, 194);
            SourceRectangles[6] = new Rectangle(616, 194, 664, 227);
            SourceRectangles[7] = new Rectangle(0, 240, 352, 480);
            SourceRectangles[8] = new Rectangle(352, 421, 443, 299);
            SourceRectangles[9] = new Rectangle(796, 421, 484, 299);

			// Starting each piece at its source corner means the whole picture appears unbroken
			// when the lerp is at 0.
			for(int i = 0; i < 10; i++)
				StartingPositions[i] = new Vector2(SourceRectangles[i].Left, SourceRectangles[i].Top);
			
			// Each end point pushes its piece just past a screen edge: piece 0 starts at (0, 0)
			// and ends at (-352, 0), so its right edge lands exactly on x = 0; pieces 1 and 2
			// leave through the top the same way.
			EndingPositions[0] = StartingPositions[0] + new Vector2(-1 * (StartingPositions[0].X + SourceRectangles[0].Width), 0);
			EndingPositions[1] = StartingPositions[1] + new Vector2(0, -1 * (StartingPositions[1].Y + SourceRectangles[1].Height));
			EndingPositions[2] = StartingPositions[2] + new Vector2(0, -1 * (StartingPositions[2].Y + SourceRectangles[2].Height));
			// Pieces 3 to 6 and 9 end with their left edge at x = PictureWidth, and pieces 7 and 8
			// with their top edge at y = PictureHeight, so they leave by the right and bottom
			// edges.
			EndingPositions[3] = StartingPositions[3] + new Vector2(ScreenManager.PictureWidth - StartingPositions[3].X, 0);
			EndingPositions[4] = StartingPositions[4] + new Vector2(ScreenManager.PictureWidth - StartingPositions[4].X, 0);
			EndingPositions[5] = StartingPositions[5] + new Vector2(ScreenManager.PictureWidth - StartingPositions[5].X, 0);
			EndingPositions[6] = StartingPositions[6] + new Vector2(ScreenManager.PictureWidth - StartingPositions[6].X, 0);
			EndingPositions[7] = StartingPositions[7] + new Vector2(0, ScreenManager.PictureHeight - StartingPositions[7].Y);
			EndingPositions[8] = StartingPositions[8] + new Vector2(0, ScreenManager.PictureHeight - StartingPositions[8].Y);
			EndingPositions[9] = StartingPositions[9] + new Vector2(ScreenManager.PictureWidth - StartingPositions[9].X, 0);
		}

        public override void LoadContent()
        {
            this.LevelBackground = Globals.ContentManager.Load<Texture2D>("images\\floor");
            Globals.KryptonLightEngine.SpriteBatchCompatablityEnabled = true;
            this.LoadingScreenTexture = Globals.ContentManager.Load<Texture2D>("images\\loadingscreen");
            this.EnemiesAndPlayers = new List<Character>();
            this.DeadBodies = new List<Character>();

            LevelLights = new List<Light2D>();
			// Empties the engine's light list so lights added by an earlier screen are not drawn
			// in this one; ResetWorld clears it again for each round.
			Globals.KryptonLightEngine.Lights.Clear();
            font = this.ScreenManager.GameFont;
            
            camera = new Camera2D(this.ScreenManager.GraphicsDevice, ScreenManager.PictureWidth, ScreenManager.PictureHeight);
            // The zoom range and the position range each collapse to a single value, 1 and the
            // origin.
            camera.MinZoom = 1;
            camera.MaxZoom = 1;

            camera.MinPosition = new Vector2(0, 0);
            camera.MaxPosition = new Vector2(0, 0);

            camera.SetTargetZoom(1, 0);
            camera.SetTargetPosition(Vector2.Zero, 0);


            int screenWidth = this.ScreenManager.GraphicsDevice.Viewport.Width;
            int screenHeight = this.ScreenManager.GraphicsDevice.Viewport.Height;
            // The layout below works in picture size, the same coordinate space as the intro
            // pieces, not viewport size.
            screenWidth = ScreenManager.PictureWidth;
            screenHeight = ScreenManager.PictureHeight;

            // Up to eight score positions: two rows of four, ScoreRowSpacing apart.
            CharacterScorePositions = new Vector2[MaxScoreSlots];
            for (int i = 0; i < MaxScoreSlots; i++)
            {
                int column = i % 4;
                int row = i / 4;
                CharacterScorePositions[i] = new Vector2(
                    screenWidth / 5 * (column + 1),
                    (screenHeight / 2) - 200 + (row * ScoreRowSpacing));
            }

			// Sized for every score slot; filled only when the round ends.
			this.DeathPosition = new Vector2[MaxScoreSlots];

            base.LoadContent();
        }

        /// <summary>
        /// Called on the Intro step and by RestartGame. Overrides that add characters or lights
        /// should call this base first, because ResetWorld empties those lists.
        /// </summary>
        protected virtual void InitializeGame()
		{
            this.ResetWorld();
		}

        /// <summary>
        /// This method is used to reset the countdown timer and
        /// remove all characters, dead bodies and lights from the level and the krypton light engine
        /// </summary>
         protected void ResetWorld()
		 {
			// Also starts the gameplay music and resets ambient light to (100, 100, 100),
			// remembered in AmbientLight for the end fade. For example, a round length option of
			// 90 gives a countdown of 90000 ms.
			EnemiesAndPlayers.Clear();
			DeadBodies.Clear();
			LevelLights.Clear();

            Effects.PlayGameplayMusic();
			Globals.KryptonLightEngine.AmbientColor = AmbientLight = new Color(100,100,100);
			Globals.KryptonLightEngine.Lights.Clear();

			CountdownTimer = Globals.OptionRoundLength * 1000;
		 }
        #endregion

        #region Input

        /// <summary>
        /// Only stick input with squared length above 0.3 (length about 0.55) counts, so small
        /// drift near center is ignored.
        /// </summary>
        protected virtual void GetMovementInput(Player player, InputState input)
        {
            Vector2 LeftThumbstickInput = input.GetLeftThumbstick(player.PlayerIndex);

            if (LeftThumbstickInput != Vector2.Zero && LeftThumbstickInput.LengthSquared() > .3f)
            {
                // The stick reports up as positive Y while screen Y grows downward, so Y is
                // flipped before moving.
                LeftThumbstickInput.Y *= -1;
                player.PlayerCharacter.VelocityFactor = 1f;
                player.Move(LeftThumbstickInput);
                // In [0, 2π), as the AI's facing and the angles DoAttack compares it with.
                player.PlayerCharacter.FacingAngle = Utility.GetAngleBetweenPositions(Vector2.Zero, LeftThumbstickInput);
            }
            else if (player.PlayerCharacter.CurrentCharacterState == Character.CharacterState.Moving)
            {
                // Only a Moving character is stopped, so releasing the stick leaves other states
                // untouched.
                player.Stop();
            }
        }

        #endregion
        #region Update

        public override void HandleInput(InputState input)
        {
            // During play, each player's movement is read only while the character is Moving or
            // Stopped, so characters in any other state ignore the stick.
            if (this.CurrentGamePlayState == GamePlayState.Playing)
            {
                foreach (Player p in PlayerList)
                {
                    if (p.PlayerCharacter.CurrentCharacterState == Character.CharacterState.Moving ||
                        p.PlayerCharacter.CurrentCharacterState == Character.CharacterState.Stopped)
                        this.GetMovementInput(p, input);

                    if (input.IsNewButtonPress(Buttons.Start, p.PlayerIndex, out ActingPlayer) ||
                        input.IsNewKeyPress(Keys.Escape, p.PlayerIndex, out ActingPlayer))
                        if (this.CurrentGamePlayState == GamePlayState.Playing)
                        {
                            // Every pad stops vibrating before the pause menu opens, and the pad
                            // that pressed Start or Escape controls that menu.
                            foreach (Player player in PlayerList) GamePad.SetVibration(player.PlayerIndex, 0, 0);

                            Effects.AttackSound.Play();
                            this.ScreenManager.AddScreen(new PauseMenuScreen(this), ActingPlayer);
                        }
                }
            }

            // A select press from any pad (null) on the instructions or winner screen sets Intro,
            // and the next Update turns that into a new round. This runs before the Complete
            // checks below, so once select is taken those checks no longer match in this call.
            if (this.CurrentGamePlayState == GamePlayState.Complete ||
                this.CurrentGamePlayState == GamePlayState.Instructions)
            {
                if (input.IsMenuSelect(null, out ActingPlayer))
                {
                    this.CurrentGamePlayState = GamePlayState.Intro;
                }
            }

            // Options on the winner modal: return to the main menu (B), swap
            // teams via the controller selection screen (X, team modes only), or start another
            // round with the same roster (A).
            if (this.CurrentGamePlayState == GamePlayState.Complete)
            {
                // Gated by ShowSwapTeamsPrompt, so this input matches what DrawScorePrompts shows;
                // the Y key is the keyboard form.
                if (ShowSwapTeamsPrompt &&
                    (input.IsNewButtonPress(Buttons.X, null, out ActingPlayer) ||
                     input.IsNewKeyPress(Keys.Y, null, out ActingPlayer)))
                {
                    Effects.PlayMenuMusic();
                    LoadingScreen.Load(this.ScreenManager, true, ActingPlayer,
                        new MainMenuBackgroundScreen(), new MainMenuScreen(), new ControllerSelectionScreen(CurrentGameMode));
                }
                // Loads the main menu with no controlling player.
                if (input.IsNewButtonPress(Buttons.B, null, out ActingPlayer) ||
                         input.IsNewKeyPress(Keys.Escape, null, out ActingPlayer))
                {
                    Effects.PlayMenuMusic();
                    LoadingScreen.Load(this.ScreenManager, true, null,
                        new MainMenuBackgroundScreen(), new MainMenuScreen());
                }
            }
        }

        public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
		{
			// Particles advance every frame, even when the screen is not active or the round is
			// over.
			Effects.ParticleManager.Update((float)gameTime.ElapsedGameTime.TotalSeconds, false);
			
            base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);

            if (IsActive)
            {
                // Intro lasts only one Update: the round is set up and play begins at once.
                if (this.CurrentGamePlayState == GamePlayState.Intro)
                {
                    this.InitializeGame();
                    this.CurrentGamePlayState = GamePlayState.Playing;
                }

                if (this.CurrentGamePlayState == GamePlayState.Playing)
                {
                    CalculateCameraTargetPosition();
                    camera.Update(gameTime);

					foreach (Player p in PlayerList)
					{
                        if (p != null)
                        {
                            // Dying players keep updating so their death can finish; an attack is
                            // resolved before the player's own update.
                            if (p.PlayerCharacter.Alive || p.PlayerCharacter.CurrentCharacterState == Character.CharacterState.IsDying)
                            {
                                if (p.PlayerCharacter.IsAttacking)
                                    this.DoAttack(p, EnemiesAndPlayers);
                                p.Update(gameTime);
                                CheckCollisions(p.PlayerCharacter);
                            }
                        }
					}

                    int alivePlayers = 0;

                    foreach (Player p in PlayerList)
                        if (p.PlayerCharacter.Alive)
                            alivePlayers++;

                    // Walks backward so removing the current character does not skip the next one.
                    for (int i = EnemiesAndPlayers.Count - 1; i >= 0; i--)
					{
                        Character c = EnemiesAndPlayers[i];
						
						this.PreCharacterUpdate(c);
                        c.Update(gameTime);
						this.PostCharacterUpdate(c);
						
						CheckCollisionWithCameraBounds(c);

                        // Snipers stay in the list after death; every other dead character moves
                        // to DeadBodies, which is re-sorted so drawing order follows sort
                        // position.
                        if (!c.Alive && !(c is Sniper))
						{
							EnemiesAndPlayers.Remove(c);
							DeadBodies.Add(c);
							DeadBodies.Sort(Character.SortEntitiesBySortPosition);
						}
					}

                    // Elapsed time is truncated to whole milliseconds before subtracting.
                    CountdownTimer -= (int)gameTime.ElapsedGameTime.TotalMilliseconds;

                    // The Playing block is not entered again once the state changes, so this setup
                    // runs once per round end: a 3000 ms timer, each player's light added to the
                    // engine, and each in-range slot's final position stored.
                    if (IsGameOver() && this.CurrentGamePlayState != GamePlayState.CompleteTimerRunning)
                    {
                        this.CurrentGamePlayState = GamePlayState.CompleteTimerRunning;
                        EndOfLevelTimer = new Timer();
                        EndOfLevelTimer.MillisecondsUntilExpire = 3000;
                        EndOfLevelTimer.OnTimerExpired += new OnTimerExpiredHandler(EndOfLevelTimer_OnTimerExpired);
                        EndOfLevelTimer.Start();

                        foreach (Player p in PlayerList)
                        {
                            Globals.KryptonLightEngine.Lights.Add(p.PlayerCharacter.CharacterLight);
                            if (p.Slot >= 0 && p.Slot < DeathPosition.Length) DeathPosition[p.Slot] = p.PlayerCharacter.Position;
                        }
                    }

                }

                // While the timer runs, players and characters are no longer updated; each frame
                // only moves the fade along: NPC tint from white toward 15% white, ambient toward
                // (20, 20, 20), lit level lights from 1 to 0, and non-sniper player lights from 0
                // to 1.
                if (this.CurrentGamePlayState == GamePlayState.CompleteTimerRunning)
                {
                    //set minimum alpha of ninjas
                    foreach (Character c in EnemiesAndPlayers)
                        if (c.IsNPC)
                            c.Tint = EndOfLevelTimer.ColorLerp(Color.White, Color.White * 0.15f); //15% lerp

                    //reduce the brightness of the room lights
                    Globals.KryptonLightEngine.AmbientColor = EndOfLevelTimer.ColorLerp(AmbientLight, new Color(20, 20, 20));

                    //reduce the intensity of the lights inside the light manager
                    foreach (Light2D light in LevelLights)
                        if (light.IsOn)
                            light.Intensity = EndOfLevelTimer.FloatLerp(1, 0);

                    foreach (Player p in PlayerList)
                        if (p.Team != Team.Sniper)
                            p.PlayerCharacter.CharacterLight.Intensity = EndOfLevelTimer.FloatLerp(0, 1);
                }
            }
		}

        /// <summary>
        /// Simple method that determines if game over conditions in any game mode
        /// </summary>
        /// <returns></returns>
        protected virtual bool IsGameOver()
        {
            // The round ends on time-out, or when one or no player is alive; an empty player list
            // also returns here, before PlayerList[0] is read.
            if (CountdownTimer < 0) return true;

            if (PlayerList.Count(p=>p.PlayerCharacter.Alive) <= 1) return true;
            else
            {
                int AlivePlayers = 0;
                int AliveNPCs = 0;

                // Otherwise teams are judged against the first player's team: alive players on it
                // versus alive players on any other team. For example, with teams A, A, B, B and
                // both B players dead, the counts are 2 and 0, so the round ends.
                Team team = PlayerList[0].Team;
                foreach (Player p in PlayerList)
                {
                    if (p.Team == team) if (p.PlayerCharacter.Alive) AlivePlayers++;
                    if (p.Team != team) if (p.PlayerCharacter.Alive) AliveNPCs++;
                }
               
                if (AlivePlayers > 0 && AliveNPCs == 0) return true;
                if (AliveNPCs > 0 && AlivePlayers == 0) return true;
                if (AlivePlayers == 0 && AliveNPCs == 0) return true; // draw result

            }

            return false;
        }


        /// <summary>
        /// This method performs the attack of whichever player called it
        /// It hits every enemy character that is within the
        /// attacking character's reach and in front of it.
        /// </summary>
        /// <param name="p"></param>
        /// <param name="EnemiesAndPlayers"></param>
        protected virtual void DoAttack(Player p, List<Character> EnemiesAndPlayers)
		{
			// Marks the swing as used for this animation cycle before any hits are checked.
			p.PlayerCharacter.CanAttackThisAnimationCycle = false;

            Effects.AttackSound.Play();

            foreach (Character c in EnemiesAndPlayers)
			{
                // Self, statues, coins and characters already stunned, stunning, dead or dying
                // can't be hit.
                if (c != p.PlayerCharacter && !(c is Statue) && !(c is Coin) &&
                    c.CurrentCharacterState != Character.CharacterState.Stunned &&
                    c.CurrentCharacterState != Character.CharacterState.Dead &&
                    c.CurrentCharacterState != Character.CharacterState.IsStunning &&
                    c.CurrentCharacterState != Character.CharacterState.IsDying)
				{
					// Squared distance, so 3600 means within 60 units and 900 within 30.
					float distance = (c.Position - p.PlayerCharacter.Position).LengthSquared();
				
					if (distance < 3600)
					{
						// A 90-degree cone around the facing angle reaches out to 60 units; the
						// over-315-degree test covers the wrap at 0. For example, facing 350
						// degrees with a target at 10 degrees gives a difference of 340, which
						// still counts.
						if (Math.Abs(Utility.GetAngleBetweenPositions(p.PlayerCharacter.Position, c.Position) - p.PlayerCharacter.FacingAngle) < MathHelper.ToRadians(45) ||
							Math.Abs(Utility.GetAngleBetweenPositions(p.PlayerCharacter.Position, c.Position) - p.PlayerCharacter.FacingAngle) > MathHelper.ToRadians(315))
						{
							OnHit(p.PlayerCharacter, c);
							continue; // one hit a swing, as the lobby's strike
						}
					}
					
					// Targets outside the long cone are still hit within 30 units across a
					// 240-degree arc (difference under 120 or over 240 degrees), so at close range
					// only a 120-degree wedge behind the attacker is out of reach.
					if (distance < 900)
					{
						if (Math.Abs(Utility.GetAngleBetweenPositions(p.PlayerCharacter.Position, c.Position) - p.PlayerCharacter.FacingAngle) < MathHelper.ToRadians(120) ||
							Math.Abs(Utility.GetAngleBetweenPositions(p.PlayerCharacter.Position, c.Position) - p.PlayerCharacter.FacingAngle) > MathHelper.ToRadians(240))
						{
							OnHit(p.PlayerCharacter, c);
						}
					}
				}
			}
		}

        /// <summary>
        /// On Hit applies the combat rules based on who is attacker
        /// and whom is victim
        /// </summary>
        /// <param name="Attacker"></param>
        /// <param name="Victim"></param>
        protected virtual void OnHit(Character Attacker, Character Victim)
        {
              
        }

        /// <summary>
        /// Called just before and just after each character's Update in the Playing loop; both do
        /// nothing here.
        /// </summary>
        protected virtual void PreCharacterUpdate(Character c)
		{
		}
		
		protected virtual void PostCharacterUpdate(Character c)
		{
		}
		
		/// <summary>
		/// Ignored unless the countdown state is still set, so the expiry doesn't override a state
		/// already changed meanwhile.
		/// </summary>
		private void EndOfLevelTimer_OnTimerExpired(Timer t)
		{
			if (this.CurrentGamePlayState == GamePlayState.CompleteTimerRunning)
				this.CurrentGamePlayState = GamePlayState.Complete;
		}

        /// <summary>
        /// The target is the one alive player's position, or the midpoint of two (for example (100,
        /// 200) and (300, 400) give (200, 300)), or the origin for none or more than two.
        /// </summary>
        private void CalculateCameraTargetPosition()
        {
            Vector2 max = Vector2.Zero;

            List<Vector2> ListOfTargets = new List<Vector2>();
            foreach (Player p in PlayerList)
                if (p.PlayerCharacter.Alive)
                    ListOfTargets.Add(p.PlayerCharacter.Position);

            if (ListOfTargets.Count == 1) max = ListOfTargets[0];

            if (ListOfTargets.Count == 2) max = (ListOfTargets[0] + ListOfTargets[1]) / 2;

            camera.SetTargetPosition(max, 0.05f);
        }

        private void CheckCollisions(Character p)
        {

        }

        /// <summary>
        /// Pushes a character that overlaps the visible area one unit at a time away from any edge
        /// its overlap touches, until its box sits inside that edge. Each step recomputes the
        /// intersection, so this relies on BoundingBox following Position. Characters fully outside
        /// the view are left alone.
        /// </summary>
        protected void CheckCollisionWithCameraBounds(Character p)
        {
            Rectangle cameraBounds = camera.GetVisibleRectangle().ToRectangle();

            if (p.BoundingBox.Intersects(cameraBounds))
            {
                Rectangle intersection = Rectangle.Intersect(p.BoundingBox, cameraBounds);

                while (intersection.Right == cameraBounds.Right)
                {
                    p.Position += new Vector2(-1, 0);
                    intersection = Rectangle.Intersect(p.BoundingBox, cameraBounds);
                }

                while (intersection.Left == cameraBounds.Left)
                {
                    p.Position += new Vector2(1, 0);
                    intersection = Rectangle.Intersect(p.BoundingBox, cameraBounds);
                }

                while (intersection.Top == cameraBounds.Top)
                {
                    p.Position += new Vector2(0, 1);
                    intersection = Rectangle.Intersect(p.BoundingBox, cameraBounds);
                }

                while (intersection.Bottom == cameraBounds.Bottom)
                {
                    p.Position += new Vector2(0, -1);
                    intersection = Rectangle.Intersect(p.BoundingBox, cameraBounds);
                }
            }
        }

        #endregion

        #region Draw

        /// <summary>
        /// Nothing is drawn during the Intro state.
        /// </summary>
        public override void Draw(GameTime gameTime)
        {
            if (this.CurrentGamePlayState != GamePlayState.Intro)
            {
                // The light map is prepared before any scene drawing and composed by
                // KryptonLightEngine.Draw after the background, characters and particles, so the
                // clock and score drawn later are not lit.
                Globals.KryptonLightEngine.Matrix = Camera2D.View;
                Globals.KryptonLightEngine.LightMapPrepare();

                this.ScreenManager.GraphicsDevice.Clear(Color.Black);

                if (this.CurrentGamePlayState == GamePlayState.Instructions)
				{				
					// pulse runs from 0 to 2, so the prompt scale swings between 1 and 1.16, one
					// cycle about every 0.79 seconds.
					float pulse = (float)Math.Sin(gameTime.TotalGameTime.TotalSeconds * 8) + 1;

					float pulseScale = 1f + (pulse * 0.08f);
					
					this.ScreenManager.SpriteBatch.Begin();
					this.ScreenManager.SpriteBatch.Draw(InstructionScreen, Vector2.Zero, Color.White);

					DrawInstructions();

					if (ShowInstructionsPrompt)
					{
						string label = Globals.Language == "schinese" ? "出发！" : "Go!";
						Vector2 aPos = new Vector2(PromptBar.Right(font, label), 650f);
						Vector2 labelPos = new Vector2(aPos.X + PromptBar.LabelOffsetX, aPos.Y + 10f);
						PromptBar.DrawGlyph(this.ScreenManager.SpriteBatch, AButton, aPos, Color.White);
						PromptBar.DrawLabel(this.ScreenManager.SpriteBatch, font, label, labelPos, Color.Yellow, pulseScale);
					}
					this.ScreenManager.SpriteBatch.End();
					
					// Squaring Delta (0.5 becomes 0.25) makes the pieces start slowly and speed
					// up; they are drawn after the instructions, so they cover the instructions
					// until they slide off.
					if (FadeInTimer.Running)
					{
						float percentComplete = (float)(Math.Pow(FadeInTimer.Delta, 2));
						
						this.ScreenManager.SpriteBatch.Begin();
						
						for (int i = 0; i < 10; i++)
						{
							this.ScreenManager.SpriteBatch.Draw(LoadingScreenTexture, Vector2.Lerp(StartingPositions[i], EndingPositions[i], percentComplete), SourceRectangles[i], Color.White);
						}
						
						this.ScreenManager.SpriteBatch.End();
					}
					
					// Returns so the level is not drawn behind the instructions.
					return;
				}
								
				this.DrawBackground(gameTime);
                this.DrawCharacters(gameTime);
                Effects.ParticleManager.Draw(Camera2D.View);

                Globals.KryptonLightEngine.Draw(gameTime);
                DrawClock();

                // Score prompts appear only after the fade timer has expired.
                if (this.CurrentGamePlayState == GamePlayState.Complete)
                    DrawScore(gameTime);

                base.Draw(gameTime);
            }
        }

        /// <summary>
        /// The clock is shown only in Playing while time remains; for example, 125000 ms reads
        /// 2:05, centered on the camera's horizontal middle at y = 600.
        /// </summary>
        protected virtual void DrawClock()
        {
            this.ScreenManager.SpriteBatch.Begin();
            if (this.CurrentGamePlayState == GamePlayState.Playing && CountdownTimer >= 0)
            {
                int minutes = (CountdownTimer / 1000) / 60;
                int seconds = (CountdownTimer / 1000) % 60;
                Vector2 gameCountdownTimerPosition = new Vector2(camera.ScreenWidth / 2, 600);
                Vector2 z = font.MeasureString("" + minutes + ":" + seconds.ToString("00"));
                gameCountdownTimerPosition = new Vector2(gameCountdownTimerPosition.X - (z.X / 2), gameCountdownTimerPosition.Y);

                this.ScreenManager.SpriteBatch.DrawString(font, "" + minutes + ":" + seconds.ToString("00"), gameCountdownTimerPosition, Color.Yellow);
            }
            this.ScreenManager.SpriteBatch.End();

        }

        /// <summary>
        /// Drawn in screen space with no camera transform.
        /// </summary>
        protected virtual void DrawBackground(GameTime gameTime)
        {
			this.ScreenManager.SpriteBatch.Begin();
            this.ScreenManager.SpriteBatch.Draw(LevelBackground, new Rectangle(0, 0, LevelBackground.Width, LevelBackground.Height), Color.White);
            this.ScreenManager.SpriteBatch.End();
        }

        protected virtual void DrawInstructions()
        {
        }

        /// <summary>
        /// Whether the pulsing "Go!" prompt is shown on the pre-round instructions screen.
        /// </summary>
        protected virtual bool ShowInstructionsPrompt => true;

        /// <summary>
        /// One batch wraps the prompts; overrides can draw more inside their own Begin/End and call
        /// DrawScorePrompts there.
        /// </summary>
        protected virtual void DrawScore(GameTime gameTime)
        {
            this.ScreenManager.SpriteBatch.Begin();

            DrawScorePrompts(gameTime);

            this.ScreenManager.SpriteBatch.End();
        }
        
        protected virtual void DrawScorePrompts(GameTime gameTime)
        {
			// Uses the same pulse as the Go! prompt on the instructions screen.
			float pulse = (float)Math.Sin(gameTime.TotalGameTime.TotalSeconds * 8) + 1;
			
			float pulseScale = 1f + (pulse * 0.08f);

			// Labels sit 10 units below the glyph row at 650.
			float promptsY = 660f;

			var mainMenuLabel = Globals.Language == "schinese" ? "主菜单" : "Main Menu";
			var swapLabel = Globals.Language == "schinese" ? "交换阵营" : "Swap Teams";
			var againLabel = Globals.Language == "schinese" ? "再来一局！" : "Again!";
            var sb = this.ScreenManager.SpriteBatch;

            // B: return to the main menu.
            PromptBar.DrawGlyph(sb, BButton, new Vector2(PromptBar.Left, 650f), Color.White);
            PromptBar.DrawLabel(sb, font, mainMenuLabel, new Vector2(PromptBar.Left + PromptBar.LabelOffsetX, promptsY), Color.White);

            // X: swap teams via controller selection screen (team modes only).
            if (ShowSwapTeamsPrompt)
            {
                // The swap option sits at PromptBar's center position, between the left and right
                // prompts.
                float xX = PromptBar.Center(font, swapLabel);
                PromptBar.DrawGlyph(sb, XButton, new Vector2(xX, 650f), Color.White);
                PromptBar.DrawLabel(sb, font, swapLabel, new Vector2(xX + PromptBar.LabelOffsetX, promptsY), Color.White);
            }

            // A: another round, same roster — the emphasized option.
            float modeX = PromptBar.Right(font, againLabel);
            PromptBar.DrawGlyph(sb, AButton, new Vector2(modeX, 650f), Color.White);
            PromptBar.DrawLabel(sb, font, againLabel, new Vector2(modeX + PromptBar.LabelOffsetX, promptsY), Color.Yellow, pulseScale);
		}

        /// <summary>
        /// Whether the winner modal offers a swap-teams option (X button).
        /// </summary>
        /// <remarks>
        /// True for team modes.
        /// </remarks>
        protected virtual bool ShowSwapTeamsPrompt => Utility.IsTeamMode(CurrentGameMode);

        /// <summary>
        /// Anchors a line of the run-total tally below the screen center.
        /// With five or more players the list wraps into two columns,
        /// one on each side of the screen center.
        /// </summary>
        internal static Vector2 WinCountLinePosition(Camera2D camera, SpriteFont font, string line,
            int index, int playerCount)
        {
            // Up to four players use one centered column; five or more split into two columns,
            // with indexes 0 to 3 left of center by 265 and 4 to 7 right. For example, with six
            // players index 5 is column 1, row 1, so the line is centered 265 right of center and
            // 100 below it.
            bool wrapped = playerCount > 4;
            int column = wrapped ? index / 4 : 0;
            int row = wrapped ? index % 4 : index;
            float x = camera.ScreenCenter.X
                + (wrapped ? (column == 0 ? -265f : 265f) : 0f)
                - font.MeasureString(line).X / 2f;
            return new Vector2(x, camera.ScreenCenter.Y + 50 * (row + 1));
        }

        /// <summary>
        /// Aims the winner banner: a centered row for the single
        /// winner, the winner's own slot position when there are several winners.
        /// </summary>
        internal static Vector2 WinnerBannerPosition(Camera2D camera, SpriteFont font, string line,
            Vector2[] scorePositions, int slot, int winnerCount)
        {
            // With one winner, slot isn't read: the banner centers on the screen at slot 0's row
            // height; with several, it centers over that winner's slot position.
            bool centered = winnerCount <= 1;
            float x = centered ? camera.ScreenCenter.X : scorePositions[slot].X;
            float y = centered ? scorePositions[0].Y : scorePositions[slot].Y;
            return new Vector2(x - font.MeasureString(line).X / 2f, y);
        }

        #endregion

        #region Tally panel layout

        /// <summary>Multiplier applied to every tally string as it is drawn.</summary>
        internal const float PanelTextScale = 0.7f;

        /// <summary>Width budget a tally string may occupy; longer lines shrink below <see cref="PanelTextScale"/>.</summary>
        internal const float PanelMaxWidth = 240f;

        /// <summary>Baseline-to-baseline distance between tally lines, already reduced to readable size.</summary>
        internal static float PanelLineSpacing(SpriteFont font) { return font.LineSpacing * PanelTextScale; }

        /// <summary>
        /// Draws shadowed text anchored by top-left corner at a given scale.
        /// </summary>
        internal static void DrawShadowedString(SpriteBatch sb, SpriteFont font, string line,
            Vector2 position, Color color, float scale)
        {
            // The shadow is drawn first, offset 2 right and down, so the colored text lands over
            // it.
            sb.DrawString(font, line, position + new Vector2(2, 2), Color.Black,
                0f, Vector2.Zero, scale, SpriteEffects.None, 0f);
            sb.DrawString(font, line, position, color,
                0f, Vector2.Zero, scale, SpriteEffects.None, 0f);
        }

        /// <summary>
        /// Draws one tally line at the reduced panel scale, centered horizontally on <paramref name="center"/>.
        /// </summary>
        internal static void DrawPanelLine(SpriteBatch sb, SpriteFont font, string line, Vector2 center, Color color)
        {
            // Scale only shrinks: a 400-wide line would be 280 at 0.7, over the 240 limit, so
            // scale becomes 0.6 and it draws 240 wide, centered on center.X with its top at
            // center.Y.
            float width = font.MeasureString(line).X;
            float scale = PanelTextScale;
            if (width * scale > PanelMaxWidth)
                scale = PanelMaxWidth / width;
            DrawShadowedString(sb, font, line,
                new Vector2(center.X - width * scale / 2f, center.Y), color, scale);
        }

        /// <summary>
        /// Centered shadowed one-liner at full font size.
        /// </summary>
        internal static void DrawCenteredShadowed(SpriteBatch sb, SpriteFont font, string line,
            Vector2 center, Color color)
        {
            // As with DrawPanelLine, center sets the horizontal middle and the top edge of the
            // text.
            DrawShadowedString(sb, font, line, center - new Vector2(font.MeasureString(line).X / 2f, 0f), color, 1f);
        }

        /// <summary>
        /// The uniform move the winner modal applies to its sprite block in 5-8 player games.
        /// </summary>
        internal static Vector2 CenteredBlockOffset(int playerCount)
        {
            // Games with more than four players move the block 100 down.
            return playerCount <= 4 ? Vector2.Zero : new Vector2(0, 100);
        }

        #endregion

        #region Behind the Scenes

        /// <summary>
        /// Same setup as the Intro step, but it switches straight to Playing without waiting for
        /// the next Update.
        /// </summary>
        public void RestartGame()
        {
            this.InitializeGame();
			this.CurrentGamePlayState = GamePlayState.Playing;
        }

        private void DrawCharacters(GameTime gameTime)
        {
            // Sorted by sort position so later entries are drawn over earlier ones, since
            // Immediate mode draws in call order.
            EnemiesAndPlayers.Sort(Character.SortEntitiesBySortPosition);

            this.ScreenManager.SpriteBatch.Begin(SpriteSortMode.Immediate, null, SamplerState.PointClamp, null, null, null, Camera2D.View);

            // Dead bodies come first, darkened every frame, then stunned characters, then the
            // rest, so bodies and stunned characters appear beneath standing ones.
            foreach (Character c in DeadBodies)
            {
                c.Tint = new Color(63, 63, 63);
                c.Draw(gameTime, this.ScreenManager.SpriteBatch);
            }

            foreach (Character c in EnemiesAndPlayers)
            {
                if (c.CurrentCharacterState == Character.CharacterState.Stunned)
                    c.Draw(gameTime, this.ScreenManager.SpriteBatch);
            }
            
            foreach (Character c in EnemiesAndPlayers)
            {
                if (c is Statue)
                {
                    // Statues are drawn in this pass only when the statues option is on.
                    if (Globals.OptionNinjaPartyStatues)
                    {
                        if (c.CurrentCharacterState == Character.CharacterState.Stunned)
                            continue; // drawn already beneath the rest of the characters above
                        
                        c.Draw(gameTime, this.ScreenManager.SpriteBatch);
                    }
                }
                else
                {
                    if (c.CurrentCharacterState == Character.CharacterState.Stunned)
                        continue; // drawn already beneath the rest of the characters above

                    c.Draw(gameTime, this.ScreenManager.SpriteBatch);
                }
            }


            this.ScreenManager.SpriteBatch.End();

            this.ScreenManager.SpriteBatch.Begin(SpriteSortMode.Deferred, BlendState.Additive, null, null, null, null, Camera2D.View);
            this.ScreenManager.SpriteBatch.End();
        }


		/// <summary>
		/// Ascending by pad index; the constructor uses this to order the players.
		/// </summary>
		public static int SortPlayersByIndex(Player a, Player b)
        {
            return a.PlayerIndex.CompareTo(b.PlayerIndex);
        }

        /// <summary>
        /// Ascending by score, so the lowest score comes first.
        /// </summary>
        public static int SortPlayersByScore(Player a, Player b)
        {
            return a.PlayerCharacter.Score.CompareTo(b.PlayerCharacter.Score);
        }

        #endregion
    }
}
