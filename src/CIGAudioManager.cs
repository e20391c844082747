using CIGEnums;
using LanvoRix;
using UnityEngine;

/// <summary>
/// Plays the game's sound effects by type over the music of its AudioSource.
/// </summary>
public class CIGAudioManager : AudioManager<CIGAudioManager>
{
    /// <summary>
    /// The player's settings (PlayerPrefs, 1 on and 0 off; on when not set).
    /// </summary>
    public const string MusicSettingKey = "MusicEnabled";
    public const string SoundEffectsSettingKey = "SoundEffectsEnabled";

    /// <summary>
    /// One clip per AudioClipType, in the enum's order.
    /// </summary>
    public AudioClip[] audioClips;

    protected override void Awake()
    {
        base.Awake();
        _audioSrc = GetComponent<AudioSource>();
    }

    public void PlayAudioClip(AudioClipType type)
    {
        PlaySoundEffect(audioClips[(int)type], 1f);
    }
}
