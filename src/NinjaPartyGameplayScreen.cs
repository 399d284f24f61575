/*
 * Runs the Ninja Party mode of the gameplay screen. BuildWorld fills the level with AI ninjas,
 * five lit statues and one ninja per player, and gives each player five found-flags. Each frame,
 * Update checks how close each player is to each statue and TouchStatue sets the flags, while
 * HandleInput turns button presses into attacks and smoke bombs and OnHit scores kills.
 * EvaluateRoundOver reads the survivors and the flags to end the round and set 0/1 scores and win
 * counts, which DrawScoreSheet then renders. LoadContent must run before Update, because Update
 * triggers the statue beam effect it loads.
 */
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework;
using Krypton;
using Krypton.Lights;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace PlainSight
{
    class NinjaPartyGameplayScreen : GamePlayScreen
    {
        /// <summary>
        /// Maps each player's index to five found-flags; flag i refers to StatueList[i], so both
        /// collections must be filled in the same statue order.
        /// </summary>
        protected Dictionary<PlayerIndex, bool[]> NinjaFoundStatueList;
        /// <summary>
        /// Holds exactly five statues after BuildWorld; Update and TouchStatue index it from 0 to 4
        /// without checking its length.
        /// </summary>
        protected List<Statue> StatueList;

        /// <summary>
        /// Screen-space anchors for the instruction captions. The find and statue columns are
        /// passed straight to the line drawer, while the kill column is treated as the left edge of
        /// a block that includes a glyph.
        /// </summary>
        private const float FindColumnX = 273f;
        private const float KillColumnX = 637f;
        private const float StatueColumnX = 1016f;
        private const float CaptionSpacing = 57f;
        private const float CaptionTopY = 408f;
        private const float SmokeBombCenterX = 628f;
        private const float SmokeBombY = 630f;

        public NinjaPartyGameplayScreen(List<Player> ActivePlayers)
            : base(ActivePlayers)
        {
            CurrentGameMode = GameMode.NinjaParty;
            NinjaFoundStatueList = new Dictionary<PlayerIndex, bool[]>();
            StatueList = new List<Statue>();
        }

        //-
        // Content loading.
        //-
        public override void LoadContent()
        {
            base.LoadContent();
            LevelBackground = Globals.ContentManager.Load<Texture2D>(@"images\floor");
            InstructionScreen = InstructionScreens.Plate(GameMode.NinjaParty);
            Effects.BellSound = Globals.ContentManager.Load<SoundEffect>(@"sounds\bell");
            // Each particle effect is initialised, given its content and registered with the
            // manager in that order before it can be triggered; Update triggers StatueBeams every
            // frame.
            Effects.SmokeBomb = Globals.ContentManager.Load<ProjectMercury.ParticleEffect>(@"particles\smokebomb");
            Effects.SmokeBomb.Initialise();
            Effects.SmokeBomb.LoadContent(Globals.ContentManager);
            Effects.ParticleManager.Add(Effects.SmokeBomb);
            Effects.StatueBeams = Globals.ContentManager.Load<ProjectMercury.ParticleEffect>(@"particles\statuebeams");
            Effects.StatueBeams.Initialise();
            Effects.StatueBeams.LoadContent(Globals.ContentManager);
            Effects.ParticleManager.Add(Effects.StatueBeams);
        }

        // Drawing the label for this mode.
        protected override void DrawInstructions()
        {
            DrawNinjaPartyInstructions(ScreenManager.SpriteBatch, allStatues: true);
        }

        // Draws the Ninja Party instructions: one column per rule with vertically centered text.
        internal static void DrawNinjaPartyInstructions(SpriteBatch sb, bool allStatues)
        {
            SpriteFont font = Globals.InstructionFont;
            string[] findLines = { "Find yourself" };
            string[] killLines = { "Kill other", "players" };
            // The statue caption has two lines in both variants here, but the Chinese short
            // variant below has one, which changes the vertical placement of the "or" word.
            string[] statueLines = allStatues ? new[] { "Touch all", "five statues" } : new[] { "Touch the", "statues" };
            string orWord = "or";
            string pressWord = "Press";
            string bombEnding = "for smoke bomb";
            if (Globals.Language == "schinese")
            {
                findLines = new[] { "找到自己" };
                killLines = new[] { "击杀其他玩家" };
                statueLines = allStatues ? new[] { "触碰全部", "五座雕像" } : new[] { "触碰雕像" };
                orWord = "或";
                pressWord = "按";
                bombEnding = "使用烟雾弹";
            }

            // These glyphs match HandleInput: the gamepad's A attacks and Y throws a smoke bomb;
            // keyboard players are shown the mouse buttons instead.
            Texture2D rightGlyph = ButtonGlyphs.UsingKeyboard ? ButtonGlyphs.MouseRight : ButtonGlyphs.Get(Buttons.Y);
            Texture2D leftGlyph = ButtonGlyphs.UsingKeyboard ? ButtonGlyphs.MouseLeft : ButtonGlyphs.Get(Buttons.A);

            // The "or" word sits horizontally halfway between the middle of the kill block and the
            // left edge of the statue block, which is assumed to be centred on StatueColumnX.
            float killCenterX = KillColumnX + InstructionLayout.BlockWidthWithGlyph(font, killLines) / 2.0f;
            float statueLeftX = StatueColumnX - InstructionLayout.BlockWidth(font, statueLines) / 2.0f;
            float orCenterX = (killCenterX + statueLeftX) / 2.0f;
            // The "or" word is centred vertically on the taller caption. With two lines: 408 + (2
            // - 1) * 57 / 2 = 436.5, midway between the line tops at 408 and 465. With one line on
            // each side it stays at 408.
            float orMiddleY = CaptionTopY + (MathHelper.Max(killLines.Length, statueLines.Length) - 1f) * CaptionSpacing / 2.0f;

            InstructionLayout.DrawLinesFromTop(sb, font, findLines, FindColumnX, CaptionTopY, CaptionSpacing, Color.Lime);
            InstructionLayout.DrawLinesFromTopWithGlyph(sb, font, killLines, leftGlyph, KillColumnX, CaptionTopY, CaptionSpacing, Color.Lime);
            InstructionLayout.DrawCentered(sb, font, orWord, orCenterX, orMiddleY, Color.Lime, 0.5f);
            InstructionLayout.DrawLinesFromTop(sb, font, statueLines, StatueColumnX, CaptionTopY, CaptionSpacing, Color.Lime);
            InstructionLayout.DrawSentence(sb, font, pressWord, rightGlyph, bombEnding, SmokeBombCenterX, SmokeBombY, Color.Lime);
        }

        //-
        // Initialize game.
        //-
        protected override void InitializeGame()
        {
            base.InitializeGame();
            BuildWorld(camera, EnemiesAndPlayers, LevelLights, StatueList, NinjaFoundStatueList, PlayerList);
        }

        // Places the NPCs, the five statues and the Ninja player characters in the level.
        internal static void BuildWorld(Camera2D camera, List<Character> world, List<Light2D> levelLights, List<Statue> statueList, Dictionary<PlayerIndex, bool[]> ninjaFoundStatueList, List<Player> playerList)
        {
            // Clearing these first keeps a rebuilt round from piling up old statues and flags. The
            // world and light lists passed in are only added to here.
            statueList.Clear();
            ninjaFoundStatueList.Clear();

            // Create random NPCs.
            for (int i = 0; i < Globals.OptionNinjaPartyNPCCount; i++)
            {
                Character npc = new Ninja();
                npc.Brain = new AI();
                // NPCs are spread over the same rectangle that players spawn in, from -600 to 600
                // in x and -320 to 320 in y.
                npc.Position = Utility.GetRandomLocation(-600, -320, 600, 320);
                npc.IsNPC = true;
                world.Add(npc);
            }

            //-
            // Build the 5 statues.
            //-
            for (int i = 0; i < 5; i++)
            {
                Light2D light = new Light2D();
                // Every statue gets its own light mask texture and its own light, which is
                // registered both with the Krypton engine and in levelLights.
                Texture2D lightMask = LightTextureBuilder.CreatePointLight(Globals.GraphicsDevice, 250);
                light.Range = 350.0f;
                light.Texture = lightMask;
                light.Position = Vector2.Zero;
                light.Color = Color.White;
                light.Intensity = 0.7f;
                light.Angle = 0.0f;
                light.Fov = MathHelper.TwoPi;

                // left for first 2, center for 3rd, right for last 2
                if (i == 0) { light.Position = camera.ConvertScreenToWorld(new Vector2(256, 180)); }
                if (i == 1) { light.Position = camera.ConvertScreenToWorld(new Vector2(1024, 180)); }
                if (i == 2) { light.Position = camera.ConvertScreenToWorld(new Vector2(640, 360)); }
                if (i == 3) { light.Position = camera.ConvertScreenToWorld(new Vector2(256, 540)); }
                if (i == 4) { light.Position = camera.ConvertScreenToWorld(new Vector2(1024, 540)); }

                Statue statue = new Statue();
                // The statue is placed where its light is, so each statue glows. The screen points
                // are converted through the camera, which makes the layout depend on the camera's
                // state at build time.
                statue.Position = light.Position;
                statueList.Add(statue);

                world.Add(statue);
                Globals.KryptonLightEngine.Lights.Add(light);
                levelLights.Add(light);
            }

            // Create the players.
            foreach (Player p in playerList)
            {
                p.PlayerCharacter = new Ninja();
                p.PlayerCharacter.Position = Utility.GetRandomLocation(-600, -320, 600, 320);

                // Make sure the players don't intersect with the statues when they spawn.
                bool intersectsStatue = true;
                while (intersectsStatue)
                {
                    p.PlayerCharacter.Position = Utility.GetRandomLocation(-600, -320, 600, 320);

                    if (!Globals.OptionNinjaPartyStatues)
                    {
                        intersectsStatue = false;
                    }

                    foreach (Statue s in statueList)
                    {
                        if (p.PlayerCharacter.BoundingBox.Intersects(s.BoundingBox))
                        {
                            intersectsStatue = true;
                            break;
                        }
                        intersectsStatue = false;
                    }
                }

                p.PlayerCharacter.FacingAngle = MathHelper.PiOver2;
                p.PlayerCharacter.IsNPC = false;
                world.Add(p.PlayerCharacter);
                // Every flag starts false. Dictionary.Add throws if two players share a
                // PlayerIndex.
                ninjaFoundStatueList.Add(p.PlayerIndex, new bool[5]);
            }
        }

        //-
        // Handle Input.
        //-
        public override void HandleInput(InputState input)
        {
            if (CurrentGamePlayState == GamePlayState.Playing)
            {
                foreach (Player p in PlayerList)
                {
                    // Only a moving or stopped ninja accepts new actions, so presses made while
                    // attacking, stunned or throwing are ignored.
                    if (p.PlayerCharacter.CurrentCharacterState == Character.CharacterState.Moving || p.PlayerCharacter.CurrentCharacterState == Character.CharacterState.Stopped)
                    {
                        if (input.IsNewButtonPress(Buttons.A, p.PlayerIndex, out ActingPlayer))
                        {
                            p.PlayerCharacter.CurrentCharacterState = Character.CharacterState.Attacking;
                        }

                        // If A and Y are both pressed in the same frame, this branch runs second,
                        // and a successful throw replaces the Attacking state.
                        if (input.IsNewButtonPress(Buttons.Y, p.PlayerIndex, out ActingPlayer))
                        {
                            // The cast holds because BuildWorld gives every player a Ninja
                            // character.
                            Ninja NinjaCharacter = (Ninja)p.PlayerCharacter;

                            if (NinjaCharacter.CanThrowSmoke)
                            {
                                // The bomb is spent here, when the input is read, before the
                                // throwing state plays out.
                                NinjaCharacter.SmokeBombs--;
                                p.PlayerCharacter.CurrentCharacterState = Character.CharacterState.ThrowingSmokeBomb;
                            }
                        }
                    }
                }
            }
            base.HandleInput(input);
        }

        //-
        // Determines if the end of the round is reached.
        //-
        protected override bool IsGameOver()
        {
            return EvaluateRoundOver(CountdownTimer, PlayerList, NinjaFoundStatueList);
        }

        // Returns true when the round ends: time runs out, all but one player is dead,
        // or all five statues have been found by one player.
        internal static bool EvaluateRoundOver(int countdownTimer, List<Player> playerList, Dictionary<PlayerIndex, bool[]> ninjaFoundStatueList)
        {
            // The checks run in a fixed order. A timeout wins over everything and zeroes every
            // score, so nobody's win count rises.
            if (countdownTimer < 0)
            {
                foreach (Player p in playerList)
                {
                    p.PlayerCharacter.Score = 0;
                }
                return true;
            }

            // This covers both one survivor and none at all. With zero alive, every score becomes
            // 0 and no win is counted, which the score sheet shows as "Everyone loses!".
            if (playerList.Count(p => p.PlayerCharacter.Alive) <= 1)
            {
                foreach (Player p in playerList)
                {
                    if (p.PlayerCharacter.Alive)
                    {
                        p.PlayerCharacter.Score = 1;
                        p.NinjaPartyWins += 1;
                    }
                    else
                    {
                        p.PlayerCharacter.Score = 0;
                    }
                }
                return true;
            }

            foreach (Player p in playerList)
            {
                // This assumes every player has an entry from BuildWorld; a missing key throws.
                // Players are checked in list order, so only the first one with all five flags is
                // credited.
                bool[] finds = ninjaFoundStatueList[p.PlayerIndex];
                if (finds[0] && finds[1] && finds[2] && finds[3] && finds[4])
                {
                    p.PlayerCharacter.Score = 1;
                    p.NinjaPartyWins += 1;

                    foreach (Player p2 in playerList)
                    {
                        if (p != p2)
                        {
                            p2.PlayerCharacter.Score = 0;
                        }
                    }
                    return true;
                }
            }
            return false;
        }

        //-
        // Updates the state of the game.
        //-
        public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);

            if (CurrentGamePlayState == GamePlayState.Playing && Globals.OptionNinjaPartyStatues)
            {
                // Triggers the statue beam particles.
                Effects.StatueBeams.Trigger(StatueList[Utility.Random.Next(5)].Position + new Vector2(-5, 0));

                // Determine if players are close to a statue.
                foreach (Player p in PlayerList)
                {
                    for (int i = 0; i < 5; i++)
                    {
                        // The touch point is 10 units below the statue's position, and 625 is 25
                        // squared, so the player must be less than 25 units from it. An offset of
                        // (15, 20) gives 225 + 400 = 625, which is not less than 625, so it does
                        // not count.
                        if (((StatueList[i].Position + new Vector2(0, 10)) - p.PlayerCharacter.Position).LengthSquared() < 625/* ie. Distance of Vector2(25,25) */)
                        {
                            // Player has touched the statue.
                            TouchStatue(p, i);
                        }
                    }
                }
            }
        }

        // Records a statue touch: rumble, play the bell and mark the statue as found for the player.
        private void TouchStatue(Player p, int statueIndex)
        {
            // The rumble and bell fire only on the first touch of each statue. Standing on a
            // statue sets the same flag again every frame without repeating the feedback.
            if (!NinjaFoundStatueList[p.PlayerIndex][statueIndex])
            {
                GamePad.SetVibration(p.PlayerIndex, 0.2f, 0.2f);
                Effects.BellSound.Play(volume: 0.5f, pitch: 0.0f, pan: 0.0f);

                Timer t = new Timer();
                t.MillisecondsUntilExpire = 400;
                // The player index rides in the timer's payload, so one handler can stop the
                // rumble on the right controller 400 ms later.
                t.Payload = p.PlayerIndex;
                t.OnTimerExpired += TurnOffVibration;
                t.Start();
            }

            NinjaFoundStatueList[p.PlayerIndex][statueIndex] = true;
        }

        // Stops the rumble of the controller stored in the timer's payload.
        private void TurnOffVibration(Timer t)
        {
            GamePad.SetVibration((PlayerIndex)t.Payload, 0, 0);
        }

        //-
        // A Ninja kills another Ninja by swinging a sword.
        //-
        protected override void OnHit(Character Attacker, Character Victim)
        {
            // Hitting an NPC only stuns it and gives no score, so swinging at the wrong target
            // costs time without reward.
            if (Victim.IsNPC)
            {
                Effects.StunSound.Play();
                Victim.CurrentCharacterState = Character.CharacterState.IsStunning;
                return;
            }

            // Has the Ninja already been hit this round?
            if (Victim.HitPoints > 0)
            {
                Effects.StunSound.Play();
                Effects.KillSound.Play();
                Attacker.Score++;
                Victim.HitPoints -= 1000000; // Very high number to make sure players are dead.
            }
        }

        //-
        // Called when the gameplay screen is to be drawn.
        //-
        public override void Draw(GameTime gameTime)
        {
            base.Draw(gameTime);
        }

        //-
        // Draws the score/end of game.
        //-
        protected override void DrawScore(GameTime gameTime)
        {
            base.DrawScore(gameTime);

            DrawScoreSheet(ScreenManager.SpriteBatch, font, camera, PlayerList, CharacterScorePositions);
        }

        /// <summary>
        /// Draws winner banners for players with a positive score, then a running win-count line
        /// for every player, and shows "Everyone loses!" when no score is positive. It opens and
        /// closes its own sprite batch.
        /// </summary>
        internal static void DrawScoreSheet(SpriteBatch spriteBatch, SpriteFont font, Camera2D camera, List<Player> playerList, Vector2[] scorePositions)
        {
            spriteBatch.Begin();

            // The number of scorers is counted first, because each banner's position depends on
            // how many banners are drawn.
            int scorerCount = 0;
            foreach (Player p in playerList)
            {
                if (p.PlayerCharacter.Score > 0)
                {
                    scorerCount++;
                }
            }

            // Draw the score of each player.
            bool everyoneLoss = true;
            for (int i = 0; i < playerList.Count; i++)
            {
                Player p = playerList[i];

                string resultLabel = p.PlayerName + " wins!";
                if (Globals.Language == "schinese")
                {
                    resultLabel = p.PlayerName + " 获胜！";
                }
                if (p.PlayerCharacter.Score > 0)
                {
                    // Each banner is placed by the player's slot, while the win-count line is
                    // placed by the player's position in the list.
                    spriteBatch.DrawString(font, resultLabel, GamePlayScreen.WinnerBannerPosition(camera, font, resultLabel, scorePositions, p.Slot, scorerCount), p.PlayerColor);
                    everyoneLoss = false;
                }

                resultLabel = p.PlayerName + " wins: " + p.NinjaPartyWins.ToString();
                if (Globals.Language == "schinese")
                {
                    resultLabel = p.PlayerName + " 胜场 ： " + p.NinjaPartyWins.ToString();
                }
                spriteBatch.DrawString(font, resultLabel, GamePlayScreen.WinCountLinePosition(camera, font, resultLabel, i, playerList.Count), Color.LightBlue);
            }

            // No one has won.
            if (everyoneLoss)
            {
                string resultLabel = "Everyone loses!";
                if (Globals.Language == "schinese")
                {
                    resultLabel = "大家都输了！";
                }
                // The text is centred horizontally by subtracting half its measured width, and
                // drawn 100 pixels above the camera's screen centre.
                spriteBatch.DrawString(font, resultLabel, camera.ScreenCenter + new Vector2(-1.0f * font.MeasureString(resultLabel).X / 2.0f, -100), Color.Yellow);
            }

            spriteBatch.End();
        }
    }
}
