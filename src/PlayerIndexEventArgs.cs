/*
 * Carries the index of the player who triggered a menu event, so Selected handlers and OnCancel
 * know whose input it was.
 */
using System;
using Microsoft.Xna.Framework;

namespace PlainSight
{
    /// <summary>
    /// Custom event argument which includes the index of the player who
    /// triggered the event. This is used by the MenuEntry.Selected event.
    /// </summary>
    public class PlayerIndexEventArgs : EventArgs
    {
        public PlayerIndexEventArgs(PlayerIndex playerIndex)
        {
            this.playerIndex = playerIndex;
        }

        /// <summary>
        /// The index of the player who triggered this event.
        /// </summary>
        public PlayerIndex PlayerIndex
        {
            get { return playerIndex; }
        }
        /// <summary>
        /// Set only through the constructor and exposed read-only.
        /// </summary>
        PlayerIndex playerIndex;
    }
}
