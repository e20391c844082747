/*
 * Sound effect kinds; CIGAudioManager indexes its clip array by these members.
 */
namespace CIGEnums
{
    public enum AudioClipType
    {
        Click,
        Applause,
    }
}
