// Stands in for the Unity engine: scene management, which the game only names in using lines.
namespace UnityEngine.SceneManagement
{
    // The game uses no member of this namespace; a namespace needs a type to exist.
    internal static class Placeholder { }
}
