// Stand-in for Steamworks.NET (Steam cannot be had here): each process is one Steam user, stats live in
// memory, and lobbies and messages run over loopback TCP (Loopback.cs, Networking.cs).
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;

namespace Steamworks
{
	public struct CSteamID : IEquatable<CSteamID>
	{
		public static readonly CSteamID Nil = new CSteamID();
		public ulong m_SteamID;
		public CSteamID(ulong ulSteamID) { m_SteamID = ulSteamID; }
		/// <summary>
		/// Any nonzero id counts as valid here, whereas Steamworks.NET's IsValid also checks the
		/// id's account type and universe.
		/// </summary>
		public bool IsValid() { return m_SteamID != 0; }
		public static explicit operator ulong(CSteamID that) { return that.m_SteamID; }
		public static bool operator ==(CSteamID x, CSteamID y) { return x.m_SteamID == y.m_SteamID; }
		public static bool operator !=(CSteamID x, CSteamID y) { return x.m_SteamID != y.m_SteamID; }
		public bool Equals(CSteamID other) { return m_SteamID == other.m_SteamID; }
		public override bool Equals(object obj) { return obj is CSteamID && Equals((CSteamID)obj); }
		public override int GetHashCode() { return m_SteamID.GetHashCode(); }
		public override string ToString() { return m_SteamID.ToString(); }
	}

	public struct AppId_t
	{
		public uint m_AppId;
		public AppId_t(uint value) { m_AppId = value; }
	}

	public struct SteamAPICall_t
	{
		public ulong m_SteamAPICall;
	}

	public enum EResult { k_EResultOK = 1, k_EResultInvalidParam = 8 }
	public enum ELobbyType { k_ELobbyTypeFriendsOnly = 1 }
	public enum EChatRoomEnterResponse { k_EChatRoomEnterResponseSuccess = 1, k_EChatRoomEnterResponseDoesntExist = 2, k_EChatRoomEnterResponseNotAllowed = 3, k_EChatRoomEnterResponseFull = 4, k_EChatRoomEnterResponseError = 5 }
	public enum EChatMemberStateChange { k_EChatMemberStateChangeEntered = 1 }

	public static class Constants
	{
		public const int k_nSteamNetworkingSend_UnreliableNoDelay = 5;
		public const int k_nSteamNetworkingSend_Reliable = 8;
	}

	public sealed class Callback<T>
	{
		public delegate void DispatchDelegate(T param);
		private static readonly List<DispatchDelegate> Handlers = new List<DispatchDelegate>();

		public static Callback<T> Create(DispatchDelegate func)
		{
			Handlers.Add(func);
			return new Callback<T>();
		}

		internal static void Dispatch(T param)
		{
			foreach (DispatchDelegate handler in Handlers.ToArray())
				handler(param);
		}
	}

	public sealed class CallResult<T>
	{
		public delegate void APIDispatchDelegate(T param, bool bIOFailure);
		private APIDispatchDelegate Func;
		private ulong Handle;

		public CallResult(APIDispatchDelegate func = null) { Func = func; }
		public static CallResult<T> Create(APIDispatchDelegate func = null) { return new CallResult<T>(func); }

		// A new Set replaces the call this result waited for.
		public void Set(SteamAPICall_t hAPICall, APIDispatchDelegate func = null)
		{
			if (func != null)
				Func = func;
			SteamCore.CallResults.Remove(Handle);
			Handle = hAPICall.m_SteamAPICall;
			SteamCore.CallResults[Handle] = this;
		}

		internal void Complete(T param)
		{
			// This stub never passes true for bIOFailure; Steam passes true when a call's result
			// could not be fetched.
			if (Func != null)
				Func(param, false);
		}
	}

	// The process's fake Steam user and the callback queue that RunCallbacks empties on the game's thread.
	internal static class SteamCore
	{
		public const uint AppId = 480;
		public static readonly ulong UserId = 76561197960265728UL + (uint)Environment.ProcessId;
		public static readonly string UserName = "Player " + Environment.ProcessId;
		// Persona names of every lobby member seen, kept after they leave.
		public static readonly Dictionary<ulong, string> Names = new Dictionary<ulong, string>();
		public static readonly Dictionary<string, int> Stats = new Dictionary<string, int>();
		public static readonly Dictionary<ulong, object> CallResults = new Dictionary<ulong, object>();
		// Frames read by the socket threads (null frame: the link closed), handled in RunCallbacks.
		public static readonly ConcurrentQueue<KeyValuePair<Link, byte[]>> Inbox = new ConcurrentQueue<KeyValuePair<Link, byte[]>>();
		private static List<Action> Posted = new List<Action>();
		private static ulong LastCall;

		public static SteamAPICall_t NewCall()
		{
			return new SteamAPICall_t { m_SteamAPICall = ++LastCall };
		}

		public static void Post<T>(T value)
		{
			Posted.Add(() => Callback<T>.Dispatch(value));
		}

		// Delivers the result of an API call to its CallResult and, as Steam does, to Callback<T> handlers.
		public static void Complete<T>(SteamAPICall_t call, T value)
		{
			Posted.Add(() =>
			{
				object result;
				if (CallResults.TryGetValue(call.m_SteamAPICall, out result))
				{
					CallResults.Remove(call.m_SteamAPICall);
					((CallResult<T>)result).Complete(value);
				}
				Callback<T>.Dispatch(value);
			});
		}

		public static void Run()
		{
			KeyValuePair<Link, byte[]> item;
			while (Inbox.TryDequeue(out item))
				Loopback.Handle(item.Key, item.Value);
			List<Action> due = Posted;
			Posted = new List<Action>();
			foreach (Action action in due)
				action();
		}
	}

	public static class SteamAPI
	{
		/// <summary>
		/// This always succeeds and queues UserStatsReceived_t for the next RunCallbacks; Steam's
		/// Init returns false when the Steam client is not running.
		/// </summary>
		public static bool Init()
		{
			SteamCore.Post(new UserStatsReceived_t { m_nGameID = SteamCore.AppId, m_eResult = EResult.k_EResultOK });
			return true;
		}

		public static void RunCallbacks() { SteamCore.Run(); }
		public static void Shutdown() { Loopback.Leave(); }
	}

	public static class SteamUtils
	{
		/// <summary>
		/// This is a fixed id, not the id of the app that Steam started.
		/// </summary>
		public static AppId_t GetAppID() { return new AppId_t(SteamCore.AppId); }
	}

	public static class SteamApps
	{
		/// <summary>
		/// This is always "english", whereas Steam returns the language the user chose for the
		/// game.
		/// </summary>
		public static string GetCurrentGameLanguage() { return "english"; }
		// Nothing is bought here: online play stays locked.
		public static bool BIsDlcInstalled(AppId_t appID) { return false; }
		public static bool BIsSubscribedApp(AppId_t appID) { return false; }
	}

	public static class SteamUser
	{
		public static CSteamID GetSteamID() { return new CSteamID(SteamCore.UserId); }
	}

	public static class SteamUserStats
	{
		// The global figures are the ones this process holds.
		public static SteamAPICall_t RequestGlobalStats(int nHistoryDays)
		{
			SteamAPICall_t call = SteamCore.NewCall();
			SteamCore.Complete(call, new GlobalStatsReceived_t { m_eResult = EResult.k_EResultOK });
			return call;
		}

		public static bool SetStat(string pchName, int nData)
		{
			SteamCore.Stats[pchName] = nData;
			return true;
		}

		public static bool GetStat(string pchName, out int pData)
		{
			// An unknown name reads as 0 and still returns true; Steam returns false for a stat
			// the app does not define.
			SteamCore.Stats.TryGetValue(pchName, out pData);
			return true;
		}

		public static bool GetGlobalStat(string pchStatName, out long pData)
		{
			int value;
			SteamCore.Stats.TryGetValue(pchStatName, out value);
			pData = value;
			return true;
		}

		public static bool StoreStats()
		{
			// Nothing is uploaded; this only queues UserStatsStored_t for the next RunCallbacks.
			SteamCore.Post(new UserStatsStored_t { m_nGameID = SteamCore.AppId, m_eResult = EResult.k_EResultOK });
			return true;
		}
	}

	public static class SteamFriends
	{
		// There is no overlay: prints the argument with which a friend's game joins the lobby.
		public static void ActivateGameOverlayInviteDialog(CSteamID steamIDLobby)
		{
			Console.WriteLine("+connect_lobby " + steamIDLobby.m_SteamID);
		}

		public static string GetFriendPersonaName(CSteamID steamIDFriend)
		{
			string name;
			if (steamIDFriend.m_SteamID == SteamCore.UserId)
				return SteamCore.UserName;
			return SteamCore.Names.TryGetValue(steamIDFriend.m_SteamID, out name) ? name : "[unknown]";
		}
	}

	// Callback payloads
	public struct UserStatsReceived_t { public ulong m_nGameID; public EResult m_eResult; }
	public struct UserStatsStored_t { public ulong m_nGameID; public EResult m_eResult; }
	public struct GlobalStatsReceived_t { public EResult m_eResult; }
	public struct LobbyCreated_t { public EResult m_eResult; public ulong m_ulSteamIDLobby; }
	public struct LobbyEnter_t { public ulong m_ulSteamIDLobby; public uint m_EChatRoomEnterResponse; }
	public struct LobbyChatUpdate_t { public ulong m_ulSteamIDLobby; public ulong m_ulSteamIDUserChanged; public uint m_rgfChatMemberStateChange; }
	public struct LobbyDataUpdate_t { public ulong m_ulSteamIDLobby; }
	public struct GameLobbyJoinRequested_t { public CSteamID m_steamIDLobby; }
	public struct SteamNetworkingMessagesSessionRequest_t { public SteamNetworkingIdentity m_identityRemote; }
}
