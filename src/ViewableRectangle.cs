/*
 * Computes a centred 16:9 rectangle for a display, and saves or restores ZoomedRectangle as XML in
 * the save container. A load that throws, whether in the device or in deserializing, sets
 * ZoomedRectangle to Rectangle.Empty.
 */
using System;
using System.IO;
using System.Xml.Serialization;
using EasyStorage;
using Microsoft.Xna.Framework;

namespace PlainSight
{
	public class ViewableRectangle
	{
		public static Rectangle ZoomedRectangle;

		/// <summary>
		/// Grows the rectangle in 16 by 9 steps while the next step still fits both dimensions,
		/// then centres it. For a 1366 by 768 display it stops at 1360 by 765 with an offset of (3,
		/// 1); a display smaller than 16 by 9 still gets 16 by 9, with a negative offset.
		/// </summary>
		public static Rectangle BestFit(int displayWidth, int displayHeight)
		{
			int width = 16;
			int height = 9;

			while (width + 16 <= displayWidth && height + 9 <= displayHeight)
			{
				width += 16;
				height += 9;
			}

			return new Rectangle((displayWidth - width) / 2, (displayHeight - height) / 2, width, height);
		}

		public static void LoadViewableRectangle(IAsyncSaveDevice device)
		{
			try
			{
				// Unlike the other settings, this load does not first check that the file exists,
				// so a missing file reaches the catch.
				device.Load("HiddenInPlainSight", "rectangle.sav", LoadViewableRectangleData);
			}
			catch (Exception)
			{
				ZoomedRectangle = Rectangle.Empty;
			}
		}

		private static void LoadViewableRectangleData(Stream stream)
		{
			ZoomedRectangle = new Rectangle(0, 0, ScreenManager.PictureWidth, ScreenManager.PictureHeight);
			XmlSerializer serializer = new XmlSerializer(typeof(Rectangle));

			try
			{
				ZoomedRectangle = (Rectangle)serializer.Deserialize(stream);
			}
			catch (Exception)
			{
				ZoomedRectangle = Rectangle.Empty;
			}

			stream.Close();
		}

		public static void SaveViewableRectangle(IAsyncSaveDevice device)
		{
			try
			{
				device.Save("HiddenInPlainSight", "rectangle.sav", SaveViewableRectangleData);
			}
			catch (Exception)
			{
			}
		}

		private static void SaveViewableRectangleData(Stream stream)
		{
			try
			{
				XmlSerializer serializer = new XmlSerializer(typeof(Rectangle));
				serializer.Serialize(stream, ZoomedRectangle);
				stream.Close();
			}
			catch (Exception)
			{
			}
		}
	}
}
