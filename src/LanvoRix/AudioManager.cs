/*
 * Plays music on one AudioSource and gates one-shot sound effects behind an in-memory flag; Mute
 * stops music and suspends effects, and Unmute restores them. Unmute restores whatever SFX setting
 * Mute last cached, which is false if Mute never ran.
 */
using UnityEngine;
namespace LanvoRix
{
    [RequireComponent(typeof(AudioSource))]

    
    public abstract class AudioManager<T> : IXBERO.Core.SingletonMonobehaviour<T>
        where T : AudioManager<T>
    {

        /// <summary>
        /// Holds SFXEnabled as it was at the last Mute call, for Unmute to restore.
        /// </summary>
        private bool _sfxSetting; 

        [SerializeField]
        protected AudioSource _audioSrc;
        
        private bool MusicEnabled { get; set; }
        private bool SFXEnabled { get; set; }

        public void Mute()
        {
            if (MusicEnabled)
            {
                _audioSrc.Stop();
            }
            //Cache the state of sfx here and mute them
            _sfxSetting = SFXEnabled;
            SFXEnabled = false;
        }

        public void Unmute()
        {
            if (MusicEnabled)
            {
                _audioSrc.Play();
            }
            SFXEnabled = _sfxSetting;
        }


        public void EnableMusic(bool enabled)
        {
            MusicEnabled = enabled;
            // Playback changes only when it differs from the requested state, so enabling music
            // that is already playing does not restart it.
            if (_audioSrc.isPlaying != enabled)
            {
                if (enabled)
                {
                    _audioSrc.Play();
                }
                else
                {
                    _audioSrc.Stop();
                }
            }
        }

        public void EnableSFX(bool enabled)
        {
            SFXEnabled = enabled;
        }

        
        public void PlaySoundEffect(AudioClip clip, float volumeScale)
        {
            if (SFXEnabled)
            {
                // PlayOneShot mixes the clip over any music playing on the same source.
                _audioSrc.PlayOneShot(clip, volumeScale);
            }
        }

    }
}   
