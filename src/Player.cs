using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace PlainSight
{
    public class Player
    {
        public PlayerIndex PlayerIndex;
        public int Slot;
        public string PlayerName;

        public Character PlayerCharacter;
        public Sniper DeathRaceSniper;
        public Character TargetCharacter;
        /// <summary>Default colour per player slot.</summary>
        public static readonly Color[] SlotColors =
        {
            Color.Red, Color.Lime, Color.RoyalBlue, Color.Yellow,
            Color.Orange, Color.Magenta, Color.Cyan, Color.White
        };

        public Color PlayerColor;
        protected Texture2D OrbTexture;
        public Team Team;
        public Team OtherTeam;
        public int DeathRaceWins;
        public int NinjaPartyWins;
        public static LinkedList<Color> AllColors;

        public Player(PlayerIndex pi)
        {
            PlayerIndex = pi;
            Team = PlainSight.Team.PC;
            int slot = (int)pi;
            Slot = slot;
            PlayerColor = SlotColors[slot >= 0 && slot < SlotColors.Length ? slot : 0];
        }

        public void Update(GameTime gameTime)
        {
        }
        /// <summary>
        /// Sets the Player's Character's Direction from the 2D input.
        /// </summary>
        /// <param name="direction">Requested direction Vector2(right is positive).</param>
        internal void Move(Vector2 direction)
        {
            if (direction != Vector2.Zero) direction.Normalize();
            PlayerCharacter.Direction = direction;
            PlayerCharacter.CurrentCharacterState = Character.CharacterState.Moving;
        }

        internal void Stop()
        {
            PlayerCharacter.CurrentCharacterState = Character.CharacterState.Stopped;
        }

        public Color NextColor()
        {
            //LinkedList.Find is O(N)! the number of Colors defined are the constant: no problem.
            PlayerColor = AllColors.Find(PlayerColor).NextOrFirst().Value;
            return PlayerColor;
        }

        public Color PreviousColor()
        {
            //LinkedList.Find is O(N)! the number of Colors defined are the constant: no problem.
            PlayerColor = AllColors.Find(PlayerColor).PreviousOrLast().Value;
            return PlayerColor;
        }

    }
}
