/*
 * Runs online play over Steam. A friends-only lobby holds the members, and lobby member data holds
 * each member's ready flag and team; game messages travel peer to peer through
 * SteamNetworkingMessages on one channel. Init must run first to register the Steam callbacks and
 * read an invite from the command line, and Update must then be called regularly to drain incoming
 * messages. The session moves from Offline to CreatingLobby or JoiningLobby, then to InLobby once
 * OnLobbyEnter succeeds; every failure or exit returns through ResetSession. Each lobby change
 * rebuilds Players from Steam's data and raises events for the game.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Steamworks;

namespace PlainSight
{
	/// <summary>
	/// One lobby member as this machine sees it. RebuildPlayerList rewrites Name, IsLocal, IsHost
	/// and IsReady from lobby data on every rebuild.
	/// </summary>
	public class NetworkPlayer
	{
		public CSteamID SteamId;
		public string Name;
		public bool IsLocal;
		public bool IsHost;
		public bool IsReady;
		public Team Team;
		// not a real steam player
		public bool IsFake;

		public override string ToString()
		{
			return Name + (IsHost ? " (host)" : "") + (IsReady ? " [ready]" : "");
		}
	}

	/// <summary>
	/// Steam lobbies + P2P data channel via Steamworks.NET.
	/// </summary>
	public static class NetworkManager
	{
		public enum SessionState
		{
			Offline,
			CreatingLobby,
			JoiningLobby,
			InLobby,
		}

		/// <summary>
		/// Also passed to CreateLobby as the lobby's member limit.
		/// </summary>
		public const int MaxPlayers = 8;
		/// <summary>
		/// Every send and receive uses this channel, so messages on other channels never reach
		/// ReceiveMessages.
		/// </summary>
		private const int Channel = 0;
		/// <summary>
		/// The host writes its game version under this lobby data key, and joiners compare their
		/// own version against it.
		/// </summary>
		private const string LobbyKeyVersion = "hips_version";
		private const string MemberKeyReady = "ready";
		private const string MemberKeyTeam = "team";

		public static SessionState State { get; private set; }
		public static bool IsOnline { get { return State == SessionState.InLobby; } }
		public static bool IsHost { get; private set; }
		public static CSteamID LobbyId { get; private set; }
		public static CSteamID HostId { get; private set; }
		public static CSteamID LocalId { get; private set; }
		public static NetworkPlayer LocalPlayer { get; private set; }
		/// <summary>
		/// After each rebuild the list is sorted host first, then by Steam ID; ResetSession empties
		/// it.
		/// </summary>
		public static List<NetworkPlayer> Players = new List<NetworkPlayer>();
		/// <summary>
		/// Set from +connect_lobby on the command line or from an overlay invite;
		/// AcceptPendingInvite consumes it.
		/// </summary>
		public static CSteamID PendingInviteLobby = CSteamID.Nil;

		public static event System.Action LobbyEntered;
		public static event System.Action<string> LobbyJoinFailed;
		public static event System.Action PlayerListChanged;
		public static event System.Action<string> SessionEnded;
		/// <summary>
		/// Raised once per message with the type byte, the sender, and the payload without its type
		/// byte.
		/// </summary>
		public static event System.Action<NetMessageType, CSteamID, byte[]> MessageReceived;

		/// <summary>
		/// Kept in static fields so the callbacks stay registered for the life of the program.
		/// </summary>
		private static Callback<LobbyEnter_t> cbLobbyEnter;
		private static Callback<LobbyChatUpdate_t> cbLobbyChatUpdate;
		private static Callback<LobbyDataUpdate_t> cbLobbyDataUpdate;
		private static Callback<GameLobbyJoinRequested_t> cbGameLobbyJoinRequested;
		private static Callback<SteamNetworkingMessagesSessionRequest_t> cbSessionRequest;
		private static CallResult<LobbyCreated_t> crLobbyCreated;

		private static string GameVersion
		{
			// Versions are compared as exact strings, so host and joiner need the same assembly
			// version.
			get { return typeof(NetworkManager).Assembly.GetName().Version.ToString(); }
		}

		public static bool IsAvailable
		{
			// Every public entry point checks this, so without Steam or unlocked online access all
			// calls do nothing.
			get { return SteamManager.IsInitialized && OnlineAccess.IsUnlocked; }
		}

		public static bool HasPendingInvite
		{
			get { return IsAvailable && PendingInviteLobby != CSteamID.Nil; }
		}

		public static void Init(string[] args)
		{
			if (!IsAvailable)
				return;

			LocalId = SteamUser.GetSteamID();
			cbLobbyEnter = Callback<LobbyEnter_t>.Create(OnLobbyEnter);
			cbLobbyChatUpdate = Callback<LobbyChatUpdate_t>.Create(OnLobbyChatUpdate);
			cbLobbyDataUpdate = Callback<LobbyDataUpdate_t>.Create(OnLobbyDataUpdate);
			cbGameLobbyJoinRequested = Callback<GameLobbyJoinRequested_t>.Create(OnGameLobbyJoinRequested);
			cbSessionRequest = Callback<SteamNetworkingMessagesSessionRequest_t>.Create(OnSessionRequest);
			crLobbyCreated = CallResult<LobbyCreated_t>.Create(OnLobbyCreated);

			// launched via a friend invite: the lobby id arrives in the command line
			for (int i = 0; i < args.Length - 1; i++)
			{
				ulong lobby;
				if (args[i] == "+connect_lobby" && ulong.TryParse(args[i + 1], out lobby))
					PendingInviteLobby = new CSteamID(lobby);
			}
		}

		public static void AcceptPendingInvite()
		{
			CSteamID lobby = PendingInviteLobby;
			// Cleared before joining so an invite is used only once, even when JoinLobby returns
			// early because a session is active.
			PendingInviteLobby = CSteamID.Nil;
			if (lobby != CSteamID.Nil)
				JoinLobby(lobby);
		}

		public static void Update()
		{
			if (!IsAvailable)
				return;
			ReceiveMessages();
		}

		public static void Shutdown()
		{
			if (State != SessionState.Offline)
				LeaveLobby();
		}

		public static void HostLobby()
		{
			if (!IsAvailable || State != SessionState.Offline)
				return;
			State = SessionState.CreatingLobby;
			SteamAPICall_t call = SteamMatchmaking.CreateLobby(ELobbyType.k_ELobbyTypeFriendsOnly, MaxPlayers);
			// The creation result goes to OnLobbyCreated. Entering the lobby arrives separately in
			// OnLobbyEnter while State is still CreatingLobby.
			crLobbyCreated.Set(call);
		}

		public static void JoinLobby(CSteamID lobbyId)
		{
			if (!IsAvailable || State != SessionState.Offline)
				return;
			State = SessionState.JoiningLobby;
			SteamMatchmaking.JoinLobby(lobbyId);
		}

		public static void LeaveLobby()
		{
			if (State == SessionState.Offline)
				return;
			// Sessions are closed before ResetSession empties Players, because CloseAllSessions
			// walks that list.
			CloseAllSessions();
			if (LobbyId.IsValid())
				SteamMatchmaking.LeaveLobby(LobbyId);
			ResetSession();
		}

		public static void InviteFriends()
		{
			if (IsOnline)
				SteamFriends.ActivateGameOverlayInviteDialog(LobbyId);
		}

		public static void SetReady(bool ready)
		{
			if (IsOnline)
				SteamMatchmaking.SetLobbyMemberData(LobbyId, MemberKeyReady, ready ? "1" : "0");
		}

		public static void SetTeam(Team team)
		{
			if (IsOnline)
				SteamMatchmaking.SetLobbyMemberData(LobbyId, MemberKeyTeam, ((int)team).ToString());
		}

		public static void SetJoinable(bool joinable)
		{
			if (IsOnline && IsHost)
				SteamMatchmaking.SetLobbyJoinable(LobbyId, joinable);
		}

		public static bool AllPlayersReady()
		{
			// An empty list counts as not ready, so a start check cannot pass before the list is
			// filled.
			if (Players.Count == 0)
				return false;
			foreach (NetworkPlayer p in Players)
				if (!p.IsReady)
					return false;
			return true;
		}

		public static void SendToHost(NetMessageType type, byte[] payload, bool reliable)
		{
			// Does nothing on the host.
			if (!IsOnline || IsHost)
				return;
			SendTo(HostId, type, payload, reliable);
		}

		public static void SendToAll(NetMessageType type, byte[] payload, bool reliable)
		{
			if (!IsOnline)
				return;
			foreach (NetworkPlayer p in Players)
				if (!p.IsLocal && !p.IsFake)
					SendTo(p.SteamId, type, payload, reliable);
		}

		public static void SendTo(CSteamID target, NetMessageType type, byte[] payload, bool reliable)
		{
			if (!IsOnline || target == LocalId)
				return;

			// Wire format: byte 0 is the type and the payload follows; a null payload sends only
			// the type byte.
			int payloadLength = payload == null ? 0 : payload.Length;
			int length = 1 + payloadLength;
			// The shared buffer grows to twice the needed size and never shrinks. Example: a
			// 1500-byte payload needs 1501 bytes and gets a 3002-byte buffer.
			if (SendBuffer.Length < length)
				SendBuffer = new byte[length * 2];
			// Only the low byte of the type value is sent.
			SendBuffer[0] = (byte)type;
			if (payloadLength > 0)
				Buffer.BlockCopy(payload, 0, SendBuffer, 1, payloadLength);

			SteamNetworkingIdentity identity = new SteamNetworkingIdentity();
			identity.SetSteamID(target);
			int flags = reliable ? Constants.k_nSteamNetworkingSend_Reliable : Constants.k_nSteamNetworkingSend_UnreliableNoDelay;

			// Pinned so the garbage collector cannot move the buffer while Steam reads through the
			// pointer; only the first length bytes are sent.
			GCHandle pin = GCHandle.Alloc(SendBuffer, GCHandleType.Pinned);
			try
			{
				SteamNetworkingMessages.SendMessageToUser(ref identity, pin.AddrOfPinnedObject(), (uint)length, flags, Channel);
			}
			finally
			{
				pin.Free();
			}
		}

		private static readonly IntPtr[] ReceiveBuffer = new IntPtr[64];
		private static byte[] SendBuffer = new byte[1024];

		private static void ReceiveMessages()
		{
			int count;
			// Pulls up to 64 messages per call and keeps looping only while a batch comes back
			// full.
			while ((count = SteamNetworkingMessages.ReceiveMessagesOnChannel(Channel, ReceiveBuffer, ReceiveBuffer.Length)) > 0)
			{
				for (int i = 0; i < count; i++)
				{
					IntPtr ptr = ReceiveBuffer[i];
					// The finally block also runs for messages skipped with continue, so each
					// native message is released once.
					try
					{
						SteamNetworkingMessage_t message = SteamNetworkingMessage_t.FromIntPtr(ptr);
						if (message.m_cbSize < 1)
							continue;

						CSteamID sender = message.m_identityPeer.GetSteamID();
						if (FindPlayer(sender) == null)
							continue; // not in this lobby (anymore)

						// Copied into managed arrays before the native message is released. The
						// payload is empty for a one-byte message.
						byte[] data = new byte[message.m_cbSize];
						Marshal.Copy(message.m_pData, data, 0, message.m_cbSize);
						NetMessageType type = (NetMessageType)data[0];
						byte[] payload = new byte[data.Length - 1];
						Buffer.BlockCopy(data, 1, payload, 0, payload.Length);

						if (MessageReceived != null)
							MessageReceived(type, sender, payload);
					}
					finally
					{
						SteamNetworkingMessage_t.Release(ptr);
					}
				}

				if (count < ReceiveBuffer.Length)
					break;
			}
		}

		private static void OnLobbyCreated(LobbyCreated_t result, bool ioFailure)
		{
			// A failed creation returns to Offline and is reported through LobbyJoinFailed.
			if (ioFailure || result.m_eResult != EResult.k_EResultOK)
			{
				ResetSession();
				if (LobbyJoinFailed != null)
					LobbyJoinFailed("Could not create lobby (" + result.m_eResult + ")");
				return;
			}
			CSteamID lobby = new CSteamID(result.m_ulSteamIDLobby);
			// Success only tags the lobby with the version; State and Players are set when
			// OnLobbyEnter arrives.
			SteamMatchmaking.SetLobbyData(lobby, LobbyKeyVersion, GameVersion);
		}

		private static void OnLobbyEnter(LobbyEnter_t data)
		{
			if (State != SessionState.CreatingLobby && State != SessionState.JoiningLobby)
			{
				// entered without going through our join flow; drop back out
				if (data.m_EChatRoomEnterResponse == (uint)EChatRoomEnterResponse.k_EChatRoomEnterResponseSuccess)
					SteamMatchmaking.LeaveLobby(new CSteamID(data.m_ulSteamIDLobby));
				return;
			}

			if (data.m_EChatRoomEnterResponse != (uint)EChatRoomEnterResponse.k_EChatRoomEnterResponseSuccess)
			{
				ResetSession();
				if (LobbyJoinFailed != null)
					LobbyJoinFailed("Could not join lobby (" + (EChatRoomEnterResponse)data.m_EChatRoomEnterResponse + ")");
				return;
			}

			LobbyId = new CSteamID(data.m_ulSteamIDLobby);
			HostId = SteamMatchmaking.GetLobbyOwner(LobbyId);
			IsHost = HostId == LocalId;
			// State is set before the version check so LeaveLobby, which returns early when
			// Offline, really leaves the Steam lobby. It also comes before SetReady, which writes
			// only while online.
			State = SessionState.InLobby;

			string version = SteamMatchmaking.GetLobbyData(LobbyId, LobbyKeyVersion);
			// The host never checks, and a lobby without a version key is accepted.
			if (!IsHost && !string.IsNullOrEmpty(version) && version != GameVersion)
			{
				LeaveLobby();
				if (LobbyJoinFailed != null)
					LobbyJoinFailed("Game version mismatch (host has " + version + ")");
				return;
			}

			// Everyone enters unready, which clears any stale flag.
			SetReady(false);
			RebuildPlayerList();
			if (LobbyEntered != null)
				LobbyEntered();
		}

		private static void OnLobbyChatUpdate(LobbyChatUpdate_t data)
		{
			if (!IsOnline || data.m_ulSteamIDLobby != (ulong)LobbyId)
				return;

			CSteamID changedUser = new CSteamID(data.m_ulSteamIDUserChanged);
			// Any host change without the Entered bit, such as leaving or disconnecting, ends the
			// session here; other members' changes only rebuild the list.
			if ((data.m_rgfChatMemberStateChange & (uint)EChatMemberStateChange.k_EChatMemberStateChangeEntered) == 0 &&
				changedUser == HostId)
			{
				LeaveLobby();
				if (SessionEnded != null)
					SessionEnded("The host left the game.");
				return;
			}

			RebuildPlayerList();
		}

		private static void OnLobbyDataUpdate(LobbyDataUpdate_t data)
		{
			if (!IsOnline || data.m_ulSteamIDLobby != (ulong)LobbyId)
				return;
			// Covers both lobby data and member data changes, such as another player's ready flag
			// or team.
			RebuildPlayerList();
		}

		private static void OnGameLobbyJoinRequested(GameLobbyJoinRequested_t data)
		{
			// An overlay invite leaves the current lobby and only stores the target; joining waits
			// for AcceptPendingInvite. SessionEnded(null) signals the end without a message.
			bool wasOnline = State != SessionState.Offline;
			if (wasOnline)
				LeaveLobby();
			PendingInviteLobby = data.m_steamIDLobby;
			if (wasOnline && SessionEnded != null)
				SessionEnded(null);
		}

		private static void OnSessionRequest(SteamNetworkingMessagesSessionRequest_t data)
		{
			// Messages from non-members are still dropped later, in ReceiveMessages.
			if (!IsOnline)
				return;
			SteamNetworkingIdentity remote = data.m_identityRemote;
			SteamNetworkingMessages.AcceptSessionWithUser(ref remote);
		}

		/// <summary>
		/// Accepting ahead of time lets messages from members who just joined come through without
		/// waiting for their session request.
		/// </summary>
		private static void AcceptSessionsForNewPeers(List<CSteamID> peers)
		{
			for (int i = 0; i < peers.Count; i++)
			{
				SteamNetworkingIdentity identity = new SteamNetworkingIdentity();
				identity.SetSteamID(peers[i]);
				SteamNetworkingMessages.AcceptSessionWithUser(ref identity);
			}
		}

		public static NetworkPlayer FindPlayer(CSteamID id)
		{
			foreach (NetworkPlayer p in Players)
				if (p.SteamId == id)
					return p;
			return null;
		}

		private static void RebuildPlayerList()
		{
			// Old objects are keyed by id so surviving members keep the same instance, including
			// its IsFake flag.
			Dictionary<CSteamID, NetworkPlayer> previous = new Dictionary<CSteamID, NetworkPlayer>();
			foreach (NetworkPlayer p in Players)
				previous[p.SteamId] = p;

			Players.Clear();
			LocalPlayer = null;
			List<CSteamID> newPeers = new List<CSteamID>();

			int members = SteamMatchmaking.GetNumLobbyMembers(LobbyId);
			for (int i = 0; i < members; i++)
			{
				CSteamID memberId = SteamMatchmaking.GetLobbyMemberByIndex(LobbyId, i);
				// reuse the player object from before the rebuild; only members
				// not seen before are new peers
				NetworkPlayer player;
				// Only members not seen before count as new peers, and the local player is
				// excluded.
				if (!previous.TryGetValue(memberId, out player))
				{
					player = new NetworkPlayer();
					player.SteamId = memberId;
					if (memberId != LocalId)
						newPeers.Add(memberId);
				}

				player.Name = SteamFriends.GetFriendPersonaName(memberId);
				player.IsLocal = memberId == LocalId;
				player.IsHost = memberId == HostId;
				player.IsReady = SteamMatchmaking.GetLobbyMemberData(LobbyId, memberId, MemberKeyReady) == "1";
				int teamCode;
				// Team changes only when the value parses, so a member without a team key keeps
				// the previous or default Team.
				if (int.TryParse(SteamMatchmaking.GetLobbyMemberData(LobbyId, memberId, MemberKeyTeam), out teamCode))
					player.Team = (Team)teamCode;

				if (player.IsLocal)
					LocalPlayer = player;
				Players.Add(player);
			}

			AcceptSessionsForNewPeers(newPeers);

			// host first, then by steam id (the same ordering on every machine)
			Players.Sort(delegate(NetworkPlayer a, NetworkPlayer b)
			{
				if (a.IsHost != b.IsHost)
					return a.IsHost ? -1 : 1;
				return ((ulong)a.SteamId).CompareTo((ulong)b.SteamId);
			});

			if (PlayerListChanged != null)
				PlayerListChanged();
		}

		private static void CloseAllSessions()
		{
			foreach (NetworkPlayer p in Players)
			{
				if (p.IsLocal || p.IsFake)
					continue;
				SteamNetworkingIdentity identity = new SteamNetworkingIdentity();
				identity.SetSteamID(p.SteamId);
				SteamNetworkingMessages.CloseSessionWithUser(ref identity);
			}
		}

		/// <summary>
		/// Raises PlayerListChanged so the game sees the empty list; it does not leave the Steam
		/// lobby itself.
		/// </summary>
		private static void ResetSession()
		{
			State = SessionState.Offline;
			IsHost = false;
			LobbyId = CSteamID.Nil;
			HostId = CSteamID.Nil;
			LocalPlayer = null;
			Players.Clear();
			if (PlayerListChanged != null)
				PlayerListChanged();
		}
	}
}
