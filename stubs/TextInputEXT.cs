// Stand-in for FNA's TextInputEXT (an XNA extension MonoGame lacks): forwards MonoGame's
// GameWindow.TextInput characters to subscribers between StartTextInput and StopTextInput.
using System;

namespace Microsoft.Xna.Framework.Input
{
	public static class TextInputEXT
	{
		private static bool Started;

		public static event Action<char> TextInput;

		// The game calls this once with its window.
		public static void Attach(GameWindow window)
		{
			window.TextInput += delegate(object sender, TextInputEventArgs e)
			{
				if (Started && TextInput != null)
					TextInput(e.Character);
			};
		}

		public static void StartTextInput() { Started = true; }
		public static void StopTextInput() { Started = false; }
	}
}
