/*
 * Saves and restores the game options held in Globals as a single XML file in the save container.
 * Save passes SaveData to the device; SaveData copies every option out of Globals with
 * ReadFromGlobals and serializes the result. Load acts only when the file exists and passes
 * LoadData, which deserializes the file and writes every field back with ApplyToGlobals.
 * Exceptions are caught and ignored throughout, so a missing or corrupt file leaves Globals as
 * they were.
 */
using System;
using System.IO;
using System.Xml.Serialization;
using EasyStorage;

namespace PlainSight
{
	public class GameSettings
	{
		private const string Container = "HiddenInPlainSight";
		private const string FileName = "settings.sav";

		/// <summary>
		/// The field initializers are the values used for elements absent from the file;
		/// DeathRaceAICanRun has no initializer and so defaults to false.
		/// </summary>
		public bool DeathRaceAICanRun;
		public int NinjaPartySmokeBombs = 1;
		public bool NinjaPartyStatues = true;
		public int NinjaPartyNPCCount = 30;
		public int RoundLength = 180;
		public float VelocityFactor = 1f;
		public int SniperShotCooldown = 900;
		public int SniperRadius = 100;
		public int CoinCount = 35;
		public int ThiefNPCCount = 50;
		public int ThiefAssassinShotCount = 3;
		public int AssassinNPCCount = 30;
		public int DeathRaceNPCCount = 20;
		public int DeathRaceShotCount = 1;
		public int KnightSpeed = 50;
		public int NinjaSpeed = 75;
		public int KingSpeed = 40;
		public int QueenSpeed = 40;
		public int PrincessSpeed = 40;

		public static void Load(IAsyncSaveDevice device)
		{
			try
			{
				// With no file, Globals keep whatever values they already had.
				if (!device.FileExists(Container, FileName))
					return;

				device.Load(Container, FileName, LoadData);
			}
			catch (Exception)
			{
			}
		}

		private static void LoadData(Stream stream)
		{
			try
			{
				// A failed parse throws before ApplyToGlobals runs, so Globals are never left
				// partly overwritten.
				XmlSerializer serializer = new XmlSerializer(typeof(GameSettings));
				((GameSettings)serializer.Deserialize(stream)).ApplyToGlobals();
			}
			catch (Exception)
			{
			}

			// Closing after the try means the stream is closed whether or not deserializing
			// succeeded.
			stream.Close();
		}

		public static void Save(IAsyncSaveDevice device)
		{
			try
			{
				// The file is written whether or not it existed before, and a device failure is
				// not reported to the caller.
				device.Save(Container, FileName, SaveData);
			}
			catch (Exception)
			{
			}
		}

		private static void SaveData(Stream stream)
		{
			try
			{
				// A fresh instance is filled entirely from Globals, so its field defaults never
				// reach the file.
				GameSettings settings = new GameSettings();
				settings.ReadFromGlobals();
				XmlSerializer serializer = new XmlSerializer(typeof(GameSettings));
				serializer.Serialize(stream, settings);
			}
			catch (Exception)
			{
			}

			stream.Close();
		}

		/// <summary>
		/// Copies each Globals option into the matching field, just before SaveData serializes this
		/// instance.
		/// </summary>
		private void ReadFromGlobals()
		{
			NinjaPartySmokeBombs = Globals.OptionNinjaPartySmokeBombs;
			NinjaPartyStatues = Globals.OptionNinjaPartyStatues;
			NinjaPartyNPCCount = Globals.OptionNinjaPartyNPCCount;
			RoundLength = Globals.OptionRoundLength;
			VelocityFactor = Globals.OptionVelocityFactor;
			SniperShotCooldown = Globals.OptionSniperShotCooldown;
			SniperRadius = Globals.OptionSniperRadius;
			CoinCount = Globals.OptionCoinCount;
			ThiefNPCCount = Globals.OptionThiefNPCCount;
			ThiefAssassinShotCount = Globals.OptionThiefAssassinShotCount;
			AssassinNPCCount = Globals.OptionAssassinNPCCount;
			DeathRaceNPCCount = Globals.OptionDeathRaceNPCCount;
			DeathRaceShotCount = Globals.OptionDeathRaceShotCount;
			DeathRaceAICanRun = Globals.OptionDeathRaceAICanRun;
			KnightSpeed = Globals.OptionKnightSpeed;
			NinjaSpeed = Globals.OptionNinjaSpeed;
			KingSpeed = Globals.OptionKingSpeed;
			QueenSpeed = Globals.OptionQueenSpeed;
			PrincessSpeed = Globals.OptionPrincessSpeed;
		}

		/// <summary>
		/// This is the reverse of ReadFromGlobals. An option only survives a save and load cycle if
		/// both methods list it; a field added to only one is either saved but never restored, or
		/// restored from its default.
		/// </summary>
		private void ApplyToGlobals()
		{
			Globals.OptionNinjaPartySmokeBombs = NinjaPartySmokeBombs;
			Globals.OptionNinjaPartyStatues = NinjaPartyStatues;
			Globals.OptionNinjaPartyNPCCount = NinjaPartyNPCCount;
			Globals.OptionRoundLength = RoundLength;
			Globals.OptionVelocityFactor = VelocityFactor;
			Globals.OptionSniperShotCooldown = SniperShotCooldown;
			Globals.OptionSniperRadius = SniperRadius;
			Globals.OptionCoinCount = CoinCount;
			Globals.OptionThiefNPCCount = ThiefNPCCount;
			Globals.OptionThiefAssassinShotCount = ThiefAssassinShotCount;
			Globals.OptionAssassinNPCCount = AssassinNPCCount;
			Globals.OptionDeathRaceNPCCount = DeathRaceNPCCount;
			Globals.OptionDeathRaceShotCount = DeathRaceShotCount;
			Globals.OptionDeathRaceAICanRun = DeathRaceAICanRun;
			Globals.OptionKnightSpeed = KnightSpeed;
			Globals.OptionNinjaSpeed = NinjaSpeed;
			Globals.OptionKingSpeed = KingSpeed;
			Globals.OptionQueenSpeed = QueenSpeed;
			Globals.OptionPrincessSpeed = PrincessSpeed;
		}
	}
}
