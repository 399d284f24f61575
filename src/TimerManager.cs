using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace PlainSight
{
    // Steps every running Timer once a frame (MapGame.Update calls Update).
    public class TimerManager
    {
        private static readonly TimerManager instance = new TimerManager();

        private readonly List<Timer> Timers = new List<Timer>();
        private readonly List<Timer> Stepping = new List<Timer>();

        public static TimerManager Instance
        {
            get { return instance; }
        }

        // Starts a new timer that calls handler once after the given time.
        public Timer Add(float milliseconds, OnTimerExpiredHandler handler)
        {
            Timer timer = new Timer();
            timer.MillisecondsUntilExpire = milliseconds;
            timer.OnTimerExpired += handler;
            timer.Start();
            return timer;
        }

        public void Update(GameTime gameTime)
        {
            // Handlers may start or stop timers, so step a copy of the list.
            Stepping.Clear();
            Stepping.AddRange(Timers);
            foreach (Timer timer in Stepping)
                timer.Update(gameTime);
        }

        internal void Register(Timer timer)
        {
            if (!Timers.Contains(timer))
                Timers.Add(timer);
        }

        internal void Unregister(Timer timer)
        {
            Timers.Remove(timer);
        }
    }
}
