/*
 * Holds the audio and particle objects other code assigns and triggers, and turns the 0 to
 * MaxVolume settings into the 0 to 1 scale that MediaPlayer and SoundEffect take. Setting
 * MusicVolume or SoundVolume does not by itself change MediaPlayer or SoundEffect volume;
 * ApplyVolume must run after it. Music goes through PlaySong, which remembers the last song
 * started so that a song already playing is not restarted.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Media;

namespace PlainSight
{
    // The game's sounds, music and particle effects, and the volume they play at.
    public static class Effects
    {
        public const int MaxVolume = 10;

        public static SoundEffect AttackSound, StunSound, KillSound, GunSound, SwordHit, BellSound, CoinSound;
        public static SoundEffect AimSound, SmokeBombSound;
        public static Song GameplayMusic;
        public static Song MenuMusic;

        // Volumes run from 0 (silent) to MaxVolume (full).
        public static int MusicVolume = MaxVolume;
        public static int SoundVolume = MaxVolume;

        public static ProjectMercury.ParticleEffectManager ParticleManager;
        public static ProjectMercury.ParticleEffect SmokeBomb;
        public static ProjectMercury.ParticleEffect StatueBeams;

        private static Song CurrentSong;

        /// <summary>
        /// Out-of-range settings are pulled into range, e.g. 14 becomes 10 and -3 becomes 0.
        /// </summary>
        public static int ClampVolume(int volume)
        {
            return MathHelper.Clamp(volume, 0, MaxVolume);
        }

        public static void ApplyVolume()
        {
            // Dividing by a float keeps the fraction: volume 7 gives 0.7, where integer division
            // would give 0.
            MediaPlayer.Volume = ClampVolume(MusicVolume) / (float)MaxVolume;
            SoundEffect.MasterVolume = ClampVolume(SoundVolume) / (float)MaxVolume;
        }

        public static void PlayMenuMusic()
        {
            PlaySong(MenuMusic);
        }

        public static void PlayGameplayMusic()
        {
            PlaySong(GameplayMusic);
        }

        // Starts the song unless it is already the one playing.
        private static void PlaySong(Song song)
        {
            // A null song is ignored. Because the state is checked, the same song is started again
            // if it has stopped or paused.
            if (song == null || (CurrentSong == song && MediaPlayer.State == MediaState.Playing))
                return;

            CurrentSong = song;
            MediaPlayer.Play(song);
        }
    }
}
