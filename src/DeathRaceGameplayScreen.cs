/*
 * Runs the Death Race round, in which every racer on screen, human-driven or not, walks toward the
 * right side of the screen, while each human player also steers an invisible sniper to pick off
 * racers. InitializeGame builds the crowd, has each player take over a random racer and gives that
 * player a sniper. HandleInput moves the snipers and fires their shots, and GetMovementInput moves
 * the player's racer. IsGameOver ends the round when a racer crosses the finish X or no human
 * racer is alive, and records the winner in RaceWinner. DrawScore later reads RaceWinner to draw
 * the results.
 */
using Krypton;
using Krypton.Lights;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Design;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using ProjectMercury;
using ProjectMercury.Emitters;
using ProjectMercury.Modifiers;
using ProjectMercury.Renderers;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;


namespace PlainSight
{
    /// <summary>
    /// The instruction panel, the racer roster, the world setup, the sniper placement and the score
    /// sheet are static and internal, so they can be called without a live screen; the overrides
    /// wire them to this screen's state.
    /// </summary>
    class DeathRaceGameplayScreen : GamePlayScreen
    {
        /// <summary>
        /// Loaded in LoadContent along with the level background.
        /// </summary>
        private Texture2D reticle;
        /// <summary>
        /// Players whose sniper has used up its shots. HandleInput skips them. InitializeGame
        /// clears the list so each round starts with a full set.
        /// </summary>
        private List<Player> PlayersWhoHaveShot;

        // Walk and run speed factors
        internal const float WalkSpeed = 0.5f;
        /// <summary>
        /// VelocityFactor multipliers: BuildWorld gives every racer WalkSpeed, and GetMovementInput
        /// switches a human's racer between WalkSpeed and RunSpeed.
        /// </summary>
        internal const float RunSpeed = 1.2f;

        /// <summary>
        /// Set by IsGameOver to the index of the player whose racer crossed the line. It stays null
        /// when an NPC finishes first or every human racer is dead. DrawScoreSheet then prints
        /// "Everyone loses!".
        /// </summary>
        private PlayerIndex? RaceWinner = null;

        // Instruction panel layout
        private const float TitleCenterX = 600f;
        /// <summary>
        /// These are screen pixel positions. The two columns are RightColumnX - LeftColumnX = 306
        /// px apart, and the keyboard layout keeps that gap.
        /// </summary>
        private const float TitleY = 248f;
        private const float LeftColumnX = 305f;    // Walk / Run
        private const float RightColumnX = 611f;   // Aim / Shoot
        private const float FirstRowY = 341f;
        private const float SecondRowY = 409f;

        /// <summary>
        /// CurrentGameMode is set here, before LoadContent, which uses the same mode to pick its
        /// instruction plate.
        /// </summary>
        public DeathRaceGameplayScreen(List<Player> ActivePlayers)
            : base (ActivePlayers)
        {
            CurrentGameMode = GameMode.DeathRace;
            PlayersWhoHaveShot = new List<Player>();
        }

        public override void LoadContent()
        {
            // The base content loads first, and then this mode's background, instruction plate and
            // reticle replace or add to it.
            base.LoadContent();
            LevelBackground = Globals.ContentManager.Load<Texture2D>(@"images\floorwithfinishline");
            InstructionScreen = InstructionScreens.Plate(GameMode.DeathRace);
            reticle = Globals.ContentManager.Load<Texture2D>(@"images\reticle");
        }

        protected override void DrawInstructions()
        {
            DrawDeathRaceInstructions(ScreenManager.SpriteBatch);
        }

        // The tips panel: a title, Walk and Run in the left column,
        // Aim and Shoot in the right column, each with its input glyphs.
        internal static void DrawDeathRaceInstructions(SpriteBatch sb)
        {
            // Labels switch to Simplified Chinese only for the exact language key "schinese".
            // Glyphs switch between keyboard/mouse and gamepad sets depending on
            // ButtonGlyphs.UsingKeyboard.
            SpriteFont font = Globals.InstructionFont;

            string title = "Race to the Finish Line!";
            string walk = "Walk:";
            string run = "Run:";
            string aim = "Aim:";
            string shoot = "Shoot:";
            string or = "or";
            if (Globals.Language == "schinese")
            {
                title = "冲向终点线！";
                walk = "行走：";
                run = "奔跑：";
                aim = "瞄准：";
                shoot = "射击：";
                or = "或";
            }

            Texture2D walkKey, runKey;
            Texture2D[] aimTips, shootTips;
            if (ButtonGlyphs.UsingKeyboard)
            {
                walkKey = ButtonGlyphs.Key(Keys.D);
                runKey = ButtonGlyphs.Key(Keys.W);
                aimTips = new[] { ButtonGlyphs.MouseMove };
                shootTips = new[] { ButtonGlyphs.MouseLeft };
            }
            else
            {
                walkKey = ButtonGlyphs.Get(Buttons.A);
                runKey = ButtonGlyphs.Get(Buttons.Y);
                aimTips = new[] { ButtonGlyphs.Get(Buttons.LeftStick),
                                  ButtonGlyphs.Get(Buttons.RightStick) };
                shootTips = new[] { ButtonGlyphs.Get(Buttons.LeftTrigger),
                                    ButtonGlyphs.Get(Buttons.RightTrigger) };
            }

            float leftX = LeftColumnX;
            float rightX = RightColumnX;
            if (ButtonGlyphs.UsingKeyboard)
            {
                // With keyboard glyphs both columns are shifted so the
                // whole panel is centered under the title.
                float leftGlyphs = InstructionLayout.GlyphColumn(font, RightColumnX, aim, shoot);
                // The panel width is the right edge of the longer Aim/Shoot row, measured as if
                // the panel began at LeftColumnX. Subtracting LeftColumnX gives that width.
                // Starting the left column half the width left of TitleCenterX then centres the
                // whole panel under the title.
                float row = Math.Max(
                    InstructionLayout.RowRight(font, or, leftGlyphs, aimTips),
                    InstructionLayout.RowRight(font, or, leftGlyphs, shootTips));
                float shift = row - LeftColumnX;
                leftX = TitleCenterX - shift / 2f;
                rightX = leftX + (RightColumnX - LeftColumnX);
            }

            // Each column's glyphs start at a shared X worked out from its two labels, so the
            // glyphs of both rows line up vertically.
            float leftGlyph = InstructionLayout.GlyphColumn(font, leftX, walk, run);
            float rightGlyph = InstructionLayout.GlyphColumn(font, rightX, aim, shoot);

            InstructionLayout.DrawCentered(sb, font, title, TitleCenterX, TitleY, Color.Lime);
            InstructionLayout.DrawRowAt(sb, font, walk, or, leftX, leftGlyph, FirstRowY, Color.Lime, walkKey);
            InstructionLayout.DrawRowAt(sb, font, run, or, leftX, leftGlyph, SecondRowY, Color.Lime, runKey);
            InstructionLayout.DrawRowAt(sb, font, aim, or, rightX, rightGlyph, FirstRowY, Color.Lime, aimTips);
            InstructionLayout.DrawRowAt(sb, font, shoot, or, rightX, rightGlyph, SecondRowY, Color.Lime, shootTips);
        }

        // Every racer type, drawn with replacement.
        private const int RacerTypeCount = 14;
        /// <summary>
        /// Utility.Random.Next(14) yields 0..13. CreateRacer maps 0..12 to their own classes and 13
        /// to Queen, so each of the 14 types can appear. For example, count 0 returns an empty
        /// array.
        /// </summary>
        internal static byte[] RollRacerTypes(int count)
        {
            byte[] types = new byte[count];
            for (int i = 0; i < count; i++)
                types[i] = (byte)Utility.Random.Next(RacerTypeCount);
            return types;
        }

        internal static Character CreateRacer(int type)
        {
            // Any value outside 0..12, including 13 and negative numbers, falls through to Queen.
            switch (type)
            {
                case 0:
                    return new BlackMage();
                case 1:
                    return new RedKnight();
                case 2:
                    return new BlueKnight();
                case 3:
                    return new Skeleton();
                case 4:
                    return new Troll();
                case 5:
                    return new LavaTroll();
                case 6:
                    return new IceTroll();
                case 7:
                    return new LightningTroll();
                case 8:
                    return new Ogre();
                case 9:
                    return new Orc();
                case 10:
                    return new Mage();
                case 11:
                    return new King();
                case 12:
                    return new Princess();
                default:
                    return new Queen();
            }
        }

        // The racers line up at the left edge, spread evenly down the
        // screen, followed by the level's lights.
        internal static void BuildWorld(Camera2D camera, List<Character> world,
            List<Light2D> levelLights, byte[] racerTypes)
        {
            // The racers share 580 px of height starting at screen y = 100. For example, 10 racers
            // gives a spacing of 58, so racer i stands at y = 100 + 58i, from 100 down to 622, all
            // at x = 40. With an empty array the loop never runs.
            float spacing = 580f / racerTypes.Length;
            for (int i = 0; i < racerTypes.Length; i++)
            {
                Character racer = CreateRacer(racerTypes[i]);
                racer.Position = new Vector2(40f, 100f + i * spacing);
                // Positions are given in screen pixels and converted to world coordinates, so the
                // layout does not depend on the camera.
                racer.Position = camera.ConvertScreenToWorld(racer.Position);
                racer.VelocityFactor = WalkSpeed;
                racer.FacingAngle = 0;
                // Every racer starts as an NPC with DeathRaceAI, facing right (angle 0) and
                // walking. InitializeGame later takes some of them over by clearing Brain and
                // IsNPC.
                racer.CurrentAnimation = new AnimationInstance(racer.CharacterAnimations["stand_right"], 0);
                racer.Brain = new DeathRaceAI();
                racer.IsNPC = true;
                world.Add(racer);
            }

            // Lights for Death Race
            Texture2D lightTexture = LightTextureBuilder.CreatePointLight(Globals.GraphicsDevice, 250);
            // One point-light texture is shared by five white lights at fixed screen points. Each
            // light goes into this level's list and into the Krypton engine's list.
            for (int i = 0; i < 5; i++)
            {
                Light2D newLight = new Light2D();
                newLight.Range = 350f;
                newLight.Texture = lightTexture;
                newLight.Position = Vector2.Zero;
                newLight.Color = Color.White;
                newLight.Intensity = 0.7f;
                newLight.Angle = 0f;
                newLight.Fov = 2 * (float)Math.PI;
                if (i == 0)
                    newLight.Position = camera.ConvertScreenToWorld(new Vector2(320, 180));
                if (i == 1)
                    newLight.Position = camera.ConvertScreenToWorld(new Vector2(960, 180));
                if (i == 2)
                    newLight.Position = camera.ConvertScreenToWorld(new Vector2(640, 360));
                if (i == 3)
                    newLight.Position = camera.ConvertScreenToWorld(new Vector2(320, 540));
                if (i == 4)
                    newLight.Position = camera.ConvertScreenToWorld(new Vector2(960, 540));
                levelLights.Add(newLight);
                Globals.KryptonLightEngine.Lights.Add(newLight);
            }
        }

        // An invisible marksman for one human racer: grid position
        // by slot ((800, 144) start, down 144 per seat, left 200 per
        // column of 4), tinted the racer's color, with the shot count
        // from the options.
        internal static Sniper CreateSniperFor(Player p, Camera2D camera)
        {
            // The sniper is not an NPC and has no brain, so only HandleInput moves it. Its tint
            // and PlayerColor come from the owning player.
            Sniper sniper = new Sniper
            {
                IsNPC = false,
                Brain = null,
                Tint = p.PlayerColor,
                PlayerColor = p.PlayerColor,
                ShotCount = Globals.OptionDeathRaceShotCount
            };
            // Worked examples: slot 0 gives 800 - 0 = 800 and 144 × 1, so (800, 144). Slot 5 gives
            // 800 - 1 × 200 = 600 and 144 × (1 + 1) = 288, so (600, 288). Integer division picks
            // the column, and the remainder picks the row.
            int slot = p.Slot;
            float targetPlayerSpawnX = 800 - (float)(slot / 4) * 200;
            float targetPlayerSpawnY = 144 * ((slot % 4) + 1);
            sniper.Position = camera.ConvertScreenToWorld(
                new Vector2(targetPlayerSpawnX, targetPlayerSpawnY));
            return sniper;
        }

        protected override void InitializeGame()
        {
            base.InitializeGame();

            // Cleared before any shots, so a player who emptied their sniper last round can shoot
            // again.
            PlayersWhoHaveShot.Clear();

            // Set countdown to very large number, so countdown will not run out
            CountdownTimer = int.MaxValue;

            // Create the crowd and add lights
            BuildWorld(camera, EnemiesAndPlayers, LevelLights,
                RollRacerTypes(Globals.OptionDeathRaceNPCCount + PlayerList.Count));

            // Re-assign players to characters that they will control
            foreach (Player p in PlayerList)
            {
                // The list is shuffled before each player's search, so the first NPC found is a
                // random racer. Because BuildWorld rolled one racer per player on top of the NPC
                // count, an NPC is always left to take. The new sniper is added with IsNPC false,
                // so a later player can never pick it.
                EnemiesAndPlayers = Utility.ShuffleList(EnemiesAndPlayers);
                for (int i = 0; i < EnemiesAndPlayers.Count; i++)
                {
                    // Find unassigned characters
                    if (EnemiesAndPlayers[i].IsNPC == true)
                    {
                        p.PlayerCharacter = EnemiesAndPlayers[i];
                        p.PlayerCharacter.Brain = null;
                        p.PlayerCharacter.IsNPC = false;
                        p.TargetCharacter = null;
                        p.DeathRaceSniper = CreateSniperFor(p, camera);
                        EnemiesAndPlayers.Add(p.DeathRaceSniper);
                        break;
                    }
                }
            }
        }

        public override void HandleInput(InputState input)
        {
            base.HandleInput(input);

            // deal with snipers
            foreach (Player p in PlayerList)
            {
                // A player controls the sniper only while it exists, their own racer is alive and
                // their shots are not used up.
                if (p.DeathRaceSniper != null && p.PlayerCharacter != null && p.PlayerCharacter.Alive && !PlayersWhoHaveShot.Contains(p))
                {
                    // Both sticks are summed and clamped to length 1. A dead zone of 0.3 ignores
                    // small drift. VelocityFactor is the squared length, so a half-tilted stick
                    // (0.5) moves the sniper at 0.25 and a full tilt at 1.
                    Vector2 sniperDirection = input.GetLeftThumbstick(p.PlayerIndex);
                    sniperDirection += input.GetRightThumbstick(p.PlayerIndex);
                    if (sniperDirection.Length() > 1f)
                        sniperDirection.Normalize();
                    if (sniperDirection != Vector2.Zero && sniperDirection.Length() > 0.3f)
                    {
                        // YOU WOULD THINK BY NOW THAT XBOX 360 CONTROLLERS' STICKS ARE STANDARD, NOPE SHARPSHOOTER'S ARE UPSIDE DOWN
                        sniperDirection.Y = sniperDirection.Y * -1;
                        p.DeathRaceSniper.VelocityFactor = sniperDirection.LengthSquared();
                        p.DeathRaceSniper.Direction = sniperDirection;
                        p.DeathRaceSniper.CurrentCharacterState = Character.CharacterState.Moving;
                    }
                    // Stop the sniper once the sticks are released
                    else if (p.DeathRaceSniper.CurrentCharacterState == Character.CharacterState.Moving)
                    {
                        p.DeathRaceSniper.CurrentCharacterState = Character.CharacterState.Stopped;
                    }
                    PlayerIndex n;
                    // Either shoulder button or either trigger fires. CanAttackThisAnimationCycle
                    // limits this to one shot per cooldown.
                    if (input.IsButtonDown(Buttons.RightShoulder, p.PlayerIndex, out n) || input.IsButtonDown(Buttons.LeftShoulder, p.PlayerIndex, out n) || input.IsButtonDown(Buttons.LeftTrigger, p.PlayerIndex, out n) || input.IsButtonDown(Buttons.RightTrigger, p.PlayerIndex, out n))
                    {
                        if (p.DeathRaceSniper.CanAttackThisAnimationCycle)
                        {
                            Effects.GunSound.Play();
                            // The hit removes 100000 hit points from whichever character overlaps
                            // the sniper. If that character is a human's racer, the loop below
                            // also removes that human's sniper from the world.
                            p.TargetCharacter = Character.FindOverlappingCharacter(p.DeathRaceSniper, EnemiesAndPlayers);
                            if (p.TargetCharacter != null)
                            {
                                p.TargetCharacter.HitPoints = p.TargetCharacter.HitPoints - 100000;

                                // If player is hit, remove him from world and remove his sniper
                                foreach (Player p2 in PlayerList)
                                {
                                    if (p.TargetCharacter == p2.PlayerCharacter)
                                    {
                                        EnemiesAndPlayers.Remove(p2.DeathRaceSniper);
                                        p2.DeathRaceSniper = null;
                                    }
                                }
                            }

                            // The sniper can be null here when the shooter hit their own racer,
                            // because the loop above has already removed it. In that case the
                            // cooldown and shot count are skipped.
                            if (p.DeathRaceSniper != null)
                            {
                                p.DeathRaceSniper.CanAttackThisAnimationCycle = false;
                                p.DeathRaceSniper.ShotCount -= 1;
                                p.DeathRaceSniper.ShotTimer = new Timer();
                                // The timer's expiry calls ResetAttackStatus on this sniper, which
                                // is what lets it fire again after ShotCooldown milliseconds.
                                p.DeathRaceSniper.ShotTimer.MillisecondsUntilExpire = p.DeathRaceSniper.ShotCooldown;
                                p.DeathRaceSniper.ShotTimer.OnTimerExpired += new OnTimerExpiredHandler(p.DeathRaceSniper.ResetAttackStatus);
                                p.DeathRaceSniper.ShotTimer.Start();

                                // On the last shot the player is added to PlayersWhoHaveShot and
                                // the sniper leaves the world. The guard at the top of the player
                                // loop then ignores that player for the rest of the round.
                                if (p.DeathRaceSniper.ShotCount == 0)
                                {
                                    PlayersWhoHaveShot.Add(p);
                                    EnemiesAndPlayers.Remove(p.DeathRaceSniper);
                                    p.DeathRaceSniper = null;
                                }
                            }
                        }
                    }
                }
            }
        }

        protected override void GetMovementInput(Player p, InputState input)
        {
            // Racers only move right along (1, 0), so FacingAngle is atan2(0, 1) = 0. A (walk at
            // 0.5, 10 FPS) wins over Y (run at 1.2, 20 FPS) when both are held. With neither held,
            // a moving racer is stopped.
            if (CurrentGamePlayState == GamePlayState.Playing && p.PlayerCharacter.Alive)
            {
                PlayerIndex n;
                if (input.IsButtonDown(Buttons.A, p.PlayerIndex, out n))
                {
                    Vector2 TempVector = new Vector2(1f, 0f);
                    p.PlayerCharacter.VelocityFactor = WalkSpeed;
                    p.PlayerCharacter.CurrentAnimation.FPS = 10f;
                    p.Move(TempVector);
                    p.PlayerCharacter.FacingAngle = (float)Math.Atan2(TempVector.Y, TempVector.X);
                }
                else if (input.IsButtonDown(Buttons.Y, p.PlayerIndex, out n))
                {
                    Vector2 TempVector = new Vector2(1f, 0f);
                    p.PlayerCharacter.VelocityFactor = RunSpeed;
                    p.PlayerCharacter.CurrentAnimation.FPS = 20f;
                    p.Move(TempVector);
                    p.PlayerCharacter.FacingAngle = (float)Math.Atan2(TempVector.Y, TempVector.X);
                }
                else
                {
                    if (p.PlayerCharacter.CurrentCharacterState == Character.CharacterState.Moving)
                        p.Stop();
                }
            }
        }

        protected override bool IsGameOver()
        {
            // RaceWinner is reset on every check, so it only keeps a value on the call that ends
            // the round.
            bool ThereIsALivingFugitive = false;
            RaceWinner = null;
            foreach (Player p in PlayerList)
            {
                // See if the player reached the end of the race course
                if (p.PlayerCharacter.Position.X >= 540f)
                {
                    // A human crossing world X 540 wins at once and gains a DeathRaceWins point.
                    // Players are checked in PlayerList order, so the first listed one counts when
                    // two cross together.
                    RaceWinner = p.PlayerIndex;
                    p.DeathRaceWins++;
                    return true;
                }
                // See if other players are still alive
                if (p.PlayerCharacter.Alive)
                    ThereIsALivingFugitive = true;
            }
            
            // With no human racer alive the round ends with no winner.
            if (ThereIsALivingFugitive == false)
                return true;

            // See if the NPC characters have reached the end of the race course
            foreach (Character C in EnemiesAndPlayers)
            {
                // Snipers are skipped because they move freely and are not racers. An NPC crossing
                // first ends the round with RaceWinner still null.
                if (!(C is Sniper) && C.Position.X >= 540f)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Left empty because InitializeGame sets the countdown to int.MaxValue, so there is no
        /// clock to show.
        /// </summary>
        protected override void DrawClock()
        {
            // Don't draw anything for Death Race
        }

        /// <summary>
        /// The winner banner goes at that player's slot position. Each player's total win count
        /// goes on a line placed by list index. noOneWins stays true when raceWinner matches no
        /// player, including when it is null.
        /// </summary>
        internal static void DrawScoreSheet(SpriteBatch spriteBatch, SpriteFont font, Camera2D camera,
            List<Player> players, PlayerIndex? raceWinner, Vector2[] scorePositions)
        {
            bool noOneWins = true;
            for (int i = 0; i < players.Count; i++)
            {
                Player p = players[i];
                string winsString = p.PlayerName + " wins!";
                if (Globals.Language == "schinese") { winsString = p.PlayerName + " 获胜！"; }
                if (p.PlayerIndex == raceWinner)
                {
                    spriteBatch.DrawString(font, winsString, WinnerBannerPosition(camera, font, winsString, scorePositions, p.Slot, 1), p.PlayerColor);
                    noOneWins = false;
                }
                winsString = p.PlayerName + " wins: " + p.DeathRaceWins;
                if (Globals.Language == "schinese") { winsString = p.PlayerName + " 胜场：" + p.DeathRaceWins; }
                spriteBatch.DrawString(font, winsString, WinCountLinePosition(camera, font, winsString, i, players.Count), Color.LightBlue);
            }
            if (noOneWins)
            {

                string NobodyWins = "Everyone loses!";
                if (Globals.Language == "schinese") { NobodyWins = "大家都输了！"; }
                // The text is centred on the screen by shifting left half its measured width, and
                // drawn 100 px above the centre.
                spriteBatch.DrawString(font, NobodyWins, camera.ScreenCenter + new Vector2(-1f * font.MeasureString(NobodyWins).X / 2f, -100f), Color.Yellow);
            }
        }

        protected override void DrawScore(GameTime gameTime)
        {
            // The base score screen draws first, and then this sheet is drawn in its own
            // SpriteBatch Begin/End pair.
            base.DrawScore(gameTime);
            ScreenManager.SpriteBatch.Begin();
            DrawScoreSheet(ScreenManager.SpriteBatch, font, camera, PlayerList, RaceWinner, CharacterScorePositions);
            ScreenManager.SpriteBatch.End();
        }
    }
}
