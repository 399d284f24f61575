/*
 * Holds three online modes built on one statue-party base. OnlineNinjaPartyScreen checks the local
 * player's touches on the first five statues, sends each new touch as a one-byte StatueTouch
 * message, and every peer applies touches to per-player found flags. OnlineNinjaParty2Screen
 * reuses that messaging to score a point each time a player moves to a different statue, against a
 * 90-second clock. OnlineNinjaBattlegroundScreen has the host shrink a zone on alternating timers,
 * kill anything outside it and stream the zone center and radius to clients. Each screen attaches
 * its network handler in LoadContent and detaches it in UnloadContent.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Krypton.Lights;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using ProjectMercury;
using Steamworks;

namespace PlainSight
{
    /// <summary>
    /// Online version of ninja-party. Players touch the statues; each touch is sent to every
    /// peer so all clients track the same found statues.
    /// </summary>
    class OnlineNinjaPartyScreen : OnlineGameplayScreen
    {
        protected List<Statue> StatueList = new List<Statue>();
        /// <summary>
        /// Keyed by PlayerIndex and filled by BuildWorld; touches from a player with no entry, or
        /// with an index past the array's end, are ignored.
        /// </summary>
        protected Dictionary<PlayerIndex, bool[]> NinjaFoundStatueList =
            new Dictionary<PlayerIndex, bool[]>();

        public OnlineNinjaPartyScreen(List<Player> rosterPlayers) : base(rosterPlayers)
        {
            CurrentGameMode = GameMode.NinjaParty;
        }

        public override void LoadContent()
        {
            base.LoadContent();
            InstructionScreen = InstructionScreens.Plate(GameMode.NinjaParty);

            Effects.BellSound = Globals.ContentManager.Load<SoundEffect>("sounds\\bell");
            Effects.SmokeBomb = Globals.ContentManager.Load<ParticleEffect>("particles\\smokebomb");
            Effects.SmokeBomb.Initialise();
            Effects.SmokeBomb.LoadContent(Globals.ContentManager);
            Effects.ParticleManager.Add(Effects.SmokeBomb);

            Effects.StatueBeams = Globals.ContentManager.Load<ParticleEffect>("particles\\statuebeams");
            Effects.StatueBeams.Initialise();
            Effects.StatueBeams.LoadContent(Globals.ContentManager);
            Effects.ParticleManager.Add(Effects.StatueBeams);

            // Must stay paired with the unsubscribe in UnloadContent, or a later screen would keep
            // receiving statue touches through this instance.
            NetworkManager.MessageReceived += OnStatueMessage;
        }

        protected override void DrawInstructions()
        {
            NinjaPartyGameplayScreen.DrawNinjaPartyInstructions(ScreenManager.SpriteBatch, true);
        }

        public override void UnloadContent()
        {
            NetworkManager.MessageReceived -= OnStatueMessage;
            base.UnloadContent();
        }

        protected override void BuildWorld()
        {
            ResetWorld();
            NinjaPartyGameplayScreen.BuildWorld(camera, EnemiesAndPlayers, LevelLights, StatueList,
                NinjaFoundStatueList, PlayerList);
        }

        public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);
            // Statue checks run only while Playing and only with the statue option enabled.
            if (CurrentGamePlayState != GamePlayScreen.GamePlayState.Playing || !Globals.OptionNinjaPartyStatues) return;

            // Everyone sees the beams; only the local player's touches are checked below.
            Effects.StatueBeams.Trigger(StatueList[Utility.Random.Next(5)].Position + new Vector2(-5f, 0f));

            Player local = Session.LocalPlayer;
            // LocalPlayer may be null, hence the null-conditional guard before reading its
            // character.
            if (!RoundActive || local?.PlayerCharacter == null) return;

            // Indexes 0 to 4 are used directly, so StatueList must hold at least five statues.
            for (int i = 0; i < 5; i++)
            {
                // The touch point sits 10 units below the statue's position, with a 25-unit reach
                // (625 squared); a character 20 units to the side of that point touches (400), one
                // 30 units away does not (900).
                if ((StatueList[i].Position + new Vector2(0f, 10f) - local.PlayerCharacter.Position)
                    .LengthSquared() < 625f) TouchStatue(local, i);
            }
        }

        /// <summary>
        /// This runs every frame the player stays in range, but only the first touch of a statue is
        /// sent; the repeated ApplyStatueTouch calls only reassign a flag that is already true.
        /// </summary>
        protected virtual void TouchStatue(Player p, int statueIndex)
        {
            if (!NinjaFoundStatueList.TryGetValue(p.PlayerIndex, out bool[] found) || statueIndex >= found.Length) return;
            if (!found[statueIndex])
                NetworkManager.SendToAll(NetMessageType.StatueTouch, new[] { (byte)statueIndex }, true);
            ApplyStatueTouch(p, statueIndex);
        }

        /// <summary>
        /// Applied both locally and for remote messages; the bell and vibration fire only when the
        /// flag first turns true, so duplicate touches are harmless.
        /// </summary>
        protected virtual void ApplyStatueTouch(Player p, int statueIndex)
        {
            if (!NinjaFoundStatueList.TryGetValue(p.PlayerIndex, out bool[] found) ||
                statueIndex < 0 || statueIndex >= found.Length) return;
            if (!found[statueIndex])
            {
                Effects.BellSound.Play(0.5f, 0f, 0f);
                if (p == Session.LocalPlayer) VibrateLocalPads();
            }
            found[statueIndex] = true;
        }

        private void OnStatueMessage(NetMessageType type, CSteamID sender, byte[] data)
        {
            // Touches that arrive outside the Playing state are dropped rather than queued.
            if (type != NetMessageType.StatueTouch || data.Length < 1 ||
                CurrentGamePlayState != GamePlayScreen.GamePlayState.Playing) return;
            // The message carries only the statue index; the player is identified from the
            // sender's Steam ID, and unknown senders are ignored.
            Player p = Session.FindPlayerBySteamId(sender);
            // data[0] is a byte, so the index is never negative; ApplyStatueTouch checks the upper
            // bound.
            if (p != null) ApplyStatueTouch(p, data[0]);
        }

        protected override bool HostEvaluateRoundOver() =>
            NinjaPartyGameplayScreen.EvaluateRoundOver(CountdownTimer, PlayerList, NinjaFoundStatueList);

        protected override void DrawScore(GameTime gameTime)
        {
            base.DrawScore(gameTime);
            NinjaPartyGameplayScreen.DrawScoreSheet(ScreenManager.SpriteBatch, font, camera,
                PlayerList, CharacterScorePositions);
        }
    }

    /// <summary>
    /// Online "hit the statues" - a point race between statues. The leader when the 90-second
    /// timer runs out wins.
    /// </summary>
    class OnlineNinjaParty2Screen : OnlineNinjaPartyScreen
    {
        /// <summary>
        /// Changes only when a player's score is strictly above everyone else's, so ties keep the
        /// previous leader; FindWinnerSlot converts it to a list index.
        /// </summary>
        protected Player CurrentLeader;
        /// <summary>
        /// Maps each player to the statue they last scored on; created in InitializeGame, so
        /// touches before that are dropped by the null checks.
        /// </summary>
        private Dictionary<Player, Statue> LastStatueTouched;
        private readonly LiveScoreboard Scoreboard = new LiveScoreboard();
        private string WinsText = " wins!";
        private string WinCountText = " wins: ";
        private string EveryoneLosesText = "Everyone loses!";

        public OnlineNinjaParty2Screen(List<Player> rosterPlayers) : base(rosterPlayers)
        {
            CurrentGameMode = GameMode.NinjaParty2;
            Session.AttackerScoresOnKill = false;
            if (Globals.Language == "schinese")
            {
                WinsText = " 获胜！";
                WinCountText = " 胜场 ： ";
                EveryoneLosesText = "大家都输了！";
            }
        }

        public override void LoadContent()
        {
            base.LoadContent();
            InstructionScreen = InstructionScreens.Plate(GameMode.NinjaParty2);
        }

        protected override void DrawInstructions()
        {
            NinjaPartyGameplayScreen.DrawNinjaPartyInstructions(ScreenManager.SpriteBatch, false);
        }

        protected override void InitializeGame()
        {
            base.InitializeGame();
            // Set after base.InitializeGame so it replaces the base countdown with the 90-second
            // race.
            CountdownTimer = 90000;
            CurrentLeader = null;
            LastStatueTouched = new Dictionary<Player, Statue>();
            foreach (Player p in PlayerList)
            {
                // Assumes every player already has a PlayerCharacter at this point.
                p.PlayerCharacter.Score = 0;
                LastStatueTouched[p] = null;
            }
        }

        /// <summary>
        /// Unlike the base, every switch to a new statue is sent, not just the first touch; the
        /// local repeat check keeps a player standing on a statue from sending each frame.
        /// </summary>
        protected override void TouchStatue(Player p, int statueIndex)
        {
            if (statueIndex < 0 || statueIndex >= StatueList.Count || LastStatueTouched == null) return;
            LastStatueTouched.TryGetValue(p, out Statue last);
            if (last == StatueList[statueIndex]) return;   // must switch statues to keep scoring
            NetworkManager.SendToAll(NetMessageType.StatueTouch, new[] { (byte)statueIndex }, true);
            ApplyStatueTouch(p, statueIndex);
        }

        protected override void ApplyStatueTouch(Player p, int statueIndex)
        {
            if (statueIndex < 0 || statueIndex >= StatueList.Count || LastStatueTouched == null) return;
            Statue statue = StatueList[statueIndex];
            LastStatueTouched.TryGetValue(p, out Statue last);
            // Receivers repeat the check, so a duplicated message cannot score twice: touching
            // statue 0, then 1, then 1 again gives scores 1, 2, 2.
            if (last == statue) return;

            LastStatueTouched[p] = statue;
            p.PlayerCharacter.Score++;
            // With A at 3 and B at 3, A's touch makes 4 and nobody else is at or above 4, so A
            // leads; if B then reaches 4, A is still at 4 and B does not take the lead.
            if (!PlayerList.Any(a => a != p && a.PlayerCharacter.Score >= p.PlayerCharacter.Score))
                CurrentLeader = p;
            Effects.BellSound.Play(0.5f, 0f, 0f);
            if (p == Session.LocalPlayer) VibrateLocalPads();
        }

        protected override bool HostEvaluateRoundOver()
        {
            if (CountdownTimer < 0)
            {
                // A round that times out with no leader, because nobody scored or nobody ever
                // pulled ahead, awards no win.
                if (CurrentLeader != null) CurrentLeader.NinjaPartyWins++;
                return true;
            }
            // With one survivor, that player wins and becomes CurrentLeader; with none alive,
            // CurrentLeader stays null and the score screen shows that everyone loses.
            if (PlayerList.Count(p => p.PlayerCharacter.Alive) <= 1)
            {
                CurrentLeader = null;
                foreach (Player p in PlayerList)
                {
                    if (!p.PlayerCharacter.Alive) continue;
                    p.NinjaPartyWins++;
                    CurrentLeader = p;
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// -1 signals no winner; ApplyRoundOverResults maps any out-of-range slot back to null.
        /// </summary>
        protected override int FindWinnerSlot() => CurrentLeader != null ? PlayerList.IndexOf(CurrentLeader) : -1;

        protected override void ApplyRoundOverResults()
        {
            CurrentLeader = RemoteWinnerSlot >= 0 && RemoteWinnerSlot < PlayerList.Count
                ? PlayerList[RemoteWinnerSlot] : null;
            // Mirrors the win increment HostEvaluateRoundOver makes, using the received slot.
            if (CurrentLeader != null) CurrentLeader.NinjaPartyWins++;
        }

        public override void Draw(GameTime gameTime)
        {
            base.Draw(gameTime);
            ScreenManager.SpriteBatch.Begin();
            // The live scoreboard is shown only while Playing and only with statues enabled.
            if (CurrentGamePlayState == GamePlayScreen.GamePlayState.Playing && Globals.OptionNinjaPartyStatues)
                Scoreboard.Draw(ScreenManager.SpriteBatch, font, PlayerList, gameTime);
            ScreenManager.SpriteBatch.End();
        }

        protected override void DrawScore(GameTime gameTime)
        {
            ScreenManager.SpriteBatch.Begin();
            DrawScorePrompts(gameTime);
            // Cleared as soon as any listed player matches CurrentLeader, so the fallback text
            // appears only when there is no leader.
            bool everyoneLoses = true;
            for (int i = 0; i < PlayerList.Count; i++)
            {
                Player p = PlayerList[i];
                string line = p.PlayerName + WinsText;
                if (p == CurrentLeader)
                {
                    ScreenManager.SpriteBatch.DrawString(font, line,
                        GamePlayScreen.WinnerBannerPosition(camera, font, line, CharacterScorePositions, p.Slot, 1), p.PlayerColor);
                    everyoneLoses = false;
                }
                // Every player gets a win-count line, positioned by list index, whether or not
                // they won.
                line = p.PlayerName + WinCountText + p.NinjaPartyWins;
                ScreenManager.SpriteBatch.DrawString(font, line,
                    GamePlayScreen.WinCountLinePosition(camera, font, line, i, PlayerList.Count), Color.LightBlue);
            }
            if (everyoneLoses)
                ScreenManager.SpriteBatch.DrawString(font, EveryoneLosesText,
                    camera.ScreenCenter + new Vector2(-1f * font.MeasureString(EveryoneLosesText).X / 2f, -100f),
                    Color.Yellow);
            ScreenManager.SpriteBatch.End();
        }
    }

    /// <summary>
    /// Online battleground - a shrinking zone with the last living player winning. The host
    /// moves the zone, gives some NPCs zone-aware brains and sends the zone state to the clients.
    /// </summary>
    class OnlineNinjaBattlegroundScreen : OnlineNinjaPartyScreen
    {
        /// <summary>
        /// Circle sprite, scaled from radius in Draw.
        /// </summary>
        private Texture2D circle;
        /// <summary>
        /// Distances are compared against radius / 2, so this value acts as the zone's diameter: at
        /// 1000, anything farther than 485 units (500 minus the 15 margin) from circleTarget is
        /// outside.
        /// </summary>
        private float radius;
        private Vector2 circleTarget;
        /// <summary>
        /// Toggled by the two timers; the radius shrinks only while this is true.
        /// </summary>
        private bool CircleMoving;
        private Timer circleTimerMoving;
        private Timer circleTimerStopped;
        /// <summary>
        /// Accumulates frame time so zone updates go out roughly every 100 ms.
        /// </summary>
        private float ZoneSendMilliseconds;

        public OnlineNinjaBattlegroundScreen(List<Player> rosterPlayers) : base(rosterPlayers)
        {
            CurrentGameMode = GameMode.NinjaBattleground;
            ForceNoStatuesOrSmoke = true;
        }

        public override void LoadContent()
        {
            base.LoadContent();
            InstructionScreen = InstructionScreens.Plate(GameMode.NinjaBattleground);
            circle = Globals.ContentManager.Load<Texture2D>("images\\circle2");
            // base.LoadContent has already attached the statue handler, so both handlers are live;
            // UnloadContent detaches this one and then lets the base detach its own.
            NetworkManager.MessageReceived += OnZoneMessage;
        }

        protected override void DrawInstructions()
        {
            NinjaBattlegroundGameplayScreen.DrawNinjaBattlegroundInstructions(ScreenManager.SpriteBatch);
        }

        public override void UnloadContent()
        {
            NetworkManager.MessageReceived -= OnZoneMessage;
            base.UnloadContent();
        }

        protected override void InitializeGame()
        {
            // Radius and center are set before base.InitializeGame; clients keep their last
            // circleTarget until a ZoneState message arrives.
            radius = NinjaBattlegroundGameplayScreen.STARTINGRADIUS;
            CircleMoving = false;
            if (NetworkManager.IsHost)
                circleTarget = Utility.GetRandomLocation(-150, -100, 150, 100);
            base.InitializeGame();
            // int.MaxValue keeps the countdown from ever running out, so only the survivor check
            // in HostEvaluateRoundOver ends the round.
            CountdownTimer = int.MaxValue;
            if (NetworkManager.IsHost)
            {
                GiveNpcsBattlegroundBrains();
                ResetCircleTimers();
                // The first zone state goes out reliably so every client starts with the correct
                // circle; later updates are unreliable.
                SendZoneState(true);
            }
        }

        private void GiveNpcsBattlegroundBrains()
        {
            foreach (Character c in EnemiesAndPlayers)
            {
                // Statues are skipped, and each other NPC gets the zone-aware brain only when its
                // roll comes in below PercentSmartBrain.
                if (!c.IsNPC || c is Statue || Utility.RandomInt(0, 100) >= NinjaBattlegroundGameplayScreen.PercentSmartBrain) continue;
                c.Brain = new NinjaBattlegroundsAI { CircleCenter = circleTarget, Radius = (int)radius };
            }
        }

        /// <summary>
        /// The two timers alternate: the stopped timer's expiry starts movement and the moving
        /// timer's expiry restarts the pause; previous timers are stopped before being replaced.
        /// </summary>
        private void ResetCircleTimers()
        {
            circleTimerMoving?.Stop();
            circleTimerStopped?.Stop();
            circleTimerMoving = new Timer();
            circleTimerMoving.OnTimerExpired += StopMovingCircle;
            circleTimerMoving.MillisecondsUntilExpire = NinjaBattlegroundGameplayScreen.CIRCLEMOVINGTIME * 1000;
            circleTimerStopped = new Timer();
            circleTimerStopped.OnTimerExpired += SetMovingCircle;
            circleTimerStopped.MillisecondsUntilExpire = NinjaBattlegroundGameplayScreen.CIRCLESTOPPEDTIME * 1000;
            circleTimerStopped.Start();
        }

        private void SetMovingCircle(Timer t)
        {
            // Ignores callbacks from any timer that is no longer the current one.
            if (t != circleTimerStopped) return;
            CircleMoving = true;
            // Once the radius drops below 750, both timers switch to the late durations.
            if (radius < 750f)
            {
                circleTimerMoving.MillisecondsUntilExpire = NinjaBattlegroundGameplayScreen.CIRCLEMOVINGTIMELATE * 1000;
                circleTimerStopped.MillisecondsUntilExpire = NinjaBattlegroundGameplayScreen.CIRCLESTOPPEDTIMELATE * 1000;
            }
            circleTimerMoving.Reset();
            circleTimerMoving.Start();
        }

        private void StopMovingCircle(Timer t)
        {
            if (t != circleTimerMoving) return;
            CircleMoving = false;
            if (radius < 750f)
            {
                circleTimerMoving.MillisecondsUntilExpire = NinjaBattlegroundGameplayScreen.CIRCLEMOVINGTIMELATE * 1000;
                circleTimerStopped.MillisecondsUntilExpire = NinjaBattlegroundGameplayScreen.CIRCLESTOPPEDTIMELATE * 1000;
            }
            circleTimerStopped.Reset();
            circleTimerStopped.Start();
        }

        private void SendZoneState(bool reliable)
        {
            // Writes 12 bytes (X, Y, radius as floats) in the exact order OnZoneMessage reads them
            // back.
            using (var ms = new MemoryStream(16))
            using (var w = new BinaryWriter(ms))
            {
                w.Write(circleTarget.X);
                w.Write(circleTarget.Y);
                w.Write(radius);
                NetworkManager.SendToAll(NetMessageType.ZoneState, ms.ToArray(), reliable);
            }
        }

        private void OnZoneMessage(NetMessageType type, CSteamID sender, byte[] data)
        {
            // Only non-hosts apply zone state, only from the host's ID, and only when all 12 bytes
            // are present.
            if (type != NetMessageType.ZoneState || NetworkManager.IsHost || sender != NetworkManager.HostId ||
                data.Length < 12) return;
            using (var r = new BinaryReader(new MemoryStream(data)))
            {
                circleTarget = new Vector2(r.ReadSingle(), r.ReadSingle());
                radius = r.ReadSingle();
            }
        }

        public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);
            if (!IsActive || CurrentGamePlayState != GamePlayScreen.GamePlayState.Playing) return;

            // Everything that moves the rules is host-side; clients just render the synced circle.
            if (NetworkManager.IsHost)
            {
                // Shrink scales with frame time: a 16 ms frame removes 16 / CIRCLESPEED from the
                // radius.
                if (CircleMoving) radius -= (float)gameTime.ElapsedGameTime.TotalMilliseconds / NinjaBattlegroundGameplayScreen.CIRCLESPEED;
                foreach (Character c in EnemiesAndPlayers)
                {
                    if (c is Statue) continue;
                    // Zone-aware NPCs aim for 90% of the current value, keeping them inside the
                    // kill boundary.
                    if (c.Brain is NinjaBattlegroundsAI ai) ai.Radius = (int)(radius * 0.9f);
                    // Players and NPCs alike are killed once they are more than radius / 2 minus
                    // 15 from the center; the kill has no attacker.
                    if ((c.Position - circleTarget).Length() + 15f > radius / 2f) Session.BroadcastKill(c, null);
                }

                ZoneSendMilliseconds += (float)gameTime.ElapsedGameTime.TotalMilliseconds;
                if (ZoneSendMilliseconds > 100f)
                {
                    ZoneSendMilliseconds = 0f;
                    SendZoneState(false);  // unreliable, at 10Hz
                }
            }

            // Runs on every peer using the synced center; lights outside the zone are switched off
            // and nothing here turns them back on.
            foreach (Light2D light in LevelLights)
            {
                if ((light.Position - circleTarget).Length() + 15f > radius / 2f) light.IsOn = false;
            }
        }

        protected override bool HostEvaluateRoundOver()
        {
            // A sole survivor scores 1 and gains a win while everyone else scores 0; if nobody is
            // alive, no one wins.
            if (PlayerList.Count(p => p.PlayerCharacter.Alive) <= 1)
            {
                foreach (Player p in PlayerList)
                {
                    if (p.PlayerCharacter.Alive)
                    {
                        p.PlayerCharacter.Score = 1;
                        p.NinjaPartyWins++;
                    }
                    else p.PlayerCharacter.Score = 0;
                }
                return true;
            }
            return false;
        }

        public override void Draw(GameTime gameTime)
        {
            base.Draw(gameTime);
            if (CurrentGamePlayState == GamePlayScreen.GamePlayState.Playing)
            {
                // Drawn in world space through Camera2D.View, with scale radius / SPRITEIMAGESIZE
                // and a half-transparent blue tint.
                ScreenManager.SpriteBatch.Begin(SpriteSortMode.BackToFront, null, SamplerState.PointClamp,
                    null, null, null, Camera2D.View);
                ScreenManager.SpriteBatch.Draw(circle, circleTarget, null, new Color(0, 0, 255, 128), 0f,
                    new Vector2(circle.Width / 2, circle.Height / 2), radius / NinjaBattlegroundGameplayScreen.SPRITEIMAGESIZE, SpriteEffects.None, 0f);
                ScreenManager.SpriteBatch.End();
            }
        }

        protected override void DrawClock() { }   // no countdown in this mode
    }
}
