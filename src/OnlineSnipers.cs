/*
 * Runs two online sniper-mode rounds, Catch-a-Thief and Assassin, on top of a shared base screen.
 * Each screen subscribes to NetworkManager.MessageReceived in LoadContent and unsubscribes in
 * UnloadContent, fills the world in BuildWorld, and lets the host end the round through
 * HostEvaluateRoundOver. A local action is sent to every peer first and then applied through the
 * same Apply method that handles the remote message. Incoming messages from the local player are
 * ignored, so each change is applied once per machine. Character ids travel as a little-endian
 * ushort and are read back as data[0] | data[1] << 8.
 */
using System.Collections.Generic;
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Input;
using Steamworks;

namespace PlainSight
{
    /// <summary>
    /// Online Catch-a-Thief round: disguised players collect coins while a sniper hunts them through the crowd.
    /// </summary>
    internal class OnlineCatchAThiefScreen : OnlineSniperModeScreen
    {
        /// <summary>
        /// Every coin here is also in EnemiesAndPlayers, so Update removes expired coins from both
        /// lists.
        /// </summary>
        private List<Coin> CoinList = new List<Coin>();

        public OnlineCatchAThiefScreen(List<Player> rosterPlayers) : base(rosterPlayers)
        {
            CurrentGameMode = GameMode.CatchAThief;
        }

        public override void LoadContent()
        {
            base.LoadContent();
            Effects.CoinSound = Globals.ContentManager.Load<SoundEffect>(@"sounds\coin");
            InstructionScreen = InstructionScreens.Plate(GameMode.CatchAThief);
            // Must be paired with the removal in UnloadContent, or the handler would keep running
            // after this screen is gone.
            NetworkManager.MessageReceived += OnThiefMessage;
        }

        protected override void DrawInstructions()
        {
            CatchAThiefGameplayScreen.DrawCatchAThiefInstructions(ScreenManager.SpriteBatch);
        }

        public override void UnloadContent()
        {
            NetworkManager.MessageReceived -= OnThiefMessage;
            base.UnloadContent();
        }

        /// <summary>
        /// The host uses the configured coin count; clients derive it from the host's round data.
        /// </summary>
        protected override void BuildWorld()
        {
            ResetWorld();
            Globals.RoundsPlayed++;
            // Runs before the coin count is worked out because the client path below reads
            // CrowdTypes.Length.
            RollOrReadTypes(Globals.OptionThiefNPCCount, Utility.RoyalCrowdTypeCount);
            // A client infers coins from the NPC total, e.g. NpcCount 25 with 20 crowd types gives
            // 5 coins. With no round data it builds no coins.
            int coins = NetworkManager.IsHost ? Globals.OptionCoinCount : (CurrentRoundData == null ? 0 : CurrentRoundData.NpcCount - CrowdTypes.Length);
            CoinList.Clear();
            for (int i = 0; i < coins; i++)
            {
                Coin c = new Coin();
                c.Position = Utility.GetRandomLocation(-600, -320, 600, 320);
                EnemiesAndPlayers.Add(c);
                CoinList.Add(c);
            } 
            AddCrowdNpcs();
            AddPlayers();
        }

        protected override Character CreateDisguisedCharacter(byte type)
        {
            return Utility.CreateCrowdCharacter(type);
        }

        // Mark as safe.
        protected override void HandleSniperSecondary(InputState input, Player local, Sniper sniper)
        {
            PlayerIndex trash;
            // Right click or the Y button toggles the mark on whatever character the sniper
            // overlaps.
            bool safeClick = input.IsNewMouseRightClick() || input.IsNewButtonPress(Buttons.Y, null, out trash);
            if (!safeClick)
            {
                return;
            }
            Character marked = Character.FindOverlappingCharacter(sniper, EnemiesAndPlayers);
            if (marked == null)
            {
                return;
            }
            // Toggles instead of setting, so marking the same character again clears it.
            bool safe = !marked.CharacterMarkedAsSafe;
            marked.CharacterMarkedAsSafe = safe;
            using (MemoryStream ms = new MemoryStream(4))
            using (BinaryWriter w = new BinaryWriter(ms))
            {
                // The payload is 3 bytes: a 16-bit id, then 1 or 0 for the safe flag.
                // OnThiefMessage checks for at least 3 bytes to match.
                w.Write((ushort)marked.NetworkId);
                w.Write((byte)(safe ? 1 : 0));
                NetworkManager.SendToAll(NetMessageType.SniperSafeMark, ms.ToArray(), true);
            }
        }

        private void OnThiefMessage(NetMessageType type, CSteamID sender, byte[] data)
        {
            // Messages that arrive outside the Playing state are dropped, not queued.
            if (CurrentGamePlayState != GamePlayScreen.GamePlayState.Playing)
            {
                return;
            }
            Player source = Session.FindPlayerBySteamId(sender);
            // Skips the local player's own echo, since the local change was already applied before
            // sending.
            if (source == null || source == Session.LocalPlayer)
            {
                return;
            }
            if (type == NetMessageType.CoinCollected && data.Length >= 2)
            {
                // The "as" cast yields null when the id is not a coin, and ApplyCoinCollected
                // returns early on null.
                Coin coin = Session.FindCharacter(data[0] | data[1] << 8) as Coin;
                ApplyCoinCollected(source, coin);
            }
            if (type == NetMessageType.SniperSafeMark && data.Length >= 3)
            {
                Character marked = Session.FindCharacter(data[0] | data[1] << 8);
                if (marked != null)
                {
                    marked.CharacterMarkedAsSafe = data[2] != 0;
                }
            }
        }

        /// <summary>
        /// Consumes a coin and credits the collector (local or remote).
        /// </summary>
        private void ApplyCoinCollected(Player collector, Coin coin)
        {
            // Guards against duplicates: if two peers report the same coin, only the first report
            // scores and plays the sound.
            if (coin == null || coin.Collected)
            {
                return;
            }
            coin.Collected = true;
            Effects.CoinSound.Play();
            Globals.CoinsStolen++;
            if (collector != null && collector.PlayerCharacter != null)
            {
                collector.PlayerCharacter.Score += 1;
            }
            if (collector == Session.LocalPlayer)
            {
                // Rumbles every pad index up to 7. The timer below calls TurnOffVibration after
                // 200 ms to stop it.
                for (PlayerIndex i = PlayerIndex.One; (int)i <= 7; i++)
                {
                    GamePad.SetVibration(i, 0.15f, 0.15f);
                }
                Timer vibrateTimer = new Timer { MillisecondsUntilExpire = 200 };
                vibrateTimer.OnTimerExpired += TurnOffVibration;
                vibrateTimer.Start();
            }
        }

        private void TurnOffVibration(Timer t)
        {
            for (PlayerIndex i = PlayerIndex.One; (int)i <= 7; i++)
            {
                GamePad.SetVibration(i, 0.0f, 0.0f);
            }
        }

        public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);
            // Base.Update runs first in every state; coin pickup and visibility only run while
            // active and Playing.
            if (!IsActive || CurrentGamePlayState != GamePlayScreen.GamePlayState.Playing)
            {
                return;
            }

            // Coin collection by the local non-sniper player. Send the message first,
            // then consume locally.
            Player local = Session.LocalPlayer;
            if (local != null && local.PlayerCharacter != null && !(local.PlayerCharacter is Sniper) &&
                local.PlayerCharacter.Alive)
            {                    
                foreach (Coin c in CoinList)
                {
                    if (c.Collected)
                    {
                        continue;
                    }
                    // Pickup radius is 20 units, compared squared. An offset of (12, 15) gives 369
                    // < 400 and is collected; (15, 15) gives 450 and is not.
                    if ((local.PlayerCharacter.Position - c.Position).LengthSquared() < 400f)
                    {
                        using (MemoryStream ms = new MemoryStream(4))
                        using (BinaryWriter w = new BinaryWriter(ms))
                        {
                            w.Write((ushort)c.NetworkId);
                            NetworkManager.SendToAll(NetMessageType.CoinCollected, ms.ToArray(), true);
                        }
                        // ApplyCoinCollected sets Collected, so the next frame's loop skips this
                        // coin and the message is sent only once.
                        ApplyCoinCollected(local, c);
                    }
                }
            }

            // Visibility timers.
            foreach (Player p in PlayerList)
            {
                if (p.PlayerCharacter is Sniper)
                {                        
                    foreach (Coin c in CoinList)
                    {
                        // A collected coin's sniper visibility timer starts the first time any
                        // sniper comes within OptionSniperRadius. The Running and Expired checks
                        // stop it from restarting.
                        if ((p.PlayerCharacter.Position - c.Position).LengthSquared() < Globals.OptionSniperRadius * Globals.OptionSniperRadius &&
                            !c.SniperVisibilityTimer.Running && !c.SniperVisibilityTimer.Expired &&
                            c.Collected)
                        {
                            c.SniperVisibilityTimer.Start();
                        }
                    }
                }                
            }
            // Coins whose visibility has expired leave both lists. This also shrinks the count
            // HostEvaluateRoundOver compares against.
            CoinList.RemoveAll(c => { return c.CoinVisibilityTimerExpired; });
            EnemiesAndPlayers.RemoveAll(p => { return p is Coin && (p as Coin).CoinVisibilityTimerExpired; });
        }

        protected override bool HostEvaluateRoundOver()
        {
            // The round ends when the countdown goes below zero, or when either CountAlive group
            // reaches zero.
            if (CountdownTimer < 0)
            {
                return true;
            }
            if (CountAlive(true) == 0 || CountAlive(false) == 0)
            {
                return true;
            }
            int coinsGotten = 0;
            foreach(Coin c in CoinList)
            {
                if(c.Collected)
                {
                    coinsGotten++;
                }
            }
            // An empty CoinList also satisfies 0 == 0, so a host with no coins left, or none
            // configured, ends the round here.
            if (coinsGotten == CoinList.Count)
            {
                return true;
            }
            return false;
        }

        protected override void DrawScore(GameTime gameTime)
        {
            // Both score helpers draw inside this one Begin/End pair.
            ScreenManager.SpriteBatch.Begin();
            DrawScorePrompts(gameTime);
            CatchAThiefGameplayScreen.DrawScoreSheet(ScreenManager.SpriteBatch, font, camera, PlayerList, CharacterScorePositions);
            ScreenManager.SpriteBatch.End();
        }
    }

    /// <summary>
    /// Online Assassin round: disguised assassins mark targets in the crowd; marked targets near a sniper are killed.
    /// </summary>
    internal class OnlineAssassinScreen : OnlineSniperModeScreen
    {
        public OnlineAssassinScreen(List<Player> rosterPlayers) : base(rosterPlayers)
        {
            CurrentGameMode = GameMode.Assassin;
            // Makes kills use PlayKillSounds: NPC victims die silently, and player victims get the
            // stun and kill sounds.
            Session.KillSoundOverride = PlayKillSounds;
        }

        public override void LoadContent()
        {
            base.LoadContent();
            InstructionScreen = InstructionScreens.Plate(GameMode.Assassin);
            NetworkManager.MessageReceived += OnMarkMessage;
        }

        protected override void DrawInstructions()
        {
            AssassinGameplayScreen.DrawAssassinInstructions(ScreenManager.SpriteBatch);
        }

        public override void UnloadContent()
        {
            NetworkManager.MessageReceived -= OnMarkMessage;
            base.UnloadContent();
        }

        private void PlayKillSounds(Character victim)
        {
            if (!victim.IsNPC)
            {
                Effects.StunSound.Play();
                Effects.KillSound.Play();
            }
        }

        protected override void BuildWorld()
        {
            ResetWorld();
            Globals.RoundsPlayed++;
            // No coins in this mode, so the crowd NPCs and players are the whole world.
            RollOrReadTypes(Globals.OptionAssassinNPCCount, Utility.CommonCrowdTypeCount);

            AddCrowdNpcs();
            AddPlayers();
        }

        protected override Character CreateDisguisedCharacter(byte type)
        {
            // Wraps a crowd character in Assassin, so a disguised player matches one of the crowd
            // types.
            return new Assassin(Utility.CreateCrowdCharacter(type));
        }

        // Marking is assassins exclusive.
        protected override void HandleDisguisedInput(InputState input, Player local)
        {
            // Dead players cannot mark, but base.HandleDisguisedInput still runs for them and for
            // every other press.
            if (local.PlayerCharacter.Alive)
            {
                PlayerIndex trash;
                if (input.IsNewMouseLeftClick() || input.IsNewMouseRightClick() ||
                    input.IsNewButtonPress(Buttons.A, null, out trash))
                {
                    TryMark(local);
                }
            }
            base.HandleDisguisedInput(input, local);
        }

        private void TryMark(Player local)
        {
            Character target = Character.FindOverlappingCharacter(local.PlayerCharacter, EnemiesAndPlayers);
            // A target that is already marked is not sent again, which avoids redundant messages.
            if (target == null || target.IsMarkedForDeath)
            {
                return;
            }
            // The payload is just the 2-byte id, which matches the minimum length checked in
            // OnMarkMessage.
            using (MemoryStream ms = new MemoryStream(4))
            using (BinaryWriter w = new BinaryWriter(ms))
            {
                w.Write((ushort)target.NetworkId);
                NetworkManager.SendToAll(NetMessageType.AssassinMark, ms.ToArray(), true);
            }
            ApplyMark(local, target);
        }

        private void OnMarkMessage(NetMessageType type, CSteamID sender, byte[] data)
        {
            if (type != NetMessageType.AssassinMark || data.Length < 2 || CurrentGamePlayState != GamePlayScreen.GamePlayState.Playing)
            {
                return;
            }
            Player source = Session.FindPlayerBySteamId(sender);
            if (source == null || source == Session.LocalPlayer)
            {
                return;
            }
            // FindCharacter may return null for an unknown id, and ApplyMark returns early in that
            // case.
            ApplyMark(source, Session.FindCharacter(data[0] | data[1] << 8));
        }

        private void ApplyMark(Player assassin, Character victim)
        {
            // The IsMarkedForDeath guard means that if two assassins mark the same target, only
            // the first gets the point and the count.
            if (victim == null || victim.IsMarkedForDeath)
            {
                return;
            }
            victim.IsMarkedForDeath = true;
            Effects.AttackSound.Play();
            if (assassin.PlayerCharacter != null)
            {
                assassin.PlayerCharacter.Score += 1;
            }
            Globals.AssassinationCount++;
        }

        public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);
            if (!IsActive)
            {
                return;
            }
            if (CurrentGamePlayState != GamePlayScreen.GamePlayState.Playing)
            {
                // Clears rumble whenever play is not active, so it does not carry into the score
                // or instruction states.
                SetLocalVibration(false);
                return;
            }

            // Host: marked targets within a sniper's radius are killed (sends a kill message to everyone).
            if (NetworkManager.IsHost)
            {
                foreach (Player p in PlayerList)
                {
                    Sniper sniper = p.PlayerCharacter as Sniper;
                    if (sniper == null || !sniper.Alive || sniper.ShotCount <= 0)
                    {
                        continue;
                    }
                    foreach (Character c in EnemiesAndPlayers)
                    {
                        if (c == p.PlayerCharacter || c is Assassin || !c.IsMarkedForDeath)
                        {
                            continue;
                        } 
                        if ((p.PlayerCharacter.Position - c.Position).LengthSquared() < Globals.OptionSniperRadius * Globals.OptionSniperRadius)
                        {
                            Session.BroadcastKill(c, null);                                
                        }
                    }
                }
            }

            // Vibrate while an assassin sits on top of the local player.
            bool nearAssassin = false;
            Player localPlayer = Session.LocalPlayer;
            // Uses bounding-box overlap with a living Assassin, not a distance check. Snipers and
            // dead local players never rumble.
            if (localPlayer != null && localPlayer.PlayerCharacter != null && !(localPlayer.PlayerCharacter is Sniper) && localPlayer.PlayerCharacter.Alive)
            {
                foreach (Character c in EnemiesAndPlayers)
                {
                    if (c == localPlayer.PlayerCharacter || !(c is Assassin) || !c.Alive)
                    {
                        continue;
                    }
                    if (c.BoundingBox.Intersects(localPlayer.PlayerCharacter.BoundingBox))
                    {
                        nearAssassin = true;
                        break;
                    }
                }
            }
            // Runs every frame, so the rumble stops on the first frame with no overlap.
            SetLocalVibration(nearAssassin);
        }

        private void SetLocalVibration(bool on)
        {
            float level = on ? 0.2f : 0.0f;   
            for (PlayerIndex i = PlayerIndex.One; (int)i <= 7; i++)
            {
                GamePad.SetVibration(i, level, level);
            }
        }

        /// <summary>
        /// Same end rules as Catch-a-Thief without the coin condition, so killing marked targets
        /// alone never ends the round.
        /// </summary>
        protected override bool HostEvaluateRoundOver()
        {
            if (CountdownTimer < 0)
            {
                return true;
            }
            if (CountAlive(true) == 0 || CountAlive(false) == 0)
            {
                return true;
            }
            return false;
        }

        protected override void DrawScore(GameTime gameTime)
        {
            ScreenManager.SpriteBatch.Begin();
            DrawScorePrompts(gameTime);
            AssassinGameplayScreen.DrawScoreSheet(ScreenManager.SpriteBatch, font, camera, PlayerList, CharacterScorePositions);
            ScreenManager.SpriteBatch.End();
        }
    }
}
