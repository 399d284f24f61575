using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Microsoft.Xna.Framework;
using Steamworks;
using Xunit;

namespace PlainSight.Tests
{
    // The rules an online round rests on, without a second process: the host's round start data
    // survives the wire and puts a peer's world where the host's is, and only the host decides
    // stuns and kills. NetworkManager's session fields are set by hand (reflection) and put back.
    public class OnlineRoundRulesTests : IDisposable
    {
        static readonly CSteamID HostId = new CSteamID(76561197960265729UL);
        static readonly CSteamID ClientId = new CSteamID(76561197960265730UL);

        // As NetworkManager.Init leaves them for the online tests that follow.
        public void Dispose()
        {
            SetSession(false, SteamUser.GetSteamID(), CSteamID.Nil);
        }

        static void SetSession(bool isHost, CSteamID local, CSteamID host)
        {
            typeof(NetworkManager).GetProperty("IsHost").SetValue(null, isHost);
            typeof(NetworkManager).GetProperty("LocalId").SetValue(null, local);
            typeof(NetworkManager).GetProperty("HostId").SetValue(null, host);
        }

        // Two players' ninjas, then the world: three NPC ninjas, a statue and the players.
        static NetGameSession Round(out List<Player> players, out List<Character> world, float shift)
        {
            players = new List<Player> { new Player(PlayerIndex.One), new Player(PlayerIndex.Two) };
            world = new List<Character>();
            for (int i = 0; i < 3; i++)
                world.Add(new Ninja { IsNPC = true, Brain = new AI(), Position = new Vector2(10 * i + shift, -shift) });
            world.Add(new Statue { IsNPC = true, Position = new Vector2(shift, shift) });
            foreach (Player p in players)
            {
                p.PlayerCharacter = new Ninja { IsNPC = false, Position = new Vector2(shift, 2 * shift) };
                world.Add(p.PlayerCharacter);
            }
            NetGameSession session = new NetGameSession();
            session.BuildRound(players, new List<CSteamID> { HostId, ClientId }, world);
            return session;
        }

        [Fact]
        public void TheHostsRoundStartDataCrossesTheWireAndPutsThePeersWorldWhereTheHostsIs()
        {
            using (GameHarness game = new GameHarness())
            {
                SetSession(true, HostId, HostId);
                List<Player> hostPlayers, clientPlayers;
                List<Character> hostWorld, clientWorld;
                NetGameSession host = Round(out hostPlayers, out hostWorld, 100f);
                hostPlayers[1].PlayerCharacter.Position = new Vector2(-250.5f, 125.25f);

                Globals.OptionNinjaPartySmokeBombs = 2;
                Globals.OptionNinjaPartyStatues = false;
                Globals.OptionRoundLength = 30;
                Globals.OptionVelocityFactor = 1.5f;
                Globals.OptionKnightSpeed = 140;
                Globals.OptionThiefAssassinShotCount = 7;
                RoundStartData sent = RoundStartData.FromCurrentGame(host);
                sent.ModeData = new byte[] { 255, 3, 9 };
                Assert.Equal(3, sent.NpcCount);   // the statue is not synced

                RoundStartData got = RoundStartData.Parse(sent.Serialize());
                Assert.Equal(new byte[] { 255, 3, 9 }, got.ModeData);
                Assert.Equal(new[] { HostId, ClientId }, got.PlayerIds);
                Assert.Equal(sent.PlayerSpawns, got.PlayerSpawns);
                Assert.Equal(sent.NpcSpawns, got.NpcSpawns);
                sent.ModeData = null;
                Assert.Empty(RoundStartData.Parse(sent.Serialize()).ModeData);

                // The peer plays by the host's options, not its own.
                Globals.OptionNinjaPartySmokeBombs = 0;
                Globals.OptionNinjaPartyStatues = true;
                Globals.OptionRoundLength = 120;
                Globals.OptionVelocityFactor = 1f;
                Globals.OptionKnightSpeed = 1;
                Globals.OptionThiefAssassinShotCount = 1;
                got.ApplyOptions();
                Assert.Equal(3, Globals.OptionNinjaPartyNPCCount);
                Assert.Equal(2, Globals.OptionNinjaPartySmokeBombs);
                Assert.False(Globals.OptionNinjaPartyStatues);
                Assert.Equal(30, Globals.OptionRoundLength);
                Assert.Equal(1.5f, Globals.OptionVelocityFactor);
                Assert.Equal(140, Globals.OptionKnightSpeed);
                Assert.Equal(7, Globals.OptionThiefAssassinShotCount);

                // The peer built its own world elsewhere; the spawns move its players and NPCs
                // (not the statue) to the host's places, and its NPCs follow the host, brainless.
                SetSession(false, ClientId, HostId);
                NetGameSession client = Round(out clientPlayers, out clientWorld, -300f);
                client.ApplySpawnPositions(got);
                for (int i = 0; i < 2; i++)
                    Assert.Equal(hostPlayers[i].PlayerCharacter.Position, clientPlayers[i].PlayerCharacter.Position);
                for (int i = 0; i < 3; i++)
                {
                    Assert.Equal(hostWorld[i].Position, clientWorld[i].Position);
                    Assert.Null(clientWorld[i].Brain);
                    Assert.NotNull(hostWorld[i].Brain);
                }
                Assert.Equal(new Vector2(-300f, -300f), clientWorld[3].Position);
                Assert.Same(clientPlayers[1], client.LocalPlayer);
            }
        }

        static byte[] Kill(int victim, int attacker)
        {
            using (MemoryStream ms = new MemoryStream())
            using (BinaryWriter w = new BinaryWriter(ms))
            {
                w.Write((ushort)victim);
                w.Write((ushort)attacker);
                w.Write(5f); w.Write(6f); w.Write(0f);
                return ms.ToArray();
            }
        }

        static byte[] Stun(int victim)
        {
            using (MemoryStream ms = new MemoryStream())
            using (BinaryWriter w = new BinaryWriter(ms))
            {
                w.Write((ushort)victim);
                w.Write(5f); w.Write(6f); w.Write(0f);
                w.Write(3000);
                return ms.ToArray();
            }
        }

        [Fact]
        public void OnlyTheHostDecidesStunsAndKills()
        {
            using (GameHarness game = new GameHarness())
            {
                game.ToMainMenu();   // the sounds
                SetSession(false, ClientId, HostId);
                List<Player> players;
                List<Character> world;
                NetGameSession client = Round(out players, out world, 0f);
                Character hostNinja = players[0].PlayerCharacter, clientNinja = players[1].PlayerCharacter;
                int hp = clientNinja.HitPoints;

                // A peer's word on a kill or a stun counts for nothing, even its own.
                client.OnKillMessage(ClientId, Kill(1, 0));
                client.OnStunMessage(ClientId, Stun(2));
                Assert.Equal(hp, clientNinja.HitPoints);
                Assert.NotEqual(Character.CharacterState.IsStunning, world[0].CurrentCharacterState);

                // The host's counts, and scores the attacker; a repeated kill is not scored again.
                client.OnKillMessage(HostId, Kill(1, 0));
                client.OnKillMessage(HostId, Kill(1, 0));
                Assert.True(clientNinja.HitPoints <= 0);
                Assert.Equal(new Vector2(5f, 6f), clientNinja.Position);
                Assert.Equal(1, hostNinja.Score);
                client.OnStunMessage(HostId, Stun(2));
                Assert.Equal(Character.CharacterState.IsStunning, world[0].CurrentCharacterState);

                // A kill by the zone or a leaver (no attacker) and a mode without kill scores
                // raise no score.
                client.AttackerScoresOnKill = false;
                client.OnKillMessage(HostId, Kill(3, 1));
                client.OnKillMessage(HostId, Kill(0, NetGameSession.NoCharacter));
                Assert.True(world[1].HitPoints <= 0);
                Assert.True(hostNinja.HitPoints <= 0);
                Assert.Equal(0, clientNinja.Score);
            }
        }

        [Fact]
        public void KnightsVsNinjasTwoAgainstTwoCountsTheHostsResultInThePeersStats()
        {
            using (GameHarness game = new GameHarness())
            {
                game.ToMainMenu();
                List<Player> players = new List<Player>();
                for (int i = 0; i < 4; i++)
                    players.Add(new Player((PlayerIndex)i) { Team = i % 2 == 0 ? Team.Knight : Team.Ninja });
                OnlineKnightsVsNinjasScreen round = new OnlineKnightsVsNinjasScreen(players);
                int ninjaWins = Globals.NinjaScore;
                int ninjaStat = SteamManager.KvNFourPlayerNinjaVictories;

                // The host's RoundOver names the ninjas (slot 1): the peer's totals and stats count it.
                typeof(OnlineGameplayScreen).GetField("RemoteWinnerSlot", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(round, 1);
                typeof(OnlineKnightsVsNinjasScreen).GetMethod("ApplyRoundOverResults", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(round, null);
                Assert.Equal(ninjaWins + 1, Globals.NinjaScore);
                Assert.Equal(ninjaStat + 1, SteamManager.KvNFourPlayerNinjaVictories);
            }
        }
    }
}
