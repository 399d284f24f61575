using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using PlainSight;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PlainSight.Tests
{
    // Input that the test sets: held keys, mouse and gamepad states instead of the devices.
    public class ScriptedInput : InputState
    {
        public readonly HashSet<Keys> Held = new HashSet<Keys>();
        public readonly GamePadState[] Pads = new GamePadState[MaxInputs];
        public MouseState Mouse;

        protected override KeyboardState ReadKeyboard() { return new KeyboardState(Held.ToArray()); }
        protected override MouseState ReadMouse() { return Mouse; }
        protected override GamePadState ReadGamePad(int index) { return Pads[index]; }
    }

    // Starts the real game as Program.Main does, with a save folder of its own, and steps it
    // frame by frame.
    public sealed class GameHarness : IDisposable
    {
        public readonly MapGame Game;
        public readonly ScriptedInput Input = new ScriptedInput();
        public readonly ScreenManager Screens;
        public readonly string SaveRoot;

        public GameHarness(string saveRoot = null)
        {
            SaveRoot = saveRoot ?? Path.Combine(Path.GetTempPath(), "plainsight-tests-" + Guid.NewGuid().ToString("N"));
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", SaveRoot);
            // The options, volumes and picture rectangle as a new process starts with them.
            typeof(GameSettings).GetMethod("ApplyToGlobals", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(new GameSettings(), null);
            Effects.MusicVolume = Effects.SoundVolume = Effects.MaxVolume;
            ViewableRectangle.ZoomedRectangle = Rectangle.Empty;
            string[] args = { "keyboard" };
            InputAccess.Evaluate(args);
            // Program.Main starts Steam once a process; a second Init would turn it off.
            if (!SteamManager.IsInitialized)
                SteamManager.Init();
            OnlineAccess.Evaluate();
            NetworkManager.Init(args);

            Game = new MapGame();
            Screens = Game.Components.OfType<ScreenManager>().Single();
            typeof(ScreenManager).GetField("input", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(Screens, Input);
            Game.RunOneFrame();
        }

        private readonly Stopwatch Clock = Stopwatch.StartNew();
        private static readonly FieldInfo GameTimer = typeof(Game).GetField("_gameTimer", BindingFlags.NonPublic | BindingFlags.Instance);
        private static readonly FieldInfo PreviousTicks = typeof(Game).GetField("_previousTicks", BindingFlags.NonPublic | BindingFlags.Instance);
        private static readonly FieldInfo Accumulated = typeof(Game).GetField("_accumulatedElapsedTime", BindingFlags.NonPublic | BindingFlags.Instance);

        public void Step(int frames = 1)
        {
            for (int i = 0; i < frames; i++)
                Frame();
        }

        private void Frame()
        {
            TimeSpan wait = TimeSpan.FromMilliseconds(16) - Clock.Elapsed;
            if (wait > TimeSpan.Zero)
                Thread.Sleep(wait);
            Clock.Restart();
            // Exactly one update of one target frame time per step, however slow the machine is.
            PreviousTicks.SetValue(Game, ((Stopwatch)GameTimer.GetValue(Game)).Elapsed.Ticks - Game.TargetElapsedTime.Ticks);
            Accumulated.SetValue(Game, TimeSpan.Zero);
            Game.RunOneFrame();
        }

        // Steps until the condition holds; fails after maxFrames.
        public void StepUntil(Func<bool> condition, int maxFrames = 600)
        {
            for (int i = 0; i < maxFrames; i++)
            {
                if (condition())
                    return;
                Frame();
            }
            Assert.True(condition(), "condition not reached in " + maxFrames + " frames");
        }

        // Holds the key for one frame, then lets go for one.
        public void Press(Keys key)
        {
            Input.Held.Add(key);
            Step();
            Input.Held.Remove(key);
            Step();
        }

        // Presses a gamepad button on pad index for one frame, then lets go.
        public void PressButton(int index, Buttons button)
        {
            Input.Pads[index] = new GamePadState(new GamePadThumbSticks(), new GamePadTriggers(), new GamePadButtons(button), new GamePadDPad());
            Step();
            Input.Pads[index] = new GamePadState(new GamePadThumbSticks(), new GamePadTriggers(), new GamePadButtons(), new GamePadDPad());
            Step();
        }

        // A field of the object or of one of its bases, private or protected.
        public static FieldInfo FieldOf(object o, string name)
        {
            for (Type t = o.GetType(); t != null; t = t.BaseType)
            {
                FieldInfo f = t.GetField(name, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
                if (f != null)
                    return f;
            }
            throw new MissingFieldException(name);
        }

        public static T Field<T>(object o, string name)
        {
            return (T)FieldOf(o, name).GetValue(o);
        }

        public T Screen<T>() where T : GameScreen
        {
            return Screens.GetScreens().OfType<T>().LastOrDefault();
        }

        // The screen that takes input: the top one that is on or coming on.
        public GameScreen Top
        {
            get
            {
                return Screens.GetScreens().LastOrDefault(s => !s.IsExiting &&
                    (s.ScreenState == ScreenState.Active || s.ScreenState == ScreenState.TransitionOn));
            }
        }

        // Presses a key on the splash and waits for the main menu to take input.
        public MainMenuScreen ToMainMenu()
        {
            StepUntil(() => Screen<SplashScreens>() != null && Screen<SplashScreens>().ScreenState == ScreenState.Active);
            Press(Keys.Enter);
            StepUntil(() => Top is MainMenuScreen && Top.ScreenState == ScreenState.Active);
            return (MainMenuScreen)Top;
        }

        public void Dispose()
        {
            Game.Dispose();
        }
    }
}
