using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace PlainSight
{
    // The pages of a game's instructions are whole-screen plates. Text and button glyphs sit
    // on top, captioning the part of each plate designed to carry them.
    public static class InstructionScreens
    {
        // The plates' resolution.
        public const float Width = 1280f;
        public const float Height = 720f;

        public static Texture2D Plate(GameMode mode)
        {
            return Globals.ContentManager.Load<Texture2D>("images\\" + PlateAsset(mode));
        }

        // Loads every plate ahead of use.
        public static void Preload()
        {
            foreach (GameMode mode in Enum.GetValues(typeof(GameMode)))
            {
                Plate(mode);
            }
        }

        private static string PlateAsset(GameMode mode)
        {
            switch (mode)
            {
                case GameMode.NinjaParty: return "ninjapartyinstructionsplate";
                case GameMode.NinjaParty2: return "ninjapartyinstructionsplate";
                case GameMode.CatchAThief: return "catchathiefinstructionsplate";
                case GameMode.KnightsVsNinjas: return "knightsvsninjasinstructionsplate";
                case GameMode.Assassin: return "assassininstructionsplate";
                case GameMode.DeathRace: return "deathraceinstructionsplate";
                default: return "ninjabattlegroundinstructionsplate";
            }
        }

        // The instructions' text and glyphs, in the game's own coordinates.
        public static void DrawCaptions(SpriteBatch sb, GameMode mode)
        {
            switch (mode)
            {
                case GameMode.NinjaParty: NinjaPartyGameplayScreen.DrawNinjaPartyInstructions(sb, true); break;
                case GameMode.NinjaParty2: NinjaPartyGameplayScreen.DrawNinjaPartyInstructions(sb, false); break;
                case GameMode.CatchAThief: CatchAThiefGameplayScreen.DrawCatchAThiefInstructions(sb); break;
                case GameMode.KnightsVsNinjas: KnightsVsNinjasGameplayScreen.DrawKnightsVsNinjasInstructions(sb); break;
                case GameMode.Assassin: AssassinGameplayScreen.DrawAssassinInstructions(sb); break;
                case GameMode.DeathRace: DeathRaceGameplayScreen.DrawDeathRaceInstructions(sb); break;
                default: NinjaBattlegroundGameplayScreen.DrawNinjaBattlegroundInstructions(sb); break;
            }
        }

        // The plate and its captions: the whole page as the game itself shows it.
        public static void Draw(SpriteBatch sb, GameMode mode)
        {
            sb.Draw(Plate(mode), Vector2.Zero, Color.White);
            DrawCaptions(sb, mode);
        }

        // The whole page scaled down into a rectangle, in a batch of its own.
        public static void DrawThumbnail(SpriteBatch sb, GameMode mode, Rectangle destination)
        {
            Matrix transform = Matrix.CreateScale(destination.Width / Width) * Matrix.CreateTranslation(destination.X, destination.Y, 0f);
            sb.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, null, null, null, null, transform);
            Draw(sb, mode);
            sb.End();
        }
    }
}
