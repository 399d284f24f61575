/*
 * Turns keyboard input on when any command-line argument, with leading dashes or slashes stripped,
 * matches "keyboard" ignoring case; both flags are reset first, so a null array leaves them false.
 */
using System;

namespace PlainSight
{
	public static class InputAccess
	{
		private const string EnableArgument = "keyboard";

		public static bool IsEnabled { get; private set; }

		public static bool TextEntryActive { get; set; }

		public static void Evaluate(string[] args)
		{
			IsEnabled = false;
			TextEntryActive = false;

			if (args == null)
				return;

			foreach (string arg in args)
			{
				if (arg != null && arg.TrimStart('-', '/').Equals(EnableArgument, StringComparison.OrdinalIgnoreCase))
					IsEnabled = true;
			}
		}
	}
}
