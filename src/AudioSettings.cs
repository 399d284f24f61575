/*
 * Keeps the music and sound volumes as XML in the save container, read and written through an
 * IAsyncSaveDevice. Load reads the file only when it exists and passes the stream to LoadData,
 * which clamps both values into Effects; Load then calls Effects.ApplyVolume. Save passes SaveData
 * a stream, and SaveData serializes a new instance filled from Effects. All exceptions are caught
 * and ignored, so a failure leaves the current volumes in place.
 */
using System;
using System.IO;
using System.Xml.Serialization;
using EasyStorage;

namespace PlainSight
{
	public class AudioSettings
	{
		private const string Container = "HiddenInPlainSight";
		private const string FileName = "audio.sav";

		/// <summary>
		/// These defaults of 10 are used for any element missing from the file, because the
		/// serializer starts from a new instance.
		/// </summary>
		public int MusicVolume = 10;
		public int SoundVolume = 10;

		public static void Load(IAsyncSaveDevice device)
		{
			try
			{
				if (device.FileExists(Container, FileName))
					device.Load(Container, FileName, LoadData);
			}
			catch (Exception)
			{
			}

			Effects.ApplyVolume();
		}

		private static void LoadData(Stream stream)
		{
			try
			{
				XmlSerializer serializer = new XmlSerializer(typeof(AudioSettings));
				AudioSettings settings = (AudioSettings)serializer.Deserialize(stream);
				Effects.MusicVolume = Effects.ClampVolume(settings.MusicVolume);
				Effects.SoundVolume = Effects.ClampVolume(settings.SoundVolume);
			}
			catch (Exception)
			{
			}

			stream.Close();
		}

		public static void Save(IAsyncSaveDevice device)
		{
			try
			{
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
				AudioSettings settings = new AudioSettings();
				settings.MusicVolume = Effects.MusicVolume;
				settings.SoundVolume = Effects.SoundVolume;
				XmlSerializer serializer = new XmlSerializer(typeof(AudioSettings));
				serializer.Serialize(stream, settings);
			}
			catch (Exception)
			{
			}

			stream.Close();
		}
	}
}
