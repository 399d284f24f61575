namespace PlainSight
{
    // PlainSight: a pause-menu label that carries a music/sound volume of
    // its own and rewrites its text whenever that volume changes.
    public class VolumeMenuEntry : MenuEntry
    {
        public enum Channel { Music, Sound }

        private readonly string label;
        private readonly Channel channel;

        public VolumeMenuEntry(string label, Channel channel) : base(label)
        {
            this.label = label;
            this.channel = channel;
            RefreshText();
        }

        public int Level => channel == Channel.Music ? Effects.MusicVolume : Effects.SoundVolume;

        /// <summary>Nudges the volume; returns true if it actually changed.</summary>
        public bool Adjust(int delta)
        {
            var clamped = Effects.ClampVolume(Level + delta);
            if (clamped == Level)
                return false;

            if (channel == Channel.Music)
                Effects.MusicVolume = clamped;
            else
                Effects.SoundVolume = clamped;

            Effects.ApplyVolume();
            RefreshText();
            return true;
        }

        private void RefreshText()
        {
            Text = label + ": " + Level;
        }
    }
}
