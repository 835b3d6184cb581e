// The host's scene builders: each makes a scene of the game from blank placeholder objects, with
// no art, holding only the components and children that the game's code looks up, as the Unity
// scenes and prefabs would.
using UnityEngine;

public static class Scenes
{
    /// <summary>
    /// Scene 0, whose Temp behaviour loads Main.
    /// </summary>
    public static void BuildTemp()
    {
        new GameObject("Temp").AddComponent<Temp>();
    }
}
