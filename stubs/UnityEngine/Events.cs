// Stands in for the Unity engine's UnityEngine.Events namespace, which the game's files name in a using.
namespace UnityEngine.Events
{
    public delegate void UnityAction();
}
