/*
 * Checks, through the game harness, how the screen manager moves screens through their states as
 * others are pushed above them and removed, and which screen gets the input on each step. A probe
 * screen with 0.2 second transitions counts its HandleInput calls, so the counts show who had the
 * input between steps.
 */
using System;
using Xunit;

namespace PlainSight.Tests
{
    public class ScreenStackTests
    {
        class ProbeScreen : GameScreen
        {
            public int Inputs;

            public ProbeScreen(bool popup)
            {
                IsPopup = popup;
                TransitionOnTime = TimeSpan.FromSeconds(0.2);
                TransitionOffTime = TimeSpan.FromSeconds(0.2);
            }

            public override void HandleInput(InputState input)
            {
                Inputs++;
            }
        }

        [Fact]
        public void TransitionsAndInputFollowTheTopOfTheStack()
        {
            using (GameHarness game = new GameHarness())
            {
                ProbeScreen bottom = new ProbeScreen(false);
                game.Screens.AddScreen(bottom);
                // One step after being added, the screen is still transitioning on, not yet
                // active.
                game.Step();
                Assert.Equal(ScreenState.TransitionOn, bottom.ScreenState);
                game.StepUntil(() => bottom.ScreenState == ScreenState.Active, 60);
                // A TransitionPosition of zero is the fully-on end of the transition.
                Assert.Equal(0f, bottom.TransitionPosition);
                Assert.True(bottom.Inputs > 0);

                // A popup takes the input and leaves the screen beneath it on.
                ProbeScreen popup = new ProbeScreen(true);
                game.Screens.AddScreen(popup);
                game.Step();
                // The count is taken after the popup's first step, so any further input to the
                // bottom screen would show up as a change.
                int bottomInputs = bottom.Inputs;
                game.Step(5);
                Assert.Equal(bottomInputs, bottom.Inputs);
                Assert.True(popup.Inputs >= 5);
                Assert.Equal(ScreenState.Active, bottom.ScreenState);
                // The bottom screen keeps the Active state and stays drawn, yet IsActive is false
                // because the popup now has the input.
                Assert.False(bottom.IsActive);

                // A full screen covers both: they go off and are hidden.
                ProbeScreen cover = new ProbeScreen(false);
                game.Screens.AddScreen(cover);
                game.Step();
                Assert.Equal(ScreenState.TransitionOff, popup.ScreenState);
                game.StepUntil(() => bottom.ScreenState == ScreenState.Hidden && popup.ScreenState == ScreenState.Hidden, 60);

                // Leaving transitions off before the screen is removed; the others come back on.
                cover.ExitScreen();
                game.Step();
                // After one step the exiting screen is still in the list; it is removed only once
                // its transition off has run out.
                Assert.Contains(cover, game.Screens.GetScreens());
                Assert.Equal(ScreenState.TransitionOff, cover.ScreenState);
                game.StepUntil(() => !Array.Exists(game.Screens.GetScreens(), s => s == cover), 60);
                game.StepUntil(() => popup.ScreenState == ScreenState.Active, 60);
                int popupInputs = popup.Inputs;
                game.Step();
                // With the cover gone, the popup is on top again and takes the input exactly once
                // per step.
                Assert.Equal(popupInputs + 1, popup.Inputs);
            }
        }
    }
}
