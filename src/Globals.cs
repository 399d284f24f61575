/*
 * Static fields shared by the whole game: content and graphics objects that startup code must
 * assign before anything loads or draws, the option settings, and totals kept across rounds.
 * Nothing here checks or clamps a value when it is assigned. ResetRoundTotals zeroes only the
 * totals; options and devices keep their values.
 */
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace PlainSight
{
    // Game-wide state: shared content and devices, the options and the run totals.
    public static class Globals
    {
        public static ContentManager ContentManager;
        /// <summary>
        /// Character's constructor builds the shared light texture only while this is non-null, so
        /// a character created before it is set gets a light whose texture is null.
        /// </summary>
        public static GraphicsDevice GraphicsDevice;
        public static SpriteBatch SpriteBatch;
        public static SpriteFont GameFont;
        public static SpriteFont MenuFont;
        public static SpriteFont InstructionFont;
        public static Krypton.KryptonEngine KryptonLightEngine;
        public static ProjectMercury.Renderers.SpriteBatchRenderer ParticleRenderer;

        public static string Language;
        /// <summary>
        /// Keeps the first three parts of the assembly version and drops the fourth, with "v" in
        /// front.
        /// </summary>
        public static string BuildVersion = "v" + typeof(Globals).Assembly.GetName().Version.ToString(3);
        public static bool Windowed = true;
        public static bool GameIsActive;
        public static bool DoLoadingScreenFlyAway;

        // Totals over the rounds played since the main menu was last shown.
        public static int RoundsPlayed;
        public static int AssassinationCount;
        public static int CoinsStolen;
        public static int KnightScore;
        public static int NinjaScore;

        // The options start at the recommended settings (OptionsMenuScreen's reset).
        public static bool OptionDeathRaceAICanRun = false;
        public static int OptionNinjaPartySmokeBombs = 1;
        public static bool OptionNinjaPartyStatues = true;
        public static int OptionNinjaPartyNPCCount = 30;
        public static int OptionRoundLength = 180;
        /// <summary>
        /// Character.Update multiplies this with each character's own VelocityFactor while it is
        /// Moving; at 1 and 1, a CharacterSpeed of 75 moves it 75 pixels per second.
        /// </summary>
        public static float OptionVelocityFactor = 1f;
        public static int OptionSniperShotCooldown = 900;
        public static int OptionSniperRadius = 100;
        public static int OptionCoinCount = 35;
        public static int OptionThiefNPCCount = 50;
        public static int OptionThiefAssassinShotCount = 3;
        public static int OptionAssassinNPCCount = 30;
        public static int OptionDeathRaceNPCCount = 20;
        public static int OptionDeathRaceShotCount = 1;
        public static int OptionKnightSpeed = 50;
        public static int OptionNinjaSpeed = 75;
        public static int OptionKingSpeed = 40;
        public static int OptionQueenSpeed = 40;
        public static int OptionPrincessSpeed = 40;

        /// <summary>
        /// Zeroes the five totals only; options and shared content are left as they are.
        /// </summary>
        public static void ResetRoundTotals()
        {
            RoundsPlayed = 0;
            AssassinationCount = 0;
            CoinsStolen = 0;
            KnightScore = 0;
            NinjaScore = 0;
        }
    }
}
