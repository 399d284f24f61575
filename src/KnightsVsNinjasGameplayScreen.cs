/*
 * Runs the Knights vs Ninjas round, in which knights guard a king, queen and princess against
 * ninjas. BuildWorld lays out a grid of knights, ninjas and the three royals, all as NPCs, and
 * returns the royals through out parameters. InitializeGame stores them in fields and hands each
 * human player a random NPC of their team. HandleInput turns an A press into an attack, OnHit
 * decides stuns and kills, and IsGameOver checks the time, the royals and the human ninjas to pick
 * a winning side. The royal fields are read by IsGameOver and DrawScore, so InitializeGame must
 * run before either.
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
using System.Xml.Serialization;


namespace PlainSight
{
    /// <summary>
    /// The royal fields are null until InitializeGame calls BuildWorld.
    /// </summary>
    class KnightsVsNinjasGameplayScreen : GamePlayScreen
    {
        King king;
        Queen queen;
        Princess princess;

        public KnightsVsNinjasGameplayScreen(List<Player> ActivePlayers)
            : base (ActivePlayers)
        {
            // Sets the mode before LoadContent, which picks the instruction plate for this mode.
            CurrentGameMode = GameMode.KnightsVsNinjas;
        }

        public override void LoadContent()
        {
            base.LoadContent();
            LevelBackground = Globals.ContentManager.Load<Texture2D>(@"images\floor");
            InstructionScreen = InstructionScreens.Plate(GameMode.KnightsVsNinjas);
        }

        // Knights' orders in green on the left, Ninjas' in red on the
        // right; each column's last order ends on the attack glyph.
        protected override void DrawInstructions()
        {
            // Draws straight onto the screen's SpriteBatch, using the same static drawing that can
            // be called with any batch.
            DrawKnightsVsNinjasInstructions(ScreenManager.SpriteBatch);
        }

        /// <summary>
        /// Column X positions, the heading Y and the row spacing, all in screen pixels.
        /// </summary>
        private const float KnightColumnX = 111f;
        private const float NinjaColumnX = 809f;
        private const float OrdersY = 266f;
        private const float OrderSpacing = 72f;

        internal static void DrawKnightsVsNinjasInstructions(SpriteBatch sb)
        {
            SpriteFont font = Globals.InstructionFont;

            string knightsHeading = "Knights:";
            string ninjasHeading = "Ninjas:";
            string[] knightOrder = { "Protect the royalty", "Kill the Ninjas" };
            string[] ninjaOrder = { "Kill the royalty", "Stun the Knights" };
            if (Globals.Language == "schinese")
            {
                knightsHeading = "骑士：";
                ninjasHeading = "忍者：";
                knightOrder = new[] { "保护王室", "击杀忍者" };
                ninjaOrder   = new[] { "刺杀王室", "击晕骑士" };
            }

            // Both columns use one attack glyph: the left mouse button with keyboard input, or
            // gamepad A otherwise.
            Texture2D attack = ButtonGlyphs.UsingKeyboard
                ? ButtonGlyphs.MouseLeft
                : ButtonGlyphs.Get(Buttons.A);

            DrawColumn(sb, font, knightsHeading, knightOrder, attack, KnightColumnX, Color.Lime);
            DrawColumn(sb, font, ninjasHeading, ninjaOrder, attack, NinjaColumnX, Color.Red);
        }

        private static void DrawColumn(SpriteBatch sb, SpriteFont font, string heading,
            string[] orders, Texture2D attack, float x, Color color)
        {
            PromptBar.DrawLabel(sb, font, heading, new Vector2(x, OrdersY), color);
            for (int i = 0; i < orders.Length; i++)
            {
                // Rows sit one spacing below each other under the heading. With two orders they
                // land at 266 + 72 = 338 and 266 + 144 = 410.
                float y = OrdersY + (i + 1) * OrderSpacing;
                if (i == orders.Length - 1)
                    InstructionLayout.DrawSentenceLeft(sb, font, orders[i], attack, null, x, y, color);
                else
                    PromptBar.DrawLabel(sb, font, orders[i], new Vector2(x, y), color);
            }
        }

        /// <summary>
        /// The out parameters are set to null first. In the grid they are always replaced, because
        /// the points (640,72), (384,72) and (896,72) are all visited.
        /// </summary>
        internal static void BuildWorld(Camera2D camera, List<Character> world,
            List<Light2D> levelLights, out King king, out Queen queen, out Princess princess)
        {
            king = null;
            queen = null;
            princess = null;

            // Add fighters
            for (int y = 360-288; y < 360+360; y += 72)
            {
                // Screen rows y = 72, 144, …, 648 (step 72) and columns x = 128, 384, 640, 896,
                // 1152 (step 256).
                for (int x = 640 - 512; x < 640 + 640; x += 256)
                {
                    // Skipping rows 360 and 432 leaves a gap between the two sides.
                    if (y == 360 || y == 432)   // Rows 360 and 432 stay empty
                        continue;
                    Character C;
                    // Rows 504, 576 and 648 hold ninjas, 15 in all. Rows 72–288 hold blue knights,
                    // except the three royal spots in row 72, which leaves 17 knights.
                    if (y > 360 + 140)
                    {
                        C = new Ninja();
                        C.CharacterSpeed = Globals.OptionNinjaSpeed;
                    }
                    else
                    {
                        C = new BlueKnight();
                        C.CharacterSpeed = Globals.OptionKnightSpeed;
                    }
                    C.Position = new Vector2(x, y);
                    C.Position = camera.ConvertScreenToWorld(C.Position);
                    // In row 72 a royal replaces the knight just built, so that knight's speed and
                    // position are dropped. The queen is then shifted 200 world units right and
                    // the princess 200 left, toward the king in the middle.
                    if (y == 72 && x == 640)
                    {
                        C = new King();
                        C.Position = new Vector2(x, y);
                        C.Position = camera.ConvertScreenToWorld(C.Position);
                        C.CharacterSpeed = Globals.OptionKingSpeed;
                        king = (King)C;
                    }

                    if (y == 72 && x == 640 - 256)
                    {
                        C = new Queen();
                        C.Position = new Vector2(x, y);
                        C.Position = camera.ConvertScreenToWorld(C.Position);
                        C.Position = C.Position + new Vector2(200f, 0f);
                        C.CharacterSpeed = Globals.OptionQueenSpeed;
                        queen = (Queen)C;
                    }

                    if (y == 72 && x == 640 + 256)
                    {
                        C = new Princess();
                        C.Position = new Vector2(x, y);
                        C.Position = camera.ConvertScreenToWorld(C.Position);
                        C.Position = C.Position + new Vector2(-200f, 0f);
                        C.CharacterSpeed = Globals.OptionPrincessSpeed;
                        princess = (Princess)C;
                    }
                    // Every fighter, royal or not, faces π/2, gets KnightsVsNinjasAI and starts as
                    // an NPC until InitializeGame takes some over.
                    C.FacingAngle = (float)Math.PI / 2;
                    C.Brain = new KnightsVsNinjasAI();
                    C.IsNPC = true;
                    world.Add(C);
                }
            }

            // Lights for Knights vs Ninjas
            // Add lights to level and simulations
            for (int i = 0; i < 5; i++)
            {
                // Five white point lights at fixed screen points, each with its own texture. Each
                // goes into the level's list and into the Krypton engine.
                Light2D newLight = new Light2D();
                Texture2D lightTexture = LightTextureBuilder.CreatePointLight(Globals.GraphicsDevice, 250);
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
 
        protected override void InitializeGame()
        {
            base.InitializeGame();

            // Create the attackers and defenders
            BuildWorld(camera, EnemiesAndPlayers, LevelLights,
                out king, out queen, out princess);

            // Re-assign players to characters that they will control
            foreach (Player p in PlayerList)
            {
                // The list is shuffled before each search, so each human ninja takes a random NPC
                // ninja. Clearing IsNPC keeps later players from picking the same one.
                if (p.Team == Team.Ninja)
                {
                    EnemiesAndPlayers = Utility.ShuffleList(EnemiesAndPlayers);
                    for (int i = 0; i < EnemiesAndPlayers.Count; i++)
                    {
                        // Find an unassigned ninja
                        if (EnemiesAndPlayers[i] is Ninja && EnemiesAndPlayers[i].IsNPC == true)
                        {
                            p.PlayerCharacter = EnemiesAndPlayers[i];
                            p.PlayerCharacter.IsNPC = false;
                            p.PlayerCharacter.Brain = null;
                            break;
                        }
                    }
                }

                if (p.Team == Team.Knight)
                {
                    // Human knights take a random NPC BlueKnight, but never one whose rounded
                    // world X is exactly -512 or 512. Royals are skipped because they are not
                    // BlueKnight.
                    EnemiesAndPlayers = Utility.ShuffleList(EnemiesAndPlayers);
                    for (int i = 0; i < EnemiesAndPlayers.Count; i++)
                    {
                        // Find unassigned non-princess and not a guardian character
                        if (EnemiesAndPlayers[i] is BlueKnight && (int)Math.Round(EnemiesAndPlayers[i].Position.X) != -512 && (int)Math.Round(EnemiesAndPlayers[i].Position.X) != 512 && EnemiesAndPlayers[i].IsNPC == true)
                        {
                            p.PlayerCharacter = EnemiesAndPlayers[i];
                            p.PlayerCharacter.Brain = null;
                            p.PlayerCharacter.IsNPC = false;
                            break;
                        }
                    }
                }
            }
        }

        public override void HandleInput(InputState input)
        {
            // The attack state is set before base.HandleInput runs, and only from Moving or
            // Stopped, so a stunned or already attacking character ignores A. IsNewButtonPress
            // fires once per press, not while A is held.
            if (CurrentGamePlayState == GamePlayState.Playing)
            {
                foreach (Player p in PlayerList)
                {
                    if (p.PlayerCharacter.CurrentCharacterState == Character.CharacterState.Moving ||
                        p.PlayerCharacter.CurrentCharacterState == Character.CharacterState.Stopped)
                    {
                        if (input.IsNewButtonPress(Buttons.A, p.PlayerIndex, out ActingPlayer))
                        {
                            p.PlayerCharacter.CurrentCharacterState = Character.CharacterState.Attacking;
                        }
                    }
                }
            }
            base.HandleInput(input);
        }

        internal static bool CountsTowardKvNStat(List<Player> players)
        {
            // Only the classic 2v2 at four human players.
            if (players.Count != 4) { return false; }
            // Exactly four players split two and two. For example, three knights and one ninja
            // returns false, and so does any count other than four.
            int knights = 0, ninjas = 0;
            foreach (Player p in players)
            {
                if (p.Team == Team.Knight) { knights++; }
                if (p.Team == Team.Ninja) { ninjas++; }
            }
            return knights == 2 && ninjas == 2;
        }

        protected override bool IsGameOver()
        {
            // Check if the game's countdown to sudden death has run out
            if (CountdownTimer < 0)
            {
                // Running out of time is a knights' win, which adds to Globals.KnightScore and to
                // the stat when the line-up qualifies.
                if (CountsTowardKvNStat(PlayerList))
                    SteamManager.RegisterKvNWin(true);
                Globals.KnightScore++;
                return true;
            }

            // Check if all royalty is killed
            if (king.Alive == false && queen.Alive == false && princess.Alive == false)
            {
                // All three royals dead is a ninjas' win. The time check runs first, so it takes
                // priority.
                if (CountsTowardKvNStat(PlayerList))
                    SteamManager.RegisterKvNWin(false);
                Globals.NinjaScore++;
                return true;
            }

            // Check if all ninjas are dead
            int LivingNinjaCount = 0;
            // Only human-controlled characters are counted. If no human ninja is alive while a
            // human knight is, the knights win. With no human ninjas in PlayerList the count is
            // zero from the start. When both counts are zero the round goes on.
            int LivingKnightCount = 0;
            foreach (Player p in PlayerList)
            {
                if (p.PlayerCharacter is Ninja && p.PlayerCharacter.Alive == true)
                    LivingNinjaCount++;
                if (p.PlayerCharacter is BlueKnight && p.PlayerCharacter.Alive == true)
                    LivingKnightCount++;
            }
            if (LivingNinjaCount == 0 && LivingKnightCount > 0)
            {
                if (CountsTowardKvNStat(PlayerList))
                    SteamManager.RegisterKvNWin(true);
                Globals.KnightScore++;
                return true;
            }

            return false;
        }

        protected override void OnHit(Character Attacker, Character Victim)
        {
            // A ninja hitting a knight only stuns it and never kills it.
            if (Attacker is Ninja && Victim is BlueKnight)
            {
                Effects.StunSound.Play();
                Victim.CurrentCharacterState = Character.CharacterState.IsStunning;
            }

            if (Attacker is Ninja)
            {
                // A ninja hitting any royal kills it by removing 1000000 hit points and scores a
                // point for the attacker.
                if (Victim is Queen || Victim is King || Victim is Princess)
                {
                    Effects.StunSound.Play();
                    Effects.KillSound.Play();
                    Attacker.Score++;
                    Victim.HitPoints = Victim.HitPoints - 1000000;
                }
            }
            if (Attacker is BlueKnight && Victim is Ninja)
            {
                // Knights only stun NPC ninjas. A human ninja is killed outright, and the attacker
                // scores.
                if (Victim.IsNPC == true)
                {
                    Effects.SwordHit.Play();
                    Victim.CurrentCharacterState = Character.CharacterState.IsStunning;
                }
                else
                {
                    Effects.SwordHit.Play();
                    Effects.KillSound.Play();
                    Attacker.Score++;
                    Victim.HitPoints = Victim.HitPoints - 1000000;
                }
            }
        }

        /// <summary>
        /// The winning side's banner is centred 100 px above the screen centre, and the running
        /// team totals are centred 50 and 100 px below it.
        /// </summary>
        internal static void DrawScoreSheet(SpriteBatch spriteBatch, SpriteFont font, Camera2D camera, bool knightsWin)
        {
            string KnightsWin = "Knights win!";
            string NinjasWin = "Ninjas win!";
            string KnightScoreString = "Knights: ";
            string NinjaScoreString = "Ninjas: ";
            if (Globals.Language == "schinese") { KnightsWin = "骑士获胜！"; NinjasWin = "忍者获胜！"; KnightScoreString = "骑士："; NinjaScoreString = "忍者："; }

            if (knightsWin)
                spriteBatch.DrawString(font, KnightsWin, camera.ScreenCenter + new Vector2(-1f * font.MeasureString(KnightsWin).X / 2f, -100f), Color.Yellow);
            else
                spriteBatch.DrawString(font, NinjasWin, camera.ScreenCenter + new Vector2(-1f * font.MeasureString(NinjasWin).X / 2f, -100f), Color.Yellow);

            spriteBatch.DrawString(font, KnightScoreString + Globals.KnightScore, camera.ScreenCenter + new Vector2(-1f * font.MeasureString(KnightScoreString + Globals.KnightScore).X / 2f, 50f), Color.LightBlue);
            spriteBatch.DrawString(font, NinjaScoreString + Globals.NinjaScore, camera.ScreenCenter + new Vector2(-1f * font.MeasureString(NinjaScoreString + Globals.NinjaScore).X / 2f, 100f), Color.LightBlue);
        }

        protected override void DrawScore(GameTime gameTime)
        {
            base.DrawScore(gameTime);
            ScreenManager.SpriteBatch.Begin();
            // The knights count as winners whenever at least one royal is still alive. That
            // includes a round ended by time or by the human ninjas falling.
            DrawScoreSheet(ScreenManager.SpriteBatch, font, camera, king.Alive || princess.Alive || queen.Alive);
            ScreenManager.SpriteBatch.End();
        }
    }
}
