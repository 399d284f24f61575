using Microsoft.Xna.Framework;

namespace PlainSight
{
    // Counts elapsed game time up to MillisecondsUntilExpire once started, then raises
    // OnTimerExpired once. A started timer is stepped by TimerManager.Instance every frame.
    public class Timer
    {
        public float MillisecondsUntilExpire;
        public object Payload;
        public event OnTimerExpiredHandler OnTimerExpired;

        private float ElapsedMilliseconds;

        public bool Running { get; private set; }
        public bool Expired { get; private set; }

        // Fraction of the time that has passed, from 0 at the start to 1 at expiry.
        public float Delta
        {
            get
            {
                if (MillisecondsUntilExpire <= 0)
                    return 1f;
                return MathHelper.Clamp(ElapsedMilliseconds / MillisecondsUntilExpire, 0f, 1f);
            }
        }

        // Starts or resumes the count; an expired timer starts again from zero.
        public void Start()
        {
            if (Expired)
                Reset();
            Running = true;
            TimerManager.Instance.Register(this);
        }

        public void Stop()
        {
            Running = false;
            TimerManager.Instance.Unregister(this);
        }

        public void Reset()
        {
            ElapsedMilliseconds = 0;
            Expired = false;
        }

        public float FloatLerp(float from, float to)
        {
            return MathHelper.Lerp(from, to, Delta);
        }

        public Color ColorLerp(Color from, Color to)
        {
            return Color.Lerp(from, to, Delta);
        }

        internal void Update(GameTime gameTime)
        {
            if (!Running)
                return;

            ElapsedMilliseconds += (float)gameTime.ElapsedGameTime.TotalMilliseconds;
            if (ElapsedMilliseconds >= MillisecondsUntilExpire)
            {
                Running = false;
                Expired = true;
                TimerManager.Instance.Unregister(this);
                if (OnTimerExpired != null)
                    OnTimerExpired(this);
            }
        }
    }

    // Only named as the parameter type of OnStopWatchExpiredHandler.
    public class StopwatchTimer
    {
    }
}
