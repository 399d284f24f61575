/*
 * Runs the online knights-vs-ninjas round on top of the shared online gameplay screen. The level
 * comes from KnightsVsNinjasGameplayScreen, and then each player takes over an NPC body of their
 * own team. Hits become broadcast stuns or kills depending on who struck whom, and the constructor
 * hooks mode-specific sounds into the session. HostEvaluateRoundOver records the winning team, and
 * ApplyRoundOverResults maps a received winner slot (0 knights, 1 ninjas) back into
 * WinnerTeamIsKnights, which both paths pass to the score sheet.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Krypton.Lights;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace PlainSight
{
    /// <summary>
    /// Online knights vs ninjas. Each player possesses an NPC body of their team: the host picks
    /// bodies at random, clients take the bodies closest to the spawns in the round-start data.
    /// </summary>
    class OnlineKnightsVsNinjasScreen : OnlineGameplayScreen
    {
        /// <summary>
        /// Filled through BuildWorld's out parameters; HostEvaluateRoundOver reads their Alive
        /// flags, and all three dead is the ninjas' win condition.
        /// </summary>
        private King king;
        private Queen queen;
        private Princess princess;
        /// <summary>
        /// Set on the host by TeamWins or elsewhere by ApplyRoundOverResults; FindWinnerSlot turns
        /// true into slot 0 and false into slot 1.
        /// </summary>
        private bool WinnerTeamIsKnights;

        public OnlineKnightsVsNinjasScreen(List<Player> rosterPlayers) : base(rosterPlayers)
        {
            CurrentGameMode = GameMode.KnightsVsNinjas;
            ForceNoStatuesOrSmoke = true;
            // Mode-specific sounds for stuns and kills.
            Session.StunSoundOverride = PlayStunSounds;
            Session.KillSoundOverride = PlayKillSounds;
        }

        public override void LoadContent()
        {
            base.LoadContent();
            InstructionScreen = InstructionScreens.Plate(GameMode.KnightsVsNinjas);
        }

        protected override void DrawInstructions()
        {
            KnightsVsNinjasGameplayScreen.DrawKnightsVsNinjasInstructions(ScreenManager.SpriteBatch);
        }

        protected override void BuildWorld()
        {
            ResetWorld();
            KnightsVsNinjasGameplayScreen.BuildWorld(camera, EnemiesAndPlayers, LevelLights,
                out king, out queen, out princess);
            // Non-hosts roll no dice here; they pair each player with the body nearest that
            // player's spawn in CurrentRoundData.
            if (NetworkManager.IsHost) HostPossessRandomBodies();
            else PossessFromRoundStart();
        }

        /// <summary>
        /// Only NPC bodies qualify, so a body already taken by Possess (which clears IsNPC) cannot
        /// be picked twice; knights need a BlueKnight, every other team a Ninja.
        /// </summary>
        private static bool CanPossess(Player p, Character c) =>
            c.IsNPC && (p.Team == Team.Knight ? c is BlueKnight : c is Ninja);

        /// <summary>
        /// Clearing IsNPC and Brain hands the body from the AI to the player and removes it from
        /// later CanPossess checks.
        /// </summary>
        private void Possess(Player p, Character c)
        {
            p.PlayerCharacter = c;
            c.IsNPC = false;
            c.Brain = null;
        }

        // Each player takes a random free body of their team; knights skip the bodies at x = -512 and 512.
        private void HostPossessRandomBodies()
        {
            // Players pick in list order, so earlier players choose from a larger pool; a player
            // left with no option keeps whatever PlayerCharacter it already had.
            foreach (Player p in PlayerList)
            {
                List<Character> options = new List<Character>();
                foreach (Character c in EnemiesAndPlayers)
                {
                    if (!CanPossess(p, c)) continue;
                    // Rounding tolerates small float offsets: a knight at X = 511.7 rounds to 512
                    // and is skipped.
                    int x = (int)System.Math.Round(c.Position.X);
                    if (p.Team == Team.Knight && (x == -512 || x == 512)) continue;
                    options.Add(c);
                }
                if (options.Count > 0) Possess(p, options[Utility.Random.Next(options.Count)]);
            }
        }

        private void PossessFromRoundStart()
        {
            // With no round data nobody is possessed on this peer.
            if (CurrentRoundData == null) return;
            // Player i is matched with spawn i; entries beyond the shorter of the two lists are
            // ignored.
            for (int i = 0; i < PlayerList.Count && i < CurrentRoundData.PlayerSpawns.Count; i++)
            {
                Player p = PlayerList[i];
                Vector2 spawn = CurrentRoundData.PlayerSpawns[i];
                Character best = null;
                float bestDist = float.MaxValue;
                foreach (Character c in EnemiesAndPlayers)
                {
                    if (!CanPossess(p, c)) continue;
                    // Squared distance keeps the same ordering without a square root; the strict <
                    // below lets ties keep the earliest body in EnemiesAndPlayers.
                    float d = (c.Position - spawn).LengthSquared();
                    if (d < bestDist)
                    {
                        bestDist = d;
                        best = c;
                    }
                }
                if (best != null) Possess(p, best);
            }
        }

        protected override void OnHit(Character attacker, Character victim)
        {
            // Random.Next's upper bound is exclusive, so stun lengths run from 2000 to 4999; hit
            // pairs not listed here have no effect.
            if (attacker is Ninja && victim is BlueKnight)
                Session.BroadcastStun(victim, Utility.Random.Next(2000, 5000));
            if (attacker is Ninja && (victim is Queen || victim is King || victim is Princess))
                Session.BroadcastKill(victim, attacker);
            if (attacker is BlueKnight && victim is Ninja)
            {
                // NPC ninjas are only stunned by a knight, while player-controlled ninjas are
                // killed.
                if (victim.IsNPC) Session.BroadcastStun(victim, Utility.Random.Next(2000, 5000));
                else Session.BroadcastKill(victim, attacker);
            }
        }

        private void PlayStunSounds(Character victim)
        {
            if (victim is Ninja) Effects.SwordHit.Play();
            else Effects.StunSound.Play();
        }

        private void PlayKillSounds(Character victim)
        {
            // A kill plays the same hit or stun sound as a stun, then adds KillSound on top.
            if (victim is Ninja) Effects.SwordHit.Play();
            else Effects.StunSound.Play();
            Effects.KillSound.Play();
        }

        protected override bool HostEvaluateRoundOver()
        {
            // The timer check comes first, so running out the clock is a knights' win even if the
            // royals fall on that same frame.
            if (CountdownTimer < 0) return TeamWins(true);
            if (!king.Alive && !queen.Alive && !princess.Alive) return TeamWins(false);

            // Knights also win once no ninja player is left alive.
            int ninjas = 0, knights = 0;
            foreach (Player p in PlayerList)
            {
                if (p.PlayerCharacter is Ninja && p.PlayerCharacter.Alive) ninjas++;
                if (p.PlayerCharacter is BlueKnight && p.PlayerCharacter.Alive) knights++;
            }
            // Short-circuiting means TeamWins, and its score update, runs only when the condition
            // holds; with zero ninjas and zero living knights the round continues.
            return ninjas == 0 && knights > 0 && TeamWins(true);
        }

        private bool TeamWins(bool knights)
        {
            // Always returns true so callers can return it directly as "round over".
            WinnerTeamIsKnights = knights;
            RegisterTeamWin(knights);
            return true;
        }

        private void RegisterTeamWin(bool knights)
        {
            if (knights) Globals.KnightScore++;
            else Globals.NinjaScore++;

            // Local team scores always change, but the Steam stat is registered only when
            // CountsTowardKvNStat accepts the player list.
            if (KnightsVsNinjasGameplayScreen.CountsTowardKvNStat(PlayerList))
                SteamManager.RegisterKvNWin(knights);
        }

        protected override int FindWinnerSlot() => WinnerTeamIsKnights ? 0 : 1;

        protected override void ApplyRoundOverResults()
        {
            RegisterTeamWin(RemoteWinnerSlot == 0);
            WinnerTeamIsKnights = RemoteWinnerSlot == 0;
        }

        protected override void DrawScore(GameTime gameTime)
        {
            ScreenManager.SpriteBatch.Begin();
            DrawScorePrompts(gameTime);
            KnightsVsNinjasGameplayScreen.DrawScoreSheet(ScreenManager.SpriteBatch, font, camera,
                WinnerTeamIsKnights);
            ScreenManager.SpriteBatch.End();
        }
    }
}
