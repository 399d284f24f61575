using System;
using System.Collections.Generic;
using Steamworks;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace PlainSight
{
    /// <summary>
    /// Shared host of the network-only sniper modes (Assassin, Thief).
    /// The host rolls crowd appearances and team assignments and
    /// broadcasts them with the round; every player simulates locally.
    ///
    /// Every player is directly controlled - snipers aim and fire, the rest
    /// are disguised as crowd members.
    ///
    /// RoundStart.ModeData payload: byte[playerCount] of per-player sniper
    /// markers (255, or one of the 11 crowd blueprints for the rest), followed
    /// by the crowd's own byte types.
    /// </summary>
    abstract class OnlineSniperModeScreen : OnlineGameplayScreen
    {
        protected const byte SniperTypeMarker = 255;

        /// <summary>Per-player marker byte - 255 = sniper, 0-10 = blueprint</summary>
        protected byte[] DisguiseTypes;

        protected byte[] CrowdTypes;

        private bool LocalSniperMoving;
        private bool MouseSteering;
        private Timer FirstShotDelay;
        private bool LocalSniperCanShoot;

        /// <summary>Builds the disguised form a player takes on (mode-specific size/colour)</summary>
        protected abstract Character CreateDisguisedCharacter(byte type);

        private readonly MoveKeyFilter AimFilter = new MoveKeyFilter();

        public OnlineSniperModeScreen(List<Player> rosterPlayers)
            : base(rosterPlayers)
        {
            //An online sniper round has no statues or smoke
            ForceNoStatuesOrSmoke = true;
        }

        public override void LoadContent()
        {
            base.LoadContent();
            //Remote sniper shots
            NetworkManager.MessageReceived += OnSniperShotMessage;
        }

        public override void UnloadContent()
        {
            NetworkManager.MessageReceived -= OnSniperShotMessage;
            base.UnloadContent();
        }

        /// <summary>
        /// Host rolls every player's disguise + the crowd; clients split the
        /// host's roll from ModeData in the two sections FillRoundStartData wrote.
        /// </summary>
        protected void RollOrReadTypes(int hostNpcCount, int npcTypeRange)
        {
            if (NetworkManager.IsHost)
            {
                DisguiseTypes = new byte[PlayerList.Count];
                for (int i = 0; i < PlayerList.Count; i++)
                {
                    //Sniper slots keep 255
                    DisguiseTypes[i] = PlayerList[i].Team == Team.Sniper
                        ? SniperTypeMarker : (byte)Utility.Random.Next(Utility.CommonCrowdTypeCount);
                }

                CrowdTypes = new byte[hostNpcCount];
                for (int i = 0; i < CrowdTypes.Length; i++)
                {
                    CrowdTypes[i] = (byte)Utility.Random.Next(npcTypeRange);
                }
                return;
            }

            //Payload layout matches FillRoundStartData: one byte per player,
            //trailing crowd types. Safe on an empty payload.
            byte[] all = CurrentRoundData != null && CurrentRoundData.ModeData != null
                ? CurrentRoundData.ModeData : new byte[0];
            int n = Math.Min(PlayerList.Count, all.Length);
            DisguiseTypes = new byte[n];
            Array.Copy(all, 0, DisguiseTypes, 0, n);
            CrowdTypes = new byte[all.Length - n];
            Array.Copy(all, n, CrowdTypes, 0, CrowdTypes.Length);
        }

        protected override void FillRoundStartData(RoundStartData round)
        {
            byte[] payload = new byte[DisguiseTypes.Length + CrowdTypes.Length];
            Buffer.BlockCopy(DisguiseTypes, 0, payload, 0, DisguiseTypes.Length);
            Buffer.BlockCopy(CrowdTypes, 0, payload, DisguiseTypes.Length, CrowdTypes.Length);
            round.ModeData = payload;
        }

        protected void AddCrowdNpcs()
        {
            foreach (byte type in CrowdTypes)
            {
                Character npc = Utility.CreateCrowdCharacter(type);
                npc.Brain = new AI();
                npc.Position = Utility.GetRandomLocation(-600, -320, 600, 320);
                EnemiesAndPlayers.Add(npc);
            }
        }

        protected void AddPlayers()
        {
            for (int i = 0; i < PlayerList.Count; i++)
            {
                Player player = PlayerList[i];
                //DisguiseTypes is host ground truth; a mismatched payload
                //(sent/expected count drift) just shows a crowd member
                bool isSniper = i < DisguiseTypes.Length && DisguiseTypes[i] == SniperTypeMarker;
                player.Team = isSniper ? Team.Sniper : Team.PC;

                if (isSniper)
                {
                    Sniper s = new Sniper();
                    s.CharacterLight.Range = Globals.OptionSniperRadius * 3 / 2;
                    Globals.KryptonLightEngine.Lights.Add(s.CharacterLight);
                    s.Tint = player.PlayerColor;
                    s.PlayerColor = player.PlayerColor;
                    s.ShotCount = Globals.OptionThiefAssassinShotCount;
                    player.PlayerCharacter = s;
                }
                else
                {
                    player.PlayerCharacter = CreateDisguisedCharacter(
                        i < DisguiseTypes.Length ? DisguiseTypes[i] : (byte)0);
                }

                player.PlayerCharacter.IsNPC = false;
                player.PlayerCharacter.Position = Utility.GetRandomLocation(-600, -320, 600, 320);
                player.PlayerCharacter.FacingAngle = MathHelper.PiOver2;
                EnemiesAndPlayers.Add(player.PlayerCharacter);
            }
        }

        //Every player gets their own 500ms safety before firing
        protected override void OnRoundBuilt()
        {
            base.OnRoundBuilt();
            LocalSniperMoving = false;
            MouseSteering = false;
            LocalSniperCanShoot = false;
            FirstShotDelay = new Timer();
            FirstShotDelay.MillisecondsUntilExpire = 500;
            FirstShotDelay.OnTimerExpired += FirstShotDelay_OnTimerExpired;
            FirstShotDelay.Start();
        }

        private void FirstShotDelay_OnTimerExpired(Timer t)
        {
            if (t == FirstShotDelay)
            {
                LocalSniperCanShoot = true;
            }
        }

        /// <summary>
        /// The local player either aims/fires (sniper) or runs around
        /// (disguised).
        /// </summary>
        protected override void HandleGameplayInput(InputState input)
        {
            Player local = Session.LocalPlayer;
            if (local == null || local.PlayerCharacter == null)
            {
                return;
            }

            Sniper sniper = local.PlayerCharacter as Sniper;
            if (sniper != null)
            {
                HandleSniperInput(input, local, sniper);
            }
            else
            {
                HandleDisguisedInput(input, local);
            }
        }

        /// <summary>
        /// Sniper controls: a thumbstick aims 360 degrees, A/RightTrigger and
        /// a new left mouse click fire; the mouse aims too and takes over from
        /// keys and thumbsticks once it moves.
        /// </summary>
        private void HandleSniperInput(InputState input, Player local, Sniper sniper)
        {
            if (!sniper.Alive)
            {
                LocalSniperMoving = false;
                return;
            }

            HandleSniperSecondary(input, local, sniper);

            //--- 360 degree aim ----------------------------------------------
            Vector2 aim = Vector2.Zero;
            for (PlayerIndex i = PlayerIndex.One; i <= PlayerIndex.Eight; i++)
            {
                Vector2 stick = input.GetLeftThumbstick(i) + input.GetRightThumbstick(i);
                if (stick != Vector2.Zero)
                {
                    aim = stick;
                    break;
                }
            }
            if (aim.Length() > 1f)
            {
                aim.Normalize();
            }

            //WASD and arrow keys, filtered by MoveKeyFilter
            KeyboardState k = input.CurrentKeyboardStates[0];
            Vector2 keyAim = Vector2.Zero;
            MoveKeys move = AimFilter.Filter(
                k.IsKeyDown(Keys.W) || k.IsKeyDown(Keys.Up),
                k.IsKeyDown(Keys.S) || k.IsKeyDown(Keys.Down),
                k.IsKeyDown(Keys.A) || k.IsKeyDown(Keys.Left),
                k.IsKeyDown(Keys.D) || k.IsKeyDown(Keys.Right));
            if (move.Left)  keyAim.X -= 1;
            if (move.Right) keyAim.X += 1;
            if (move.Up)    keyAim.Y += 1;   //Screen Y is inverted
            if (move.Down)  keyAim.Y -= 1;
            if (keyAim != Vector2.Zero)
            {
                keyAim.Normalize();
                aim = keyAim;
            }

            //Moving the mouse takes over from the keys/thumbsticks; both then
            //hold the aim till the next input
            if (input.MouseDifference != Vector2.Zero)
            {
                MouseSteering = true;
            }
            if (aim != Vector2.Zero)
            {
                MouseSteering = false;
            }
            else if (MouseSteering)
            {
                aim = GetMouseAim(input, sniper);
            }

            if (aim != Vector2.Zero && aim.Length() > 0.3f)
            {
                aim.Y *= -1f;   //Local character physics use inverted Y
                sniper.VelocityFactor = aim.LengthSquared();
                sniper.Direction = aim;
                sniper.FacingAngle = (float)Math.Atan2(aim.Y, aim.X);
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
            bool fire = input.IsNewMouseLeftClick()
                || input.IsButtonDown(Buttons.A, null, out unused)
                || input.IsButtonDown(Buttons.RightTrigger, null, out unused);
            if (fire && LocalSniperCanShoot && sniper.CanAttackThisAnimationCycle && sniper.ShotCount > 0)
            {
                FireLocalShot(local, sniper);
            }
        }

        /// <summary>Mode-specific buttons on top of the normal sniper controls</summary>
        protected virtual void HandleSniperSecondary(InputState input, Player local, Sniper sniper) { }

        /// <summary>
        /// Disguised players move through the shared local movement input.
        /// </summary>
        protected virtual void HandleDisguisedInput(InputState input, Player local)
        {
            Character c = local.PlayerCharacter;
            if (!c.Alive)
            {
                return;
            }
            if (c.CurrentCharacterState != Character.CharacterState.Moving
                && c.CurrentCharacterState != Character.CharacterState.Stopped)
            {
                return;
            }
            ApplyLocalMovementInput(input, c);
        }

        /// <summary>
        /// Local sniper fired - resolve who got hit, tell the room, then
        /// play the shot here; every other machine replays it on arrival.
        /// </summary>
        private void FireLocalShot(Player local, Sniper sniper)
        {
            Character hit = Character.FindOverlappingCharacter(sniper, EnemiesAndPlayers);

            using (System.IO.MemoryStream stream = new System.IO.MemoryStream(16))
            using (System.IO.BinaryWriter writer = new System.IO.BinaryWriter(stream))
            {
                writer.Write(sniper.Position.X);
                writer.Write(sniper.Position.Y);
                writer.Write(hit == null ? NetGameSession.NoCharacter : (ushort)hit.NetworkId);
                NetworkManager.SendToAll(NetMessageType.SniperShot, stream.ToArray(), reliable: true);
            }

            ApplyShot(local, hit);
        }

        /// <summary>
        /// Shot relayed from the shooting machine
        /// </summary>
        private void OnSniperShotMessage(NetMessageType type, CSteamID sender, byte[] data)
        {
            if (type != NetMessageType.SniperShot || data.Length < 10
                || CurrentGamePlayState != GamePlayState.Playing)
            {
                return;
            }

            Player shooter = Session.FindPlayerBySteamId(sender);
            if (shooter == null || shooter == Session.LocalPlayer)
            {
                return;
            }

            Sniper sniper = shooter.PlayerCharacter as Sniper;
            if (sniper == null)
            {
                return;
            }

            using (System.IO.BinaryReader reader = new System.IO.BinaryReader(new System.IO.MemoryStream(data)))
            {
                Vector2 pos = new Vector2(reader.ReadSingle(), reader.ReadSingle());
                Character hit = Session.FindCharacter(reader.ReadUInt16());

                //The shooter's own shot always lands where their machine
                //drew it - trust the explicit position
                sniper.Position = pos;
                ApplyShot(shooter, hit);
            }
        }

        /// <summary>
        /// Run a sniper's shot: spend a round, start the cooldown and kill
        /// whatever was under the crosshair; hitting a player scores a point.
        /// </summary>
        private void ApplyShot(Player shooter, Character hit)
        {
            Sniper sniper = shooter.PlayerCharacter as Sniper;
            if (sniper == null || !sniper.Alive || sniper.ShotCount <= 0)
            {
                return;
            }

            Effects.GunSound.Play();

            //Every shot burns, hit or miss
            sniper.ShotCount--;
            sniper.CanAttackThisAnimationCycle = false;
            sniper.ShotTimer = new Timer();
            sniper.ShotTimer.MillisecondsUntilExpire = sniper.ShotCooldown;
            sniper.ShotTimer.OnTimerExpired += sniper.ResetAttackStatus;
            sniper.ShotTimer.Start();

            if (hit != null)
            {
                if (!hit.IsNPC)
                {
                    sniper.Score++;
                }
                hit.HitPoints -= 1000000;
            }
        }

        public override void Update(Microsoft.Xna.Framework.GameTime gameTime,
            bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);

            //A spent sniper turns grey; a cleared tint goes back to the
            //player's colour
            if (IsActive)
            {
                foreach (Player player in PlayerList)
                {
                    Sniper sniper = player.PlayerCharacter as Sniper;
                    if (sniper == null)
                    {
                        continue;
                    }
                    if (sniper.ShotCount <= 0)
                    {
                        sniper.Tint = Color.Gray;
                    }
                    else if (sniper.Tint == Color.Transparent)
                    {
                        sniper.Tint = sniper.PlayerColor;
                    }

                    //A sniper that was shot down leaves the world on every
                    //machine, not just the host
                    if (CurrentGamePlayState == GamePlayState.Playing
                        && sniper.Alive && sniper.HitPoints <= 0)
                    {
                        sniper.Alive = false;
                        sniper.CharacterSpeed = 0f;
                        Globals.KryptonLightEngine.Lights.Remove(sniper.CharacterLight);
                        EnemiesAndPlayers.Remove(sniper);
                    }
                }
            }
        }

        /// <summary>Remote snipers hold still - their shots move them</summary>
        protected override void PreCharacterUpdate(Character c)
        {
            Player local = Session.LocalPlayer;

            if (c is Sniper)
            {
                if (local == null || c != local.PlayerCharacter)
                {
                    if (c.CurrentCharacterState == Character.CharacterState.Moving)
                    {
                        c.CurrentCharacterState = Character.CharacterState.Stopped;
                    }
                }
            }

            base.PreCharacterUpdate(c);
        }

        /// <summary>The local sniper stops once aim input stops</summary>
        protected override void PostCharacterUpdate(Character c)
        {
            base.PostCharacterUpdate(c);

            Player local = Session.LocalPlayer;
            if (local != null && c == local.PlayerCharacter && c is Sniper && !LocalSniperMoving)
            {
                c.CurrentCharacterState = Character.CharacterState.Stopped;
            }
        }

        protected override void StopLocalCharacter()
        {
            base.StopLocalCharacter();
            LocalSniperMoving = false;
            MouseSteering = false;
        }

        /// <summary>Alive team size - snipers or disguised players</summary>
        protected int CountAlive(bool snipers)
        {
            int count = 0;
            foreach (Player player in PlayerList)
            {
                if (player.PlayerCharacter != null
                    && (player.PlayerCharacter is Sniper) == snipers
                    && player.PlayerCharacter.Alive)
                {
                    count++;
                }
            }
            return count;
        }

        //No host-decided winner slot rides the wire in these modes
        protected override int FindWinnerSlot()
        {
            return -1;
        }

        protected override void ApplyRoundOverResults()
        {
        }
    }
}
