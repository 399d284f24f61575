using System;
using System.Collections.Generic;
using Steamworks;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace PlainSight
{
    /// <summary>
    /// Online Death Race: everyone races toward the finish line, while every
    /// player also steers a sniper that kills any racer caught in its crosshair.
    ///
    /// Online design: the host rolls the AI racers' appearances and spawns the
    /// NPC racers; every player then possesses one of them at random (AI off).
    /// </summary>
    class OnlineDeathRaceScreen : OnlineGameplayScreen
    {
        private byte[] RacerTypes;   //Host-rolled appearance for every racer
        private bool   LocalSniperMoving;
        private bool   MouseSteering;

        //The player slot (0..7, -1 = nobody yet) whose racer first crosses the
        //finish line; read from the RoundOver winner byte on every machine
        private int RaceWinnerSlot = -1;

        private readonly MoveKeyFilter AimFilter = new MoveKeyFilter();

        public OnlineDeathRaceScreen(List<Player> rosterPlayers)
            : base(rosterPlayers)
        {
            CurrentGameMode = GameMode.DeathRace;
            ForceNoStatuesOrSmoke = true;
        }

        public override void LoadContent()
        {
            base.LoadContent();
            //Floor background with the finish line drawn on it
            LevelBackground = Globals.ContentManager.Load<Microsoft.Xna.Framework.Graphics.Texture2D>(@"images\floorwithfinishline");
            InstructionScreen = InstructionScreens.Plate(GameMode.DeathRace);
            NetworkManager.MessageReceived += OnShotMessage;
        }

        protected override void DrawInstructions()
        {
            DeathRaceGameplayScreen.DrawDeathRaceInstructions(ScreenManager.SpriteBatch);
        }

        public override void UnloadContent()
        {
            NetworkManager.MessageReceived -= OnShotMessage;
            base.UnloadContent();
        }

        protected override void BuildWorld()
        {
            ResetWorld();
            //There is no race timer
            CountdownTimer = int.MaxValue;
            RaceWinnerSlot = -1;
            LocalSniperMoving = false;
            MouseSteering = false;

            //Same appearance for everyone: host rolls, clients read it off the wire
            if (NetworkManager.IsHost)
            {
                RacerTypes = DeathRaceGameplayScreen.RollRacerTypes(
                    Globals.OptionDeathRaceNPCCount + NetworkManager.Players.Count);
            }
            else
            {
                RacerTypes = CurrentRoundData != null && CurrentRoundData.ModeData != null
                    ? CurrentRoundData.ModeData : new byte[0];
            }

            //Starting line with the finish line at x=540
            DeathRaceGameplayScreen.BuildWorld(camera, EnemiesAndPlayers, LevelLights,
                RacerTypes);

            //Host picks the racers, clients match them to the spawn points
            if (NetworkManager.IsHost)
            {
                //NPC racers first, then every player independently possesses
                //one at random
                HostPossessRandomRacers();
            }
            else
            {
                PossessFromRoundStart();
            }

            //A sniper for every player
            foreach (Player player in PlayerList)
            {
                player.DeathRaceSniper = DeathRaceGameplayScreen.CreateSniperFor(player, camera);
                EnemiesAndPlayers.Add(player.DeathRaceSniper);
            }
        }

        protected override void FillRoundStartData(RoundStartData round)
        {
            round.ModeData = RacerTypes;
        }

        protected override void OnRoundBuilt()
        {
            foreach (Player player in PlayerList)
            {
                Session.RegisterExtra(player.DeathRaceSniper, player == Session.LocalPlayer);
            }
        }

        private void Possess(Player p, Character c)
        {
            p.PlayerCharacter = c;
            c.IsNPC = false;
            c.Brain = null;
            p.TargetCharacter = null;
        }

        /// <summary>
        /// Host: possess a distinct random NPC racer for every player
        /// </summary>
        private void HostPossessRandomRacers()
        {
            foreach (Player player in PlayerList)
            {
                var pool = new List<Character>();
                foreach (Character g in EnemiesAndPlayers)
                {
                    if (g.IsNPC)
                    {
                        pool.Add(g);
                    }
                }
                if (pool.Count > 0)
                {
                    Possess(player, pool[Utility.Random.Next(pool.Count)]);
                }
            }
        }

        /// <summary>
        /// Client: possess the racer nearest each player's spawn point
        /// </summary>
        private void PossessFromRoundStart()
        {
            if (CurrentRoundData == null)
            {
                return;
            }

            for (int slot = 0; slot < PlayerList.Count && slot < CurrentRoundData.PlayerSpawns.Count; slot++)
            {
                Microsoft.Xna.Framework.Vector2 spawn = CurrentRoundData.PlayerSpawns[slot];

                Character closest = null;
                float best = float.MaxValue;
                foreach (Character c in EnemiesAndPlayers)
                {
                    if (!c.IsNPC)
                    {
                        //Only free NPC racers
                        continue;
                    }
                    float d = (c.Position - spawn).LengthSquared();
                    if (d < best)
                    {
                        best = d;
                        closest = c;
                    }
                }

                if (closest != null)
                {
                    Possess(PlayerList[slot], closest);
                }
            }
        }

        /// <summary>
        /// Local racer runs with the keyboard/buttons; the sniper aims with the
        /// thumbsticks, arrow keys and mouse.
        /// </summary>
        protected override void HandleGameplayInput(InputState input)
        {
            Player local = Session.LocalPlayer;
            if (local == null || local.PlayerCharacter == null)
            {
                return;
            }

            //Racer (D slow pace, W full pace)
            Character c = local.PlayerCharacter;
            if (c.Alive)
            {
                PlayerIndex unused;
                if (input.IsButtonDown(Buttons.A, null, out unused) || input.IsKeyDown(Keys.D, null, out unused))
                {
                    //Slow pace
                    c.VelocityFactor = DeathRaceGameplayScreen.WalkSpeed;
                    c.CurrentAnimation.FPS = 10;
                    local.Move(new Microsoft.Xna.Framework.Vector2(1, 0));
                    c.FacingAngle = 0;
                }
                else if (input.IsKeyDown(Keys.W, null, out unused) || input.IsButtonDown(Buttons.Y, null, out unused))
                {
                    //Full pace
                    c.VelocityFactor = DeathRaceGameplayScreen.RunSpeed;
                    c.CurrentAnimation.FPS = 20;
                    local.Move(new Microsoft.Xna.Framework.Vector2(1, 0));
                    c.FacingAngle = 0;
                }
                else if (c.CurrentCharacterState == Character.CharacterState.Moving)
                {
                    local.Stop();
                }
            }

            HandleSniperInput(input, local, c);
        }

        /// <summary>
        /// Sniper controls: thumbsticks + arrow keys aim 360,
        /// shoulder buttons, triggers and the left mouse button fire.
        /// </summary>
        private void HandleSniperInput(InputState input, Player local, Character racer)
        {
            Sniper sniper = local.DeathRaceSniper;
            if (sniper == null || !racer.Alive)
            {
                LocalSniperMoving = false;
                return;
            }

            //--- 360 degree aim ----------------------------------------------
            Microsoft.Xna.Framework.Vector2 aim = Microsoft.Xna.Framework.Vector2.Zero;
            for (PlayerIndex i = PlayerIndex.One; i <= PlayerIndex.Eight; i++)
            {
                Microsoft.Xna.Framework.Vector2 stick = input.GetLeftThumbstick(i) + input.GetRightThumbstick(i);
                if (stick != Microsoft.Xna.Framework.Vector2.Zero)
                {
                    aim = stick;
                    break;
                }
            }
            if (aim.Length() > 1)
            {
                aim.Normalize();
            }

            //Arrow keys, filtered by MoveKeyFilter
            KeyboardState k = input.CurrentKeyboardStates[0];
            Microsoft.Xna.Framework.Vector2 keyAim = Microsoft.Xna.Framework.Vector2.Zero;
            MoveKeys move = AimFilter.Filter(
                k.IsKeyDown(Keys.Up),
                k.IsKeyDown(Keys.Down),
                k.IsKeyDown(Keys.Left),
                k.IsKeyDown(Keys.Right));
            if (move.Left)  keyAim.X -= 1;
            if (move.Right) keyAim.X += 1;
            if (move.Up)    keyAim.Y += 1;   //Screen Y is inverted
            if (move.Down)  keyAim.Y -= 1;
            if (keyAim != Microsoft.Xna.Framework.Vector2.Zero)
            {
                keyAim.Normalize();
                aim = keyAim;
            }

            //Moving the mouse takes over from the keys/thumbsticks; both then
            //hold the aim till the next input
            if (input.MouseDifference != Microsoft.Xna.Framework.Vector2.Zero)
            {
                MouseSteering = true;
            }
            if (aim != Microsoft.Xna.Framework.Vector2.Zero)
            {
                MouseSteering = false;
            }
            else if (MouseSteering)
            {
                aim = GetMouseAim(input, sniper);
            }

            if (aim != Microsoft.Xna.Framework.Vector2.Zero && aim.Length() > 0.3f)
            {
                aim.Y *= -1f;   //Local character physics use inverted Y
                sniper.VelocityFactor = aim.LengthSquared();
                sniper.Direction = aim;
                sniper.CurrentCharacterState = Character.CharacterState.Moving;
                LocalSniperMoving = true;
            }
            else
            {
                if (sniper.CurrentCharacterState == Character.CharacterState.Moving)
                {
                    sniper.CurrentCharacterState = Character.CharacterState.Stopped;
                }
                LocalSniperMoving = false;
            }

            //--- Fire ---------------------------------------------------------
            PlayerIndex unused;
            bool fire = input.IsButtonDown(Buttons.RightShoulder, null, out unused)
                || input.IsButtonDown(Buttons.LeftShoulder, null, out unused)
                || input.IsButtonDown(Buttons.LeftTrigger, null, out unused)
                || input.IsButtonDown(Buttons.RightTrigger, null, out unused)
                || input.CurrentMouseState.LeftButton == ButtonState.Pressed;
            if (fire && sniper.CanAttackThisAnimationCycle)
            {
                FireLocalShot(local, sniper);
            }
        }

        /// <summary>
        /// Local shooter: resolve who is caught in the crosshair, send the
        /// shot to everyone, then play it locally.
        /// </summary>
        private void FireLocalShot(Player local, Sniper sniper)
        {
            //Any racer caught in the crosshair dies; shots otherwise do nothing
            Character victim = Character.FindOverlappingCharacter(sniper, EnemiesAndPlayers);

            using (System.IO.MemoryStream stream = new System.IO.MemoryStream(16))
            using (System.IO.BinaryWriter writer = new System.IO.BinaryWriter(stream))
            {
                writer.Write(sniper.Position.X);
                writer.Write(sniper.Position.Y);
                writer.Write(victim == null ? NetGameSession.NoCharacter : (ushort)victim.NetworkId);
                NetworkManager.SendToAll(NetMessageType.DeathRaceShot, stream.ToArray(), reliable: true);
            }

            ApplyShot(local, victim);
        }

        private void OnShotMessage(NetMessageType type, CSteamID sender, byte[] data)
        {
            if (type != NetMessageType.DeathRaceShot || data.Length < 10
                || CurrentGamePlayState != GamePlayState.Playing)
            {
                return;
            }

            Player shooter = Session.FindPlayerBySteamId(sender);
            if (shooter == null || shooter == Session.LocalPlayer)
            {
                return;
            }

            using (System.IO.BinaryReader reader = new System.IO.BinaryReader(new System.IO.MemoryStream(data)))
            {
                Microsoft.Xna.Framework.Vector2 pos = new Microsoft.Xna.Framework.Vector2(
                    reader.ReadSingle(), reader.ReadSingle());
                Character victim = Session.FindCharacter(reader.ReadUInt16());

                if (shooter.DeathRaceSniper != null)
                {
                    shooter.DeathRaceSniper.Position = pos;
                }

                ApplyShot(shooter, victim);
            }
        }

        /// <summary>
        /// Play the shot and, if someone was caught in the crosshair, kill them
        /// outright (sniper one-shots any racer in this mode).
        /// </summary>
        private void ApplyShot(Player shooter, Character victim)
        {
            Sniper sniper = shooter.DeathRaceSniper;
            if (sniper == null)
            {
                return;
            }

            Effects.GunSound.Play();

            if (victim != null)
            {
                //One-shot kill
                victim.HitPoints -= 100000;

                //A player whose racer is shot loses their sniper
                foreach (Player p in PlayerList)
                {
                    if (victim == p.PlayerCharacter)
                    {
                        RemoveSniper(p);
                    }
                }
            }

            if (shooter.DeathRaceSniper == null)
            {
                return;
            }

            //Cooldown between every shot, then pack up after the last round
            sniper.CanAttackThisAnimationCycle = false;
            sniper.ShotCount--;
            sniper.ShotTimer = new Timer();
            sniper.ShotTimer.MillisecondsUntilExpire = sniper.ShotCooldown;
            sniper.ShotTimer.OnTimerExpired += sniper.ResetAttackStatus;
            sniper.ShotTimer.Start();

            if (sniper.ShotCount == 0)
            {
                RemoveSniper(shooter);
            }
        }

        //Take a player's sniper out of the world
        private void RemoveSniper(Player p)
        {
            if (p.DeathRaceSniper == null)
            {
                return;
            }
            EnemiesAndPlayers.Remove(p.DeathRaceSniper);
            p.DeathRaceSniper = null;
            if (p == Session.LocalPlayer)
            {
                LocalSniperMoving = false;
            }
        }

        public override void Update(Microsoft.Xna.Framework.GameTime gameTime,
            bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            //Players whose racer died lose their sniper too
            base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);
            if (!IsActive || CurrentGamePlayState != GamePlayState.Playing)
            {
                return;
            }
            foreach (Player p in PlayerList)
            {
                if (p.DeathRaceSniper != null && p.PlayerCharacter != null
                    && p.PlayerCharacter.HitPoints <= 0)
                {
                    RemoveSniper(p);
                }
            }
        }

        /// <summary>
        /// Remote snipers hold still until their shots move them; possessed
        /// remote racers animate at the pace they run.
        /// </summary>
        protected override void PreCharacterUpdate(Character c)
        {
            Player local = Session.LocalPlayer;

            if (c is Sniper)
            {
                if (local == null || c != local.DeathRaceSniper)
                {
                    if (c.CurrentCharacterState == Character.CharacterState.Moving)
                    {
                        c.CurrentCharacterState = Character.CharacterState.Stopped;
                    }
                }
            }

            if (!(c is Sniper) && c.Brain == null)
            {
                if (local == null || c != local.PlayerCharacter)
                {
                    if (c.CurrentCharacterState == Character.CharacterState.Moving && c.CurrentAnimation != null)
                    {
                        c.CurrentAnimation.FPS = c.VelocityFactor > 0.8f ? 20 : 10;
                    }
                }
            }

            base.PreCharacterUpdate(c);
        }

        protected override void PostCharacterUpdate(Character c)
        {
            base.PostCharacterUpdate(c);

            if (Session.LocalPlayer != null && c == Session.LocalPlayer.DeathRaceSniper
                && !LocalSniperMoving)
            {
                c.CurrentCharacterState = Character.CharacterState.Stopped;
            }
        }

        protected override void StopLocalCharacter()
        {
            base.StopLocalCharacter();
            LocalSniperMoving = false;
            MouseSteering = false;

            //A killed/freed sniper must not keep sliding on frozen world input
            Player local = Session.LocalPlayer;
            if (local != null && local.DeathRaceSniper != null
                && local.DeathRaceSniper.CurrentCharacterState == Character.CharacterState.Moving)
            {
                local.DeathRaceSniper.CurrentCharacterState = Character.CharacterState.Stopped;
            }
        }

        /// <summary>
        /// Host: the whole crowd heads for the finish line (x=540);
        /// the round ends the moment any racer reaches it
        /// </summary>
        protected override bool HostEvaluateRoundOver()
        {
            RaceWinnerSlot = -1;
            bool anyRacerAlive = false;

            for (int i = 0; i < PlayerList.Count; i++)
            {
                Player p = PlayerList[i];
                if (p.PlayerCharacter.Position.X >= 540f)
                {
                    RaceWinnerSlot = i;
                    p.DeathRaceWins++;
                    return true;
                }
                if (p.PlayerCharacter.Alive)
                {
                    anyRacerAlive = true;
                }
            }

            if (!anyRacerAlive)
            {
                //Everyone was hunted down: the round ends with no winner
                return true;
            }

            //NPC racers also cross the line
            foreach (Character c in EnemiesAndPlayers)
            {
                if (!(c is Sniper) && c.Position.X >= 540f)
                {
                    return true;
                }
            }
            return false;
        }

        protected override int FindWinnerSlot()
        {
            return RaceWinnerSlot;
        }

        protected override void ApplyRoundOverResults()
        {
            RaceWinnerSlot = RemoteWinnerSlot;
            if (RaceWinnerSlot >= 0 && RaceWinnerSlot < PlayerList.Count)
            {
                PlayerList[RaceWinnerSlot].DeathRaceWins++;
            }
        }

        //No clock in race modes
        protected override void DrawClock()
        {
        }

        protected override void DrawScore(Microsoft.Xna.Framework.GameTime gameTime)
        {
            Microsoft.Xna.Framework.PlayerIndex? winnerIndex = RaceWinnerSlot >= 0 && RaceWinnerSlot < PlayerList.Count
                ? (Microsoft.Xna.Framework.PlayerIndex?)PlayerList[RaceWinnerSlot].PlayerIndex : null;

            ScreenManager.SpriteBatch.Begin();
            DrawScorePrompts(gameTime);
            DeathRaceGameplayScreen.DrawScoreSheet(ScreenManager.SpriteBatch, font, camera,
                PlayerList, winnerIndex, CharacterScorePositions);
            ScreenManager.SpriteBatch.End();
        }
    }
}
