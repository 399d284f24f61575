/*
 * Runs the Catch A Thief mode and the animated crowd behind the menus. The menu backdrop builds
 * the global particle and light engines, a fixed camera, five lights and 35 random characters,
 * then each frame updates them and draws the floor, the sorted characters and the lighting in that
 * order. Each game round scatters coins, AI crowd members and players: snipers get a light and a
 * gun, thieves a crowd look. Thieves collect coins by touching them. A collected coin leaves play
 * only after a sniper has come near it and its timer has run out, and the round ends once every
 * listed coin is collected.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Krypton;
using Krypton.Lights;
namespace PlainSight
{
    /// <summary>
    /// Its LoadContent also writes the global particle renderer, particle manager and Krypton light
    /// engine, replacing any earlier instances.
    /// </summary>
    class MainMenuBackgroundScreen : GameScreen
    {
        /// <summary>
        /// Sorted in place on every Draw, so the list's order changes from frame to frame.
        /// </summary>
        protected List<Character> EnemiesAndPlayers;

        protected Texture2D LevelBackground;

        /// <summary>
        /// Only used in LoadContent, to place the lights. Drawing uses Camera2D.View instead.
        /// </summary>
        private Camera2D camera;

        public MainMenuBackgroundScreen()
        {
            TransitionOnTime = TimeSpan.FromSeconds(0.5);
            TransitionOffTime = TimeSpan.FromSeconds(0.5);

        }

        public override void LoadContent()
        {

            base.LoadContent();

            // The steps run in this order: the renderer gets its device service, then loads
            // content, and the manager is built around the finished renderer.
            Globals.ParticleRenderer = new ProjectMercury.Renderers.SpriteBatchRenderer();

            Globals.ParticleRenderer.GraphicsDeviceService = (IGraphicsDeviceService)this.ScreenManager.Game.Services.GetService(typeof(IGraphicsDeviceService));

            Globals.ParticleRenderer.LoadContent(Globals.ContentManager);

            Effects.ParticleManager = new ProjectMercury.ParticleEffectManager(Globals.ParticleRenderer);

            Globals.KryptonLightEngine = new Krypton.KryptonEngine(ScreenManager.Game, @"effects\kryptoneffect");
            Globals.KryptonLightEngine.Initialize();

            // The culling mode.
            Globals.KryptonLightEngine.CullMode = CullMode.None;
            Globals.KryptonLightEngine.LightMapSize = LightMapSize.Eighth;
            // Blur the light maps.
            Globals.KryptonLightEngine.Bluriness = 2.0f;
            // Override spritebatch support
            Globals.KryptonLightEngine.SpriteBatchCompatablityEnabled = true;

            // Equal minimum and maximum values pin the zoom to 1 and the position to the origin.
            camera = new Camera2D(ScreenManager.GraphicsDevice, ScreenManager.PictureWidth, ScreenManager.PictureHeight);
            camera.MinZoom = 1.0f;
            camera.MaxZoom = 1.0f;
            camera.MinPosition = new Vector2(0,0);
            camera.MaxPosition = new Vector2(0, 0);
            camera.SetTargetZoom(1.0f, 0);
            camera.SetTargetPosition(Vector2.Zero, 0);


            // An ambient level of 85 out of 255 is one third, so areas outside the lights stay
            // dim.
            Globals.KryptonLightEngine.AmbientColor = new Color(85, 85, 85, 255);

            LevelBackground = Globals.ContentManager.Load<Texture2D>(@"images\floor");

            Effects.PlayMenuMusic();

            // Five point lights, each with its own newly built 250-size texture, a range of 350,
            // intensity 0.7 and a full 360-degree cone.
            for(int i = 0; i < 5; i++)
            {
                Light2D light2d = new Light2D();
                Texture2D lighttexture = LightTextureBuilder.CreatePointLight(Globals.GraphicsDevice, 250);

                light2d.Range = 350f;
                light2d.Texture = lighttexture;
                light2d.Position = Vector2.Zero;
                light2d.Color = Color.White;
                light2d.Intensity = 0.7f;
                light2d.Angle = 0.0f;
                light2d.Fov = MathHelper.ToRadians(360.0f);

                // The screen points (320,180), (960,180), (640,360), (320,540) and (960,540) are
                // the quarter points and centre of a 1280 by 720 area. The fixed camera converts
                // them to world space.
                if (i == 0)
                {
                    light2d.Position = camera.ConvertScreenToWorld(new Vector2(320f, 180f));
                }
                if (i == 1)
                {
                    light2d.Position = camera.ConvertScreenToWorld(new Vector2(960f, 180f));
                }
                if (i == 2)
                {
                    light2d.Position = camera.ConvertScreenToWorld(new Vector2(640f, 360f));
                }
                if (i == 3)
                {
                    light2d.Position = camera.ConvertScreenToWorld(new Vector2(320f, 540f));
                }
                if (i == 4)
                {
                    light2d.Position = camera.ConvertScreenToWorld(new Vector2(960f, 540f));
                }
                // Lights go into the global engine's list, and this class removes none of them.
                Globals.KryptonLightEngine.Lights.Add(light2d);
            }

            EnemiesAndPlayers = new List<Character>();

            // Next(11) yields 0 to 10 and every value has a case, so c is never null when its
            // Brain is set.
            for (int i = 0; i < 35; i++)
            {
                Character c = null;

                switch (Utility.Random.Next(11))
                {
                    case 0:
                        {
                            c = new BlackMage();
                            break;
                        }
                    case 1:
                        {
                            c = new RedKnight();
                            break;
                        }
                    case 2:
                        {
                            c = new BlueKnight();
                            break;
                        }
                    case 3:
                        {
                            c = new Skeleton();
                            break;
                        }
                    case 4:
                        {
                            c = new Troll();
                            break;
                        }
                    case 5:
                        {
                            c = new LavaTroll();
                            break;
                        }
                    case 6:
                        {
                            c = new IceTroll();
                            break;
                        }
                    case 7:
                        {
                            c = new LightningTroll();
                            break;
                        }
                    case 8:
                        {
                            c = new Ogre();
                            break;
                        }
                    case 9:
                        {
                            c = new Orc();
                            break;
                        }
                    case 10:
                        {
                            c = new Mage();
                            break;
                        }

                }
                c.Brain = new MainMenuAI();
                // A random spot between (-600,-320) and (600,320), the same bounds the game mode
                // below uses.
                c.Position = Utility.GetRandomLocation(-600, -320, 600, 320);

                EnemiesAndPlayers.Add(c);
            }

        }


        public override void Update(GameTime gameTime, bool otherScreenHasFocus,
            bool coveredByOtherScreen)
        {

            // false is passed in place of coveredByOtherScreen, so the base update sees this
            // screen as uncovered even when another screen lies over it.
            base.Update(gameTime, otherScreenHasFocus, false);

            // Walking from the last index down means an entry removing itself during its update
            // would not cause the next one to be skipped.
            for (int i = EnemiesAndPlayers.Count - 1; i >= 0; i--)
            {
                EnemiesAndPlayers[i].Update(gameTime);

            }


        }

        public override void Draw(GameTime gameTime)
        {
            // The light engine takes the view and prepares its light map before the scene is
            // drawn. The Draw call at the end then applies the lighting over everything drawn in
            // between.
            Globals.KryptonLightEngine.Matrix = Camera2D.View;
            Globals.KryptonLightEngine.LightMapPrepare();
            EnemiesAndPlayers.Sort(Character.SortEntitiesBySortPosition);
            // First batch: the floor at the screen origin with no view matrix, so it does not move
            // with the view.
            this.ScreenManager.SpriteBatch.Begin();

            this.ScreenManager.SpriteBatch.Draw(LevelBackground,
                Vector2.Zero,
                Color.White);

            this.ScreenManager.SpriteBatch.End();

            // Second batch: characters in world space under Camera2D.View, sorted BackToFront by
            // layer depth, with point sampling so pixels stay unfiltered.
            this.ScreenManager.SpriteBatch.Begin(SpriteSortMode.BackToFront, null, SamplerState.PointClamp,
                null, null, null, Camera2D.View);

            foreach (Character c in EnemiesAndPlayers)
            {
                c.Draw(gameTime, this.ScreenManager.SpriteBatch);
            }

            this.ScreenManager.SpriteBatch.End();
            //end of scene rendering
            //prepare for the lighting effect
            Globals.KryptonLightEngine.Draw(gameTime);

        }


    }
    /// <summary>
    /// Catch A Thief rounds: snipers hunt thief players hidden among AI crowd members while the
    /// thieves collect coins. Each coin sits in both CoinList and EnemiesAndPlayers and has to
    /// leave both together.
    /// </summary>
    class CatchAThiefGameplayScreen : GamePlayScreen
    {
        /// <summary>
        /// Rebuilt every round with a 500 ms delay. Snipers cannot shoot until it fires.
        /// </summary>
        Timer ControllingPlayerDelay;

        bool ControllingPlayerCanShoot;

        /// <summary>
        /// Coins still in play. A coin leaves this list once CoinVisibilityTimerExpired is true,
        /// and IsGameOver only counts coins that remain here.
        /// </summary>
        List<Coin> CoinList;

        /// <summary>
        /// Screen layout for the instructions: thief text at x 138 and sniper text at x 830, with
        /// rows 72 apart from 336. The shoot and mark rows (408 and 480) therefore line up with the
        /// second and third thief rows.
        /// </summary>
        private const float ThiefColumnX = 138f;
        private const float OrdersY = 336f;
        private const float OrderSpacing = 72f;
        private const float SniperColumnX = 830f;
        private const float ShootRowY = 408f;
        private const float MarkRowY = 480f;

        public CatchAThiefGameplayScreen(List<Player> ActivePlayers):base(ActivePlayers)
        {
            CoinList = new List<Coin>();
            CurrentGameMode = GameMode.CatchAThief;
        }


        public override void LoadContent()
        {
            base.LoadContent();

            LevelBackground = Globals.ContentManager.Load<Texture2D>(@"images\floor");
            // The sound is stored in the shared Effects holder, and Update plays it on each
            // pickup.
            Effects.CoinSound = Globals.ContentManager.Load<SoundEffect>(@"sounds\coin");
            InstructionScreen = InstructionScreens.Plate(GameMode.CatchAThief);
        }

        protected override void DrawInstructions()
        {
            DrawCatchAThiefInstructions(ScreenManager.SpriteBatch);
        }

        // Draws the Catch A Thief "How to Play" text.
        internal static void DrawCatchAThiefInstructions(SpriteBatch sb)
        {
            // Static and given only a sprite batch, so it can be called from outside the screen.
            // Every text is swapped for its Simplified Chinese version when Globals.Language is
            // "schinese".
            SpriteFont font = Globals.InstructionFont;
            string[] thief = new string[] { "Thieves:", "Find yourself", "Collect coins", "Don't get shot" };
            string[] sniper = new string[] { "Snipers:" };
            string shootLabel = "Shoot thieves";
            string markLabel = "Mark innocents";
            string footnote = "Coins disappear only when seen!";

            if (Globals.Language == "schinese")
            {
                thief = new string[] { "盗贼：", "找到自己", "收集金币", "不要被射中" };
                sniper = new string[] { "狙击手：" };
                shootLabel = "射杀盗贼";
                markLabel = "标记无辜者";
                footnote = "金币只在被看见时消失！";
            }

            // The glyphs follow the active input: right and left mouse on keyboard, otherwise Y
            // and A, the buttons GetMovementInput checks for marking and shooting.
            Texture2D markGlyph = ButtonGlyphs.UsingKeyboard ? ButtonGlyphs.MouseRight : ButtonGlyphs.Get(Buttons.Y);
            Texture2D shootGlyph = ButtonGlyphs.UsingKeyboard ? ButtonGlyphs.MouseLeft : ButtonGlyphs.Get(Buttons.A);
            // One glyph column is computed from both sniper labels and used by both rows, so the
            // two glyphs line up.
            float glyphColumn = InstructionLayout.GlyphColumn(font, SniperColumnX, new string[] { shootLabel, markLabel });
            InstructionLayout.DrawLines(sb, font, thief, ThiefColumnX, OrdersY, OrderSpacing, Color.Lime);
            InstructionLayout.DrawLines(sb, font, sniper, SniperColumnX, OrdersY, OrderSpacing, Color.Red);
            InstructionLayout.DrawLineWithGlyph(sb, font, shootLabel, shootGlyph, SniperColumnX, glyphColumn, ShootRowY, Color.Red);
            InstructionLayout.DrawLineWithGlyph(sb, font, markLabel, markGlyph, SniperColumnX, glyphColumn, MarkRowY, Color.Red);
            InstructionLayout.DrawFootnote(sb, font, footnote);
        }

        /// <summary>
        /// Each call resets the 500 ms no-shooting window and adds one to RoundsPlayed.
        /// </summary>
        protected override void InitializeGame()
        {
            base.InitializeGame();
            ControllingPlayerCanShoot = false;
            ControllingPlayerDelay = new Timer();
            ControllingPlayerDelay.MillisecondsUntilExpire = 500;
            // Each round gets a new Timer, so the handler is attached to a fresh object rather
            // than added to the old one again.
            ControllingPlayerDelay.OnTimerExpired += ControllingPlayerDelay_OnTimerExpired;
            ControllingPlayerDelay.Start();
            Globals.RoundsPlayed++;

            CoinList.Clear();

            for (int i = 0; i < Globals.OptionCoinCount; i++)
            {
                Coin c = new Coin();

                c.Position = Utility.GetRandomLocation(-600, -320, 600, 320);
                // Coins also join EnemiesAndPlayers, which is why Update removes them from both
                // lists.
                EnemiesAndPlayers.Add(c);
                CoinList.Add(c);
            }

            // AI crowd members draw their type from RoyalCrowdTypeCount, and thief players below
            // draw theirs from CommonCrowdTypeCount. Next(n) gives 0 to n−1.
            for(int i = 0; i < Globals.OptionThiefNPCCount; i++)
            {
                Character c = Utility.CreateCrowdCharacter(Utility.Random.Next(Utility.RoyalCrowdTypeCount));
                c.Brain = new AI();
                c.Position = Utility.GetRandomLocation(-600, -320, 600, 320);
                EnemiesAndPlayers.Add(c);
            }

            foreach (Player p in PlayerList)
            {
                if (p.Team == Team.Sniper)
                {
                    p.PlayerCharacter = new Sniper();
                    // The light reaches one and a half times the sniper radius, multiplied by 3
                    // before dividing by 2. The light is also added to the global light engine.
                    p.PlayerCharacter.CharacterLight.Range = Globals.OptionSniperRadius * 3 / 2;
                    Globals.KryptonLightEngine.Lights.Add(p.PlayerCharacter.CharacterLight);
                    p.PlayerCharacter.IsNPC = false;
                    // Tint shows the sniper's color. PlayerColor is kept separately so Update can
                    // restore the tint when it has become transparent.
                    p.PlayerCharacter.Tint = p.PlayerColor;
                    p.PlayerCharacter.PlayerColor = p.PlayerColor;
                    ((Sniper)p.PlayerCharacter).ShotCount = Globals.OptionThiefAssassinShotCount;
                }
                else
                {
                    // Thieves get an ordinary crowd body with no tint, so they look like any AI
                    // crowd member.
                    p.PlayerCharacter = Utility.CreateCrowdCharacter(Utility.Random.Next(Utility.CommonCrowdTypeCount));
                    p.PlayerCharacter.IsNPC = false;
                }
                p.PlayerCharacter.Position = Utility.GetRandomLocation(-600, -320, 600, 320);
                p.PlayerCharacter.FacingAngle = MathHelper.PiOver2;
                EnemiesAndPlayers.Add(p.PlayerCharacter);
            }

        }

        void ControllingPlayerDelay_OnTimerExpired(Timer t)
        {
            ControllingPlayerCanShoot = true;
        }


        protected override void GetMovementInput(Player p, InputState input)
        {
            //snipers move and shoot here
            if (p.PlayerCharacter is Sniper)
            {

                // Only a new Y press toggles the safe mark, so holding Y does not repeat it.
                if (input.IsNewButtonPress(Buttons.Y, p.PlayerIndex, out ActingPlayer))
                {
                    DoMarkPlayerAsSafe(p, EnemiesAndPlayers);
                }

                // A or the right trigger only has to be held. DoAttack's per-shot cooldown limits
                // repeat fire, and nothing fires during the 500 ms delay.
                if (input.IsButtonDown(Buttons.A, p.PlayerIndex, out ActingPlayer)
                    || input.IsButtonDown(Buttons.RightTrigger, p.PlayerIndex, out ActingPlayer))
                {
                    if (ControllingPlayerCanShoot)
                    {
                        DoAttack(p, EnemiesAndPlayers);
                    }
                }

                // Both sticks are added and the sum is clamped to length 1, so pushing both sticks
                // fully the same way is no faster than one.
                Vector2 thumbMovement = input.GetLeftThumbstick(p.PlayerIndex);
                thumbMovement += input.GetRightThumbstick(p.PlayerIndex);
                if (thumbMovement.Length() > 1.0f)
                {
                    thumbMovement.Normalize();
                }

                // Dead zone: input shorter than 0.3 counts as none, and a moving sniper is
                // stopped.
                if ((thumbMovement != Vector2.Zero)
                    && (thumbMovement.Length() > 0.3f))
                {
                    // Stick up is positive Y while screen Y grows downward, so Y is flipped before
                    // moving and before the angle is taken.
                    thumbMovement.Y *= -1.0f;
                    // Speed follows the squared tilt: a stick at length 0.5 gives 0.25, full tilt
                    // gives 1.
                    p.PlayerCharacter.VelocityFactor = thumbMovement.LengthSquared();
                    p.Move(thumbMovement);
                    // Pushing straight down gives (0,-1), which becomes (0,1) after the flip, and
                    // Atan2 returns π/2, the PiOver2 that players start with.
                    p.PlayerCharacter.FacingAngle = (float)Math.Atan2(thumbMovement.Y, thumbMovement.X);
                }
                else
                {
                    if (p.PlayerCharacter.CurrentCharacterState == Character.CharacterState.Moving)
                    {
                        p.Stop();
                    }
                }
            }
            else
            {
                base.GetMovementInput(p, input);
            }

        }

        public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);

            foreach(Player p in PlayerList)
            {
                if (!(p.PlayerCharacter is Sniper))
                {
                    foreach (Coin c in CoinList)
                    {
                        // Pickup radius 20, compared squared (400) to avoid a square root.
                        if ((p.PlayerCharacter.Position - c.Position).LengthSquared() < 20 * 20)
                        {
                            // Only the first thief to reach an uncollected coin scores, so the
                            // rumble, sound and score run once per coin.
                            if (!c.Collected)
                            {
                                // A light rumble for 200 ms. The timer carries the player index in
                                // Payload so TurnOffVibration knows which pad to stop.
                                GamePad.SetVibration(p.PlayerIndex, 0.15f, 0.15f);
                                Timer t = new Timer();
                                t.MillisecondsUntilExpire = 200;
                                t.Payload = p.PlayerIndex;
                                t.OnTimerExpired += TurnOffVibration;
                                t.Start();

                                Effects.CoinSound.Play();
                                p.PlayerCharacter.Score++;
                                Globals.CoinsStolen++;
                            }

                            // The coin is marked collected but stays in play until a sniper has
                            // seen it.
                            c.Collected = true;
                        }

                    }
                }
                else
                {
                    if (p.PlayerCharacter != null && p.PlayerCharacter.Tint == Color.Transparent)
                    {
                        p.PlayerCharacter.Tint = p.PlayerCharacter.PlayerColor;
                    }
                    foreach (Coin c in CoinList)
                    {
                        if ((p.PlayerCharacter.Position - c.Position).LengthSquared() < Globals.OptionSniperRadius * Globals.OptionSniperRadius)
                        {
                            // A collected coin's visibility timer starts once, the first time any
                            // sniper comes within the sniper radius. A running or expired timer is
                            // left alone.
                            if (!c.SniperVisibilityTimer.Running && !c.SniperVisibilityTimer.Expired && c.Collected)
                            {
                                c.SniperVisibilityTimer.Start();
                            }
                        }

                    }

                }
            }


            // Coins whose visibility timer has expired leave CoinList here and EnemiesAndPlayers
            // below.
            CoinList.RemoveAll(delegate(Coin c)
            {
                return c.CoinVisibilityTimerExpired;
            });

            EnemiesAndPlayers.RemoveAll(delegate(Character p)
            {
                return p is Coin &&
                    ((Coin)p).CoinVisibilityTimerExpired;
            });

        }

        protected override void DoAttack(Player p, List<Character> EnemiesAndPlayers)
        {
            if (p.PlayerCharacter is Sniper)
            {
                Sniper s = (Sniper)p.PlayerCharacter;

                // One shot per cooldown: firing clears the flag, and ShotTimer calls
                // ResetAttackStatus after ShotCooldown milliseconds.
                if (!s.CanAttackThisAnimationCycle)
                {
                    return;
                }

                Effects.GunSound.Play();
                // The shot is spent and the cooldown starts whether or not anyone is hit.
                s.ShotCount--;
                s.CanAttackThisAnimationCycle = false;
                s.ShotTimer = new Timer();
                s.ShotTimer.MillisecondsUntilExpire = s.ShotCooldown;
                s.ShotTimer.OnTimerExpired += s.ResetAttackStatus;
                s.ShotTimer.Start();
                //this is where the hit test happens
                Character victim = Character.FindOverlappingCharacter(s, EnemiesAndPlayers);
                if (victim != null)
                {
                        // Taking away a million hit points is far beyond the 1000 that BlackMage
                        // and BlueKnight set, so any hit on them is treated as lethal.
                        victim.HitPoints -= 1000000;
                        // Only hitting a player scores. Shooting an AI crowd member gives nothing.
                        if (!victim.IsNPC)
                        {
                            p.PlayerCharacter.Score++;
                        }

                }

            }
        }

        public void DoMarkPlayerAsSafe(Player p, List<Character> EnemiesAndPlayers)
        {
            // Toggles the mark on whatever the sniper overlaps, so a second press on the same
            // character clears it.
            Character victim = Character.FindOverlappingCharacter(p.PlayerCharacter, EnemiesAndPlayers);
            if (victim != null)
            {
                if (!victim.CharacterMarkedAsSafe)
                {
                    victim.CharacterMarkedAsSafe = true;
                }
                else
                {
                    victim.CharacterMarkedAsSafe = false;

                }
            }

        }

        void TurnOffVibration(Timer t)
        {
            // Payload was set to the PlayerIndex when the rumble started, so it is cast back to
            // that type.
            GamePad.SetVibration((PlayerIndex)(t.Payload), 0, 0);
        }


        protected override bool IsGameOver()
        {
            if (base.IsGameOver()) return true;
            // The round ends when every coin still listed is collected. Seen coins have already
            // left the list, so an empty list, including a round with no coins, ends the game.
            if (CoinList.Count(c => c.Collected == true) == CoinList.Count)
            {
                return true;
            }

            return false;
        }

        protected override void DrawScore(GameTime gameTime)
        {
            base.DrawScore(gameTime);

            this.ScreenManager.SpriteBatch.Begin();
            // Drawn in its own batch after the base score. font, camera and
            // CharacterScorePositions come from the base screen.
            DrawScoreSheet(ScreenManager.SpriteBatch, font, camera, PlayerList, CharacterScorePositions);
            this.ScreenManager.SpriteBatch.End();
        }

        // Draws the Catch A Thief post-game score sheet.
        internal static void DrawScoreSheet(SpriteBatch sb, SpriteFont font, Camera2D camera,
            List<Player> PlayerList, Vector2[] CharacterScorePositions)
        {
            // Static so the sheet can be drawn from elsewhere. The labels switch to Simplified
            // Chinese when Globals.Language is "schinese".
            string killsLabel = "kills: ";
            string coinsLabel = "coins stolen: ";
            string roundsPlayedLabel = "Rounds Played: ";
            string totalCoinsLabel = "Total Coins Stolen: ";
            string footnote = "Try switching teams and see who can steal more coins!";
            if (Globals.Language == "schinese")
            {
                killsLabel = "击杀：";
                coinsLabel = "偷取金币：";
                roundsPlayedLabel = "已进行回合：";
                totalCoinsLabel = "累计偷取金币：";
                footnote = "试着切换阵营， 看看谁能偷到更多金币！";
            }

            foreach (Player p in PlayerList)
            {
                // Each panel is found by the player's Slot, which must be a valid index into
                // CharacterScorePositions.
                Vector2 panelPosition = CharacterScorePositions[p.Slot];
                // Snipers show kills and thieves show coins, both read from Score, which DoAttack
                // and Update raise.
                string scoreText = (p.Team == Team.Sniper ? killsLabel : coinsLabel) + p.PlayerCharacter.Score.ToString();
                DrawPanelLine(sb, font, p.PlayerName, panelPosition, p.PlayerColor);
                DrawPanelLine(sb, font, scoreText, panelPosition + new Vector2(0, PanelLineSpacing(font)), p.PlayerColor);
            }

            // The totals block is centred and shifted by CenteredBlockOffset for the player count:
            // rounds 50 above, coins at the centre, footnote 100 below.
            Vector2 center = camera.ScreenCenter + CenteredBlockOffset(PlayerList.Count);
            string text = roundsPlayedLabel + Globals.RoundsPlayed.ToString();
            DrawCenteredShadowed(sb, font, text, center + new Vector2(0, -50), Color.LightBlue);
            text = totalCoinsLabel + Globals.CoinsStolen.ToString();
            DrawCenteredShadowed(sb, font, text, center, Color.LightBlue);
            text = footnote;
            DrawCenteredShadowed(sb, font, text, center + new Vector2(0, 100), Color.LightBlue);
        }
    }
}
