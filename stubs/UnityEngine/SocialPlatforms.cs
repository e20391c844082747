// Stands in for the Unity engine's social platform interface, which sign-in services implement.
namespace UnityEngine.SocialPlatforms
{
    public interface ISocialPlatform
    {
    }
}
