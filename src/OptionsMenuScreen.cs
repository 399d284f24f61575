/*
 * Edits game settings held in static Globals fields, plus the audio volumes, by stepping the
 * highlighted entry down with left or up with right and wrapping at each end of its range.
 * HandleInput changes values and then rebuilds every entry label with SetMenuEntryText. Update
 * runs a hold-to-repeat timer that gates the shared CanAct flag, so a held direction repeats
 * faster the longer it is held. Leaving through Back or cancel saves GameSettings and
 * AudioSettings to the storage device. UpdateMenuEntryLocations lays entries out in two columns
 * with centred header and footer rows, and the panel, title and entries all slide in from the left
 * during the transition.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using System;

namespace PlainSight
{
    internal class OptionsMenuScreen : MenuScreen
    {
        /// <summary>
        /// Displacement at full transition: (-1000, 0) is scaled by the square of
        /// TransitionPosition, so the panel, title and entries start 1000 pixels to the left and
        /// settle at their rest positions.
        /// </summary>
        private Vector2 offset;

        private Texture2D PanelTexture;

        private MenuEntry ResetDefaultsMenuEntry;

        private VolumeMenuEntry MusicVolumeMenuEntry;
        private VolumeMenuEntry SoundVolumeMenuEntry;

        private MenuEntry AdjustScreenMenuEntry;

        /// <summary>
        /// Built with empty text; SetMenuEntryText writes their labels from the current Globals
        /// values.
        /// </summary>
        MenuEntry NinjaSmokeBombsMenuEntry;
        MenuEntry TimerLengthMenuEntry;
        MenuEntry SniperCooldownMenuEntry;
        MenuEntry SniperRadiusMenuEntry;
        MenuEntry NinjaStatuesMenuEntry;
        MenuEntry VelocityMenuEntry;
        MenuEntry CoinCountMenuEntry;
        MenuEntry ThiefNPCCountMenuEntry;
        MenuEntry AssassinNPCCountMenuEntry;
        MenuEntry DeathRaceNPCCountMenuEntry;
        MenuEntry NinjaPartyNPCCountMenuEntry;
        MenuEntry DeathRaceShotCountMenuEntry;
        MenuEntry ThiefAssassinShotCountMenuEntry;
        MenuEntry DeathRaceAICanRunMenuEntry;

        MenuEntry KvNKnightSpeedMenuEntry;
        MenuEntry KvNNinjaSpeedMenuEntry;
        MenuEntry KvNKingSpeedMenuEntry;
        MenuEntry KvNQueenSpeedMenuEntry;
        MenuEntry KvNPrincessSpeedMenuEntry;

        private MenuEntry back;

        /// <summary>
        /// OnCancel only checks whether this is a MainMenuScreen, and then adds a new main menu
        /// instead of reusing this instance; for any other screen nothing is added on exit.
        /// </summary>
        private MenuScreen ScreenToAddOnExit;

        /// <summary>
        /// Milliseconds left before a held direction may act again; Update counts it down only
        /// while a direction is held and CanAct is false.
        /// </summary>
        private int MenuDelayTimer;
        /// <summary>
        /// Counts repeats during one hold; it picks which delay comes next and is cleared on
        /// release.
        /// </summary>
        private int MenuDelay1Counter;
        private int MenuDelayTimerDelay1;
        private int MenuDelayTimerDelay2;
        private int MenuDelayTimerDelay3;
        /// <summary>
        /// Cleared at the start of every HandleInput and set again if left or right is held, so
        /// Update sees whether a direction was held in the latest input pass.
        /// </summary>
        bool ButtonIsDown;
        /// <summary>
        /// True when the next left/right press may change a value; each step sets it false, and
        /// Update sets it true again.
        /// </summary>
        bool CanAct;

        /// <summary>
        /// Pushes the screen-adjustment screen for the player who chose the entry; this screen is
        /// not exited.
        /// </summary>
        private void AdjustScreenMenuEntry_Selected(object sender, PlayerIndexEventArgs e)
        {
            ScreenManager.AddScreen(new AdjustmentScreen(), e.PlayerIndex);
        }

        /// <summary>
        /// Restores each listed option to a fixed value. Volumes are left alone and nothing is
        /// saved here; saving happens in OnCancel. Labels pick up the new values at the end of the
        /// next HandleInput.
        /// </summary>
        void ResetDefaultsMenuEntry_Selected(object sender, PlayerIndexEventArgs e)
        {
            Globals.OptionNinjaPartySmokeBombs = 1;
            Globals.OptionNinjaPartyStatues = true;
            Globals.OptionRoundLength = 180;
            Globals.OptionSniperShotCooldown = 900;
            Globals.OptionSniperRadius = 100;
            Globals.OptionVelocityFactor = 1;
            Globals.OptionCoinCount = 35;
            Globals.OptionThiefNPCCount = 50;
            Globals.OptionAssassinNPCCount = 30;
            Globals.OptionDeathRaceNPCCount = 20;
            Globals.OptionDeathRaceShotCount = 1;
            Globals.OptionThiefAssassinShotCount = 3;
            Globals.OptionDeathRaceAICanRun = false;
            Globals.OptionNinjaPartyNPCCount = 30;

            Globals.OptionNinjaSpeed = 75;
            Globals.OptionKnightSpeed = 50;
            Globals.OptionKingSpeed = 40;
            Globals.OptionQueenSpeed = 40;
            Globals.OptionPrincessSpeed = 40;
        }
        
        /// <summary>
        /// The order in which entries are added to MenuEntries drives the layout in ColumnOf:
        /// indexes 0 and 1 share a row, index 2 is centred, the last two are centred, and the rest
        /// alternate left and right starting with the round timer. With these 24 entries the
        /// assassin count, at index 21, ends up alone in the left column.
        /// </summary>
        public OptionsMenuScreen(MenuScreen returnScreen) : base("Options")
        {
            // Delays in milliseconds for held-direction repeat: 150 for the first repeats, 100
            // after the second, then 50.
            MenuDelayTimer = 300;
            MenuDelayTimerDelay1 = 150;
            MenuDelayTimerDelay2 = 100;
            MenuDelayTimerDelay3 = 50;

            ScreenToAddOnExit = returnScreen;

            TransitionOnTime = TimeSpan.FromMilliseconds(500);
            offset = new Vector2(-1000, 0);

            ResetDefaultsMenuEntry = new MenuEntry("Reset To Recommended Settings");

            MusicVolumeMenuEntry = new VolumeMenuEntry("Music Volume", VolumeMenuEntry.Channel.Music);
            SoundVolumeMenuEntry = new VolumeMenuEntry("Sound Volume", VolumeMenuEntry.Channel.Sound);

            AdjustScreenMenuEntry = new MenuEntry("Adjust Screen");

            NinjaSmokeBombsMenuEntry = new MenuEntry(string.Empty);
            TimerLengthMenuEntry = new MenuEntry(string.Empty);
            NinjaStatuesMenuEntry = new MenuEntry(string.Empty);
            SniperCooldownMenuEntry = new MenuEntry(string.Empty);
            SniperRadiusMenuEntry = new MenuEntry(string.Empty);
            VelocityMenuEntry = new MenuEntry(string.Empty);
            CoinCountMenuEntry = new MenuEntry(string.Empty);
            ThiefNPCCountMenuEntry = new MenuEntry(string.Empty);
            AssassinNPCCountMenuEntry = new MenuEntry(string.Empty);
            DeathRaceNPCCountMenuEntry = new MenuEntry(string.Empty);
            DeathRaceShotCountMenuEntry = new MenuEntry(string.Empty);
            ThiefAssassinShotCountMenuEntry = new MenuEntry(string.Empty);
            DeathRaceAICanRunMenuEntry = new MenuEntry(string.Empty);
            NinjaPartyNPCCountMenuEntry = new MenuEntry(string.Empty);

            KvNKingSpeedMenuEntry = new MenuEntry(string.Empty);
            KvNKnightSpeedMenuEntry = new MenuEntry(string.Empty);
            KvNNinjaSpeedMenuEntry = new MenuEntry(string.Empty);
            KvNPrincessSpeedMenuEntry = new MenuEntry(string.Empty);
            KvNQueenSpeedMenuEntry = new MenuEntry(string.Empty);

            back = new MenuEntry("Back");

            // Labels are filled before the entries are listed, so they never show empty text.
            SetMenuEntryText();

            // Back is wired to the base cancel handler, while Reset and Adjust Screen get their
            // own handlers; the value entries have no Selected handler and change only through
            // left/right.
            back.Selected += OnCancel;
            ResetDefaultsMenuEntry.Selected += ResetDefaultsMenuEntry_Selected;
            AdjustScreenMenuEntry.Selected += AdjustScreenMenuEntry_Selected;

            MenuEntries.Add(MusicVolumeMenuEntry);
            MenuEntries.Add(SoundVolumeMenuEntry);
            MenuEntries.Add(AdjustScreenMenuEntry);
            MenuEntries.Add(TimerLengthMenuEntry);
            MenuEntries.Add(VelocityMenuEntry);
            MenuEntries.Add(SniperCooldownMenuEntry);
            MenuEntries.Add(SniperRadiusMenuEntry);
            MenuEntries.Add(NinjaPartyNPCCountMenuEntry);
            MenuEntries.Add(NinjaSmokeBombsMenuEntry);
            MenuEntries.Add(NinjaStatuesMenuEntry);
            MenuEntries.Add(CoinCountMenuEntry);
            MenuEntries.Add(ThiefNPCCountMenuEntry);
            MenuEntries.Add(ThiefAssassinShotCountMenuEntry);
            MenuEntries.Add(DeathRaceNPCCountMenuEntry);
            MenuEntries.Add(DeathRaceShotCountMenuEntry);
            MenuEntries.Add(DeathRaceAICanRunMenuEntry);
            MenuEntries.Add(KvNKnightSpeedMenuEntry);
            MenuEntries.Add(KvNNinjaSpeedMenuEntry);
            MenuEntries.Add(KvNKingSpeedMenuEntry);
            MenuEntries.Add(KvNQueenSpeedMenuEntry);
            MenuEntries.Add(KvNPrincessSpeedMenuEntry);
            MenuEntries.Add(AssassinNPCCountMenuEntry);
            MenuEntries.Add(ResetDefaultsMenuEntry);
            MenuEntries.Add(back);
        }

        public override void LoadContent()
        {
            base.LoadContent();

            PanelTexture = Globals.ContentManager.Load<Texture2D>(@"images/panel");

            // Assigned after base.LoadContent, so any font the base sets there is replaced by the
            // options font.
            Font = Globals.ContentManager.Load<SpriteFont>(@"fonts/optionsmenufont");
        }

        /// <summary>
        /// The base handles menu navigation, select and cancel first; this override adds left/right
        /// editing of the selected entry. GetLeftThumbstick reads ControllingPlayer.Value, so the
        /// screen needs a controlling player, since reading Value on a null nullable throws.
        /// </summary>
        public override void HandleInput(InputState input)
        {
            base.HandleInput(input);

            ButtonIsDown = false;

            // A left press counts from the D-pad, the Left key, or the thumbstick pushed past
            // -0.75 on X.
            if (input.IsButtonDown(Buttons.DPadLeft, ControllingPlayer, out PlayerIndex playerIndex) ||
                input.IsKeyDown(Keys.Left, ControllingPlayer, out playerIndex) ||
                input.GetLeftThumbstick(ControllingPlayer.Value).X < -0.75f)
            {
                ButtonIsDown = true;
                if (CanAct)
                {
                    // Volume entries play the sound only when Adjust returns true. Every other
                    // entry except Back and Adjust Screen plays it on each step.
                    if (SelectedEntry is VolumeMenuEntry)
                    {
                        VolumeMenuEntry menuItem = SelectedEntry as VolumeMenuEntry;

                        if (menuItem.Adjust(-1)) { Effects.StunSound.Play(); }
                    }
                    else if (SelectedEntry != back && SelectedEntry != AdjustScreenMenuEntry) { Effects.StunSound.Play(); }

                    if (SelectedEntry == NinjaSmokeBombsMenuEntry)
                    {
                        // Smoke bombs range 0 to 1000: stepping below 0 wraps to 1000.
                        Globals.OptionNinjaPartySmokeBombs--;
                        if (Globals.OptionNinjaPartySmokeBombs < 0) { Globals.OptionNinjaPartySmokeBombs = 1000; }
                    }
                    if (SelectedEntry == NinjaStatuesMenuEntry) { Globals.OptionNinjaPartyStatues = !Globals.OptionNinjaPartyStatues; }
                    if (SelectedEntry == DeathRaceAICanRunMenuEntry) { Globals.OptionDeathRaceAICanRun = !Globals.OptionDeathRaceAICanRun; }
                    if (SelectedEntry == TimerLengthMenuEntry)
                    {
                        // Steps 30 seconds within 30 to 3600; 30 minus 30 gives 0, which is below
                        // 30, so it wraps to 3600.
                        Globals.OptionRoundLength -= 30;
                        if (Globals.OptionRoundLength < 30) { Globals.OptionRoundLength = 3600; }
                    }
                    if (SelectedEntry == VelocityMenuEntry)
                    {
                        // Steps 0.1 within about 0.1 to 15. The 0.08 threshold sits below the
                        // smallest step, so a float that is 0.1 give or take rounding survives,
                        // and the next step down to near 0 wraps to 15.
                        Globals.OptionVelocityFactor -= 0.1f;
                        if (Globals.OptionVelocityFactor < 0.08f) { Globals.OptionVelocityFactor = 15; }
                    }
                    if (SelectedEntry == CoinCountMenuEntry)
                    {
                        Globals.OptionCoinCount--;
                        if (Globals.OptionCoinCount < 1) { Globals.OptionCoinCount = 1000; }
                    }
                    if (SelectedEntry == SniperCooldownMenuEntry)
                    {
                        // Steps 100 within 100 to 10000; the label divides by 1000, so 900 shows
                        // as 0.9.
                        Globals.OptionSniperShotCooldown -= 100;
                        if (Globals.OptionSniperShotCooldown < 100) { Globals.OptionSniperShotCooldown = 10000; }
                    }
                    if (SelectedEntry == SniperRadiusMenuEntry)
                    {
                        // Steps 10 within 10 to 1000.
                        Globals.OptionSniperRadius -= 10;
                        if (Globals.OptionSniperRadius < 10) { Globals.OptionSniperRadius = 1000; }
                    }
                    if (SelectedEntry == ThiefNPCCountMenuEntry)
                    {
                        // Each count below has range 1 to 1000 and wraps from 1 down to 1000.
                        Globals.OptionThiefNPCCount--;
                        if (Globals.OptionThiefNPCCount < 1) { Globals.OptionThiefNPCCount = 1000; }
                    }
                    if (SelectedEntry == AssassinNPCCountMenuEntry)
                    {
                        Globals.OptionAssassinNPCCount--;
                        if (Globals.OptionAssassinNPCCount < 1) { Globals.OptionAssassinNPCCount = 1000; }
                    }
                    if (SelectedEntry == NinjaPartyNPCCountMenuEntry)
                    {
                        Globals.OptionNinjaPartyNPCCount--;
                        if (Globals.OptionNinjaPartyNPCCount < 1) { Globals.OptionNinjaPartyNPCCount = 1000; }
                    }
                    if (SelectedEntry == DeathRaceNPCCountMenuEntry)
                    {
                        Globals.OptionDeathRaceNPCCount--;
                        if (Globals.OptionDeathRaceNPCCount < 1) { Globals.OptionDeathRaceNPCCount = 1000; }
                    }
                    if (SelectedEntry == DeathRaceShotCountMenuEntry)
                    {
                        Globals.OptionDeathRaceShotCount--;
                        if (Globals.OptionDeathRaceShotCount < 1) { Globals.OptionDeathRaceShotCount = 1000; }
                    }
                    if (SelectedEntry == ThiefAssassinShotCountMenuEntry)
                    {
                        Globals.OptionThiefAssassinShotCount--;
                        if (Globals.OptionThiefAssassinShotCount < 1) { Globals.OptionThiefAssassinShotCount = 1000; }
                    }

                    if (SelectedEntry == KvNPrincessSpeedMenuEntry)
                    {
                        // Each speed below steps by 1 within 1 to 1200 and wraps from 1 down to
                        // 1200.
                        Globals.OptionPrincessSpeed--;
                        if (Globals.OptionPrincessSpeed < 1) { Globals.OptionPrincessSpeed = 1200; }
                    }
                    if (SelectedEntry == KvNQueenSpeedMenuEntry)
                    {
                        Globals.OptionQueenSpeed--;
                        if (Globals.OptionQueenSpeed < 1) { Globals.OptionQueenSpeed = 1200; }
                    }
                    if (SelectedEntry == KvNNinjaSpeedMenuEntry)
                    {
                        Globals.OptionNinjaSpeed--;
                        if (Globals.OptionNinjaSpeed < 1) { Globals.OptionNinjaSpeed = 1200; }
                    }
                    if (SelectedEntry == KvNKnightSpeedMenuEntry)
                    {
                        Globals.OptionKnightSpeed--;
                        if (Globals.OptionKnightSpeed < 1) { Globals.OptionKnightSpeed = 1200; }
                    }
                    if (SelectedEntry == KvNKingSpeedMenuEntry)
                    {
                        Globals.OptionKingSpeed--;
                        if (Globals.OptionKingSpeed < 1) { Globals.OptionKingSpeed = 1200; }
                    }

                    // One step per press: CanAct stays false until Update re-arms it. If left and
                    // right are both held, the left step clears CanAct first, so the right block
                    // does nothing.
                    CanAct = false;
                }
            }
            // Right mirrors left: a value below its maximum steps up, and a value at or above it
            // wraps to the minimum, so the maximum itself can be reached.
            if (input.IsButtonDown(Buttons.DPadRight, ControllingPlayer, out playerIndex) ||
                input.IsKeyDown(Keys.Right, ControllingPlayer, out playerIndex) ||
                input.GetLeftThumbstick(ControllingPlayer.Value).X > 0.75f)
            {
                ButtonIsDown = true;
                if (CanAct)
                {
                    if (SelectedEntry is VolumeMenuEntry)
                    {
                        VolumeMenuEntry menuItem = SelectedEntry as VolumeMenuEntry;

                        if (menuItem.Adjust(1)) { Effects.StunSound.Play(); }
                    }
                    else if (SelectedEntry != back && SelectedEntry != AdjustScreenMenuEntry) { Effects.StunSound.Play(); }

                    if (SelectedEntry == NinjaSmokeBombsMenuEntry)
                    {
                        // At 1000 the next step wraps to 0, the same lower bound the left step
                        // uses.
                        if (Globals.OptionNinjaPartySmokeBombs < 1000) { Globals.OptionNinjaPartySmokeBombs++; } else { Globals.OptionNinjaPartySmokeBombs = 0; }
                    }
                    if (SelectedEntry == NinjaStatuesMenuEntry) { Globals.OptionNinjaPartyStatues = !Globals.OptionNinjaPartyStatues; }
                    if (SelectedEntry == DeathRaceAICanRunMenuEntry) { Globals.OptionDeathRaceAICanRun = !Globals.OptionDeathRaceAICanRun; }
                    if (SelectedEntry == TimerLengthMenuEntry)
                    {
                        // Example: 3570 plus 30 gives 3600; the next right press finds 3600 not
                        // below 3600 and wraps to 30.
                        if (Globals.OptionRoundLength < 3600) { Globals.OptionRoundLength += 30; } else { Globals.OptionRoundLength = 30; }
                    }
                    if (SelectedEntry == VelocityMenuEntry)
                    {
                        // Wraps to 0.1 once the factor reaches 15 or more.
                        if (Globals.OptionVelocityFactor < 15) { Globals.OptionVelocityFactor += 0.1f; } else { Globals.OptionVelocityFactor = 0.1f; }
                    }
                    if (SelectedEntry == CoinCountMenuEntry)
                    {
                        if (Globals.OptionCoinCount < 1000) { Globals.OptionCoinCount++; } else { Globals.OptionCoinCount = 1; }
                    }
                    if (SelectedEntry == SniperCooldownMenuEntry)
                    {
                        if (Globals.OptionSniperShotCooldown < 10000) { Globals.OptionSniperShotCooldown += 100; } else { Globals.OptionSniperShotCooldown = 100; }
                    }
                    if (SelectedEntry == SniperRadiusMenuEntry)
                    {
                        if (Globals.OptionSniperRadius < 1000) { Globals.OptionSniperRadius += 10; } else { Globals.OptionSniperRadius = 10; }
                    }
                    if (SelectedEntry == ThiefNPCCountMenuEntry)
                    {
                        if (Globals.OptionThiefNPCCount < 1000) { Globals.OptionThiefNPCCount++; } else { Globals.OptionThiefNPCCount = 1; }
                    }
                    if (SelectedEntry == NinjaPartyNPCCountMenuEntry)
                    {
                        if (Globals.OptionNinjaPartyNPCCount < 1000) { Globals.OptionNinjaPartyNPCCount++; } else { Globals.OptionNinjaPartyNPCCount = 1; }
                    }
                    if (SelectedEntry == AssassinNPCCountMenuEntry)
                    {
                        if (Globals.OptionAssassinNPCCount < 1000) { Globals.OptionAssassinNPCCount++; } else { Globals.OptionAssassinNPCCount = 1; }
                    }
                    if (SelectedEntry == DeathRaceNPCCountMenuEntry)
                    {
                        if (Globals.OptionDeathRaceNPCCount < 1000) { Globals.OptionDeathRaceNPCCount++; } else { Globals.OptionDeathRaceNPCCount = 1; }
                    }
                    if (SelectedEntry == DeathRaceShotCountMenuEntry)
                    {
                        if (Globals.OptionDeathRaceShotCount < 1000) { Globals.OptionDeathRaceShotCount++; } else { Globals.OptionDeathRaceShotCount = 1; }
                    }
                    if (SelectedEntry == ThiefAssassinShotCountMenuEntry)
                    {
                        if (Globals.OptionThiefAssassinShotCount < 1000) { Globals.OptionThiefAssassinShotCount++; } else { Globals.OptionThiefAssassinShotCount = 1; }
                    }
                    if (SelectedEntry == KvNNinjaSpeedMenuEntry)
                    {
                        if (Globals.OptionNinjaSpeed < 1200) { Globals.OptionNinjaSpeed++; } else { Globals.OptionNinjaSpeed = 1; }
                    }
                    if (SelectedEntry == KvNKnightSpeedMenuEntry)
                    {
                        if (Globals.OptionKnightSpeed < 1200) { Globals.OptionKnightSpeed++; } else { Globals.OptionKnightSpeed = 1; }
                    }
                    if (SelectedEntry == KvNKingSpeedMenuEntry)
                    {
                        if (Globals.OptionKingSpeed < 1200) { Globals.OptionKingSpeed++; } else { Globals.OptionKingSpeed = 1; }
                    }
                    if (SelectedEntry == KvNQueenSpeedMenuEntry)
                    {
                        if (Globals.OptionQueenSpeed < 1200) { Globals.OptionQueenSpeed++; } else { Globals.OptionQueenSpeed = 1; }
                    }
                    if (SelectedEntry == KvNPrincessSpeedMenuEntry)
                    {
                        if (Globals.OptionPrincessSpeed < 1200) { Globals.OptionPrincessSpeed++; } else { Globals.OptionPrincessSpeed = 1; }
                    }

                    CanAct = false;
                }
            }            

            // Runs every frame, even without a change, so labels track Globals, including right
            // after Reset.
            SetMenuEntryText();
        }

        void SetMenuEntryText()
        {
            // Seconds shown as minutes and zero-padded seconds: 180 gives "3:00", 90 gives "1:30".
            TimerLengthMenuEntry.Text = "Round Timer: " + (Globals.OptionRoundLength / 60) + ":" + (Globals.OptionRoundLength % 60).ToString("00");
            SniperCooldownMenuEntry.Text = "Sniper Reload Time: " + (Globals.OptionSniperShotCooldown / 1000f).ToString("0.0");
            SniperRadiusMenuEntry.Text = "Sniper View Radius: " + Globals.OptionSniperRadius;
            NinjaSmokeBombsMenuEntry.Text = "Ninja Party - Smoke Bombs: " + Globals.OptionNinjaPartySmokeBombs;
            NinjaPartyNPCCountMenuEntry.Text = "Ninja Party - NPC Count: " + Globals.OptionNinjaPartyNPCCount;
            NinjaStatuesMenuEntry.Text = "Ninja Party - Statues enabled: " + Globals.OptionNinjaPartyStatues.ToString();
            // The "#.#" format drops trailing and leading zeros: 1.5 shows as "1.5x", and a factor
            // under 1 loses its leading zero.
            VelocityMenuEntry.Text = "Character Speed Multiplier: " + Globals.OptionVelocityFactor.ToString("#.#") + "x";
            CoinCountMenuEntry.Text = "Catch A Thief - Coins: " + Globals.OptionCoinCount;
            ThiefNPCCountMenuEntry.Text = "Catch A Thief - NPC Count: " + Globals.OptionThiefNPCCount;
            ThiefAssassinShotCountMenuEntry.Text = "Thief/Assassin - Sniper shots: " + Globals.OptionThiefAssassinShotCount;
            DeathRaceNPCCountMenuEntry.Text = "Death Race - NPC Count: " + Globals.OptionDeathRaceNPCCount;
            DeathRaceShotCountMenuEntry.Text = "Death Race - Sniper Shots: " + Globals.OptionDeathRaceShotCount;
            DeathRaceAICanRunMenuEntry.Text = "Death Race - NPCs Can Run: " + Globals.OptionDeathRaceAICanRun;

            KvNKnightSpeedMenuEntry.Text = "KvN - Knight Speed: " + Globals.OptionKnightSpeed;
            KvNNinjaSpeedMenuEntry.Text = "KvN - Ninja Speed: " + Globals.OptionNinjaSpeed;
            KvNKingSpeedMenuEntry.Text = "KvN - King Speed: " + Globals.OptionKingSpeed;
            KvNQueenSpeedMenuEntry.Text = "KvN - Queen Speed: " + Globals.OptionQueenSpeed;
            KvNPrincessSpeedMenuEntry.Text = "KvN - Princess Speed: " + Globals.OptionPrincessSpeed;

            AssassinNPCCountMenuEntry.Text = "Assassin - NPC Count: " + Globals.OptionAssassinNPCCount;
        }

        /// <summary>
        /// Replaces the base cancel: both settings files are saved before the screen exits, so the
        /// changes persist whether the player left through Back or cancel.
        /// </summary>
        protected override void OnCancel(PlayerIndex playerIndex)
        {
            GameSettings.Save(ScreenManager.StorageDevice);
            AudioSettings.Save(ScreenManager.StorageDevice);

            Globals.DoLoadingScreenFlyAway = false;

            ExitScreen();

            if (ScreenToAddOnExit is MainMenuScreen)
            {
                // A new main menu is created for the controlling player rather than reusing the
                // screen passed to the constructor.
                ScreenManager.AddScreen(new MainMenuScreen(), ControllingPlayer);
                return;
            }
        }

        /// <summary>
        /// Hold-to-repeat: while a direction is held and a step has used up CanAct, elapsed
        /// milliseconds count down the timer; at zero CanAct is set again and the next delay is
        /// chosen. Releasing resets the timer to 150 and the counter to 0.
        /// </summary>
        public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);

            if (ButtonIsDown)
            {
                if (!CanAct)
                {
                    MenuDelayTimer -= gameTime.ElapsedGameTime.Milliseconds;
                    // Overshoot past zero is dropped, since the timer is reset rather than carried
                    // over.
                    if (MenuDelayTimer <= 0)
                    {
                        CanAct = true;
                        MenuDelayTimer = MenuDelayTimerDelay1;

                        // Trace of a held press: the first step happens at once, then the repeats
                        // follow after waits of 150, 150, 150, 100, 100 and then 50 ms for every
                        // later repeat, because the counter passes 2 and then 4.
                        MenuDelay1Counter++;
                        if (MenuDelay1Counter > 2) { MenuDelayTimer = MenuDelayTimerDelay2; }
                        if (MenuDelay1Counter > 4) { MenuDelayTimer = MenuDelayTimerDelay3; }
                    }
                }
            }
            else
            {
                CanAct = true;
                MenuDelayTimer = MenuDelayTimerDelay1;
                MenuDelay1Counter = 0;
            }
        }


        /// <summary>
        /// Layout counts read by ColumnOf. Two leading entries share one row, one entry after them
        /// is centred, and the last two entries are centred.
        /// </summary>
        const int PairedHeaderCount = 2;

        const int CenteredHeaderCount = 1;

        const int CenteredFooterCount = 2;


        /// <summary>
        /// Returns 0 for the left column, 1 for the right and -1 for a centred row. With 24
        /// entries: 0→0, 1→1, 2→-1, 3→0, 4→1, 21→0, and 22 and 23→-1.
        /// </summary>
        int ColumnOf(int index)
        {
            if (index < PairedHeaderCount)
            {
                return index % 2;
            }

            if (index < (PairedHeaderCount + CenteredHeaderCount))
            {
                return -1;
            }

            if (index >= (menuEntries.Count - CenteredFooterCount))
            {
                return -1;
            }

            // Counting starts after the headers, so the first body entry, at index 3, is always in
            // the left column.
            return ((index - PairedHeaderCount - CenteredHeaderCount) % 2);
        }


        /// <summary>
        /// Positions entries top-down from y = 230, each centred on the viewport by its own width.
        /// Left entries move 200 left; right entries move 200 right and step back up by their
        /// height, so they share the row of the entry before them. Example: the music entry is
        /// placed at y 230 and y becomes 230 + h; the sound entry pulls y back to 230, is placed
        /// there, and y returns to 230 + h.
        /// </summary>
        protected override void UpdateMenuEntryLocations()
        {
            Vector2 position = new Vector2(0f, 230f);

            float transitionOffset = (float)Math.Pow(TransitionPosition, 2);

            for (int i = 0; i < menuEntries.Count; i++)
            {
                MenuEntry menuEntry = menuEntries[i];

                position.X = ScreenManager.GraphicsDevice.Viewport.Width / 2 - menuEntry.GetWidth(this) / 2;

                int column = ColumnOf(i);

                if (column == 1)
                {
                    position.X += 200;
                    position.Y -= menuEntry.GetHeight(this);
                }
                else if (column == 0)
                {
                    position.X -= 200;
                }

                // The slide offset is added only to the stored position, so it does not build up
                // in the running position.
                menuEntry.Position = position + (offset * transitionOffset);
                position.Y += menuEntry.GetHeight(this);
            }
        }

        public override void Draw(GameTime gameTime)
        {
            float transitionOffset = (float)Math.Pow(TransitionPosition, 2);

            ScreenManager.SpriteBatch.Begin();

            Vector2 PanelPosition = new Vector2(640, 360);
            // The panel is stretched 2.4 times wide and 1.2 times tall around its drawn origin and
            // slides with the same offset as the entries.
            ScreenManager.SpriteBatch.Draw(PanelTexture, PanelPosition + (offset * transitionOffset), null, Color.White, 0.0f, PanelTexture.MidPoint(), new Vector2(2.4f, 1.2f), SpriteEffects.None, 0);

            Vector2 position = new Vector2(640, 175);
            
            // Half the measured size of the title is used as its origin, so the scaled title is
            // centred on (640, 175).
            Vector2 origin = ScreenManager.MenuFont.MeasureString("Options") / 2;

            Color color = new Color(55, 55, 55);

            float scale = 1.25f;

            ScreenManager.SpriteBatch.DrawString(ScreenManager.MenuFont, "Options", position + (offset * transitionOffset), color, 0, origin, scale, SpriteEffects.None, 0);

            ScreenManager.SpriteBatch.End();

            // base.Draw runs after End, so whatever it draws goes over the panel and title.
            base.Draw(gameTime);
        }
    }
}
