/*
 * Wraps Steamworks startup, callbacks and the two KvN four-player victory stats. Init starts the
 * API, records the app id and game language, registers the stats callbacks and requests global
 * stats. Update must then be called regularly so that RunCallbacks delivers those results.
 * RegisterKvNWin does nothing until OnUserStatsReceived has succeeded, so a win recorded before
 * the stats arrive is dropped rather than counted up from zero.
 */
using System;
using Steamworks;

namespace PlainSight
{
	public static class SteamManager
	{
		public static int KvNFourPlayerNinjaVictories;
		public static int KvNFourPlayerKnightVictories;
		public static long GlobalKvNFourPlayerNinjaVictories;
		public static long GlobalKvNFourPlayerKnightVictories;

		private static bool ValidStatsReceived;

		public static bool IsInitialized { get; private set; }

		public static uint AppID { get; private set; }

		public static bool Init()
		{
			bool initialized = false;

			try
			{
				initialized = SteamAPI.Init();

				// Call Init only once. A second successful call falls into the else branch and
				// clears IsInitialized.
				if (!IsInitialized && initialized)
				{
					IsInitialized = true;
					AppID = SteamUtils.GetAppID().m_AppId;
					Globals.Language = SteamApps.GetCurrentGameLanguage();

					Callback<UserStatsStored_t>.Create(OnUserStatsStored);
					Callback<UserStatsReceived_t>.Create(OnUserStatsReceived);

					CallResult<GlobalStatsReceived_t> globalStatsResult = new CallResult<GlobalStatsReceived_t>(OnGlobalStatsReceived);
					// Requests 60 days of global history; the CallResult routes the reply to
					// OnGlobalStatsReceived.
					SteamAPICall_t call = SteamUserStats.RequestGlobalStats(60);
					globalStatsResult.Set(call);
				}
				else
				{
					IsInitialized = false;
				}
			}
			catch (Exception)
			{
			}

			// An exception from Steam leaves IsInitialized as it was.
			return IsInitialized;
		}

		public static void Update()
		{
			SteamAPI.RunCallbacks();
		}

		public static void Shutdown()
		{
			if (IsInitialized)
				SteamAPI.Shutdown();
		}

		public static void RegisterKvNWin(bool KnightsWon)
		{
			if (!ValidStatsReceived)
				return;

			if (KnightsWon)
			{
				KvNFourPlayerKnightVictories++;
				SteamUserStats.SetStat("KvNFourPlayerKnightVictories", KvNFourPlayerKnightVictories);
			}
			else
			{
				KvNFourPlayerNinjaVictories++;
				SteamUserStats.SetStat("KvNFourPlayerNinjaVictories", KvNFourPlayerNinjaVictories);
			}

			// Each win is sent to Steam immediately through StoreStats.
			SteamUserStats.StoreStats();
		}

		public static void OnUserStatsReceived(UserStatsReceived_t pCallback)
		{
			if (pCallback.m_eResult == EResult.k_EResultOK)
			{
				// Both local counters are overwritten with Steam's values, discarding anything
				// counted before this point.
				SteamUserStats.GetStat("KvNFourPlayerNinjaVictories", out KvNFourPlayerNinjaVictories);
				SteamUserStats.GetStat("KvNFourPlayerKnightVictories", out KvNFourPlayerKnightVictories);
				ValidStatsReceived = true;
			}
		}

		private static void OnGlobalStatsReceived(GlobalStatsReceived_t pCallback, bool bIOFailure)
		{
			if (pCallback.m_eResult == EResult.k_EResultOK)
			{
				SteamUserStats.GetGlobalStat("KvNFourPlayerNinjaVictories", out GlobalKvNFourPlayerNinjaVictories);
				SteamUserStats.GetGlobalStat("KvNFourPlayerKnightVictories", out GlobalKvNFourPlayerKnightVictories);
			}
		}

		private static void OnUserStatsStored(UserStatsStored_t pCallback)
		{
			// An invalid-parameter result for this app is treated as a fresh load, which re-reads
			// both counters from Steam.
			if (AppID == pCallback.m_nGameID && pCallback.m_eResult == EResult.k_EResultInvalidParam)
			{
				OnUserStatsReceived(new UserStatsReceived_t { m_eResult = EResult.k_EResultOK, m_nGameID = AppID });
			}
		}
	}
}
