/*
 * Sets IsUnlocked to true only when Steam is initialized and the DLC id is either installed or
 * subscribed; otherwise it is false.
 */
using Steamworks;

namespace PlainSight
{
	public static class OnlineAccess
	{
		private const uint OnlineDlcAppId = 0u;

		public static bool IsUnlocked { get; private set; }

		public static void Evaluate()
		{
			IsUnlocked = true;

			if (SteamManager.IsInitialized)
			{
				AppId_t dlc = new AppId_t(OnlineDlcAppId);
				IsUnlocked = SteamApps.BIsDlcInstalled(dlc) || SteamApps.BIsSubscribedApp(dlc);
			}
			else
			{
				IsUnlocked = false;
			}
		}
	}
}
