// Stand-in for the SDL3 C# binding's clipboard calls: forwards them to the SDL2 library that MonoGame
// ships, initialises and pumps every frame (Linux name of the library).
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace SDL3
{
	public static class SDL
	{
		private const string Lib = "libSDL2-2.0.so.0";

		[DllImport(Lib, EntryPoint = "SDL_SetClipboardText")]
		private static extern int SetClipboardText(byte[] text);
		[DllImport(Lib, EntryPoint = "SDL_HasClipboardText")]
		private static extern int HasClipboardText();
		[DllImport(Lib, EntryPoint = "SDL_GetClipboardText")]
		private static extern IntPtr GetClipboardText();
		[DllImport(Lib, EntryPoint = "SDL_free")]
		private static extern void Free(IntPtr memory);

		public static bool SDL_SetClipboardText(string text)
		{
			return SetClipboardText(Encoding.UTF8.GetBytes((text ?? "") + "\0")) == 0;
		}

		public static bool SDL_HasClipboardText()
		{
			return HasClipboardText() != 0;
		}

		public static string SDL_GetClipboardText()
		{
			IntPtr text = GetClipboardText();
			if (text == IntPtr.Zero)
				return null;
			string result = Marshal.PtrToStringUTF8(text);
			Free(text);
			return result;
		}
	}
}
