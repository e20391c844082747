// Stands in for the Unity engine's SceneManager: the scene is what the host built before the first frame, and loading it builds that again.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public int buildIndex { get; internal set; }
    }

    public static class SceneManager
    {
        private static List<KeyValuePair<string, Type[]>> scene;
        private static bool loadPending;

        public static Scene GetActiveScene() { return new Scene { buildIndex = 0 }; }

        /// <summary>At the end of the frame every root object not kept by DontDestroyOnLoad goes and the scene's objects are made anew.</summary>
        public static void LoadScene(int sceneBuildIndex)
        {
            TakeScene();
            loadPending = true;
        }

        /// <summary>The scene's objects: the roots the host made itself, with their components.</summary>
        internal static void TakeScene()
        {
            if (scene != null) return;
            scene = EngineLoop.Roots().Where(g => g.hostMade)
                .Select(g => new KeyValuePair<string, Type[]>(g.name, g.components.Where(c => !(c is Transform)).Select(c => c.GetType()).ToArray()))
                .ToList();
        }

        internal static void LoadPending()
        {
            if (!loadPending) return;
            loadPending = false;
            foreach (GameObject root in EngineLoop.Roots())
            {
                if (!root.keptOnLoad) EngineLoop.DestroyNow(root);
            }
            foreach (KeyValuePair<string, Type[]> entry in scene)
            {
                new GameObject(entry.Key, entry.Value);
            }
        }

        internal static void Forget()
        {
            scene = null;
            loadPending = false;
        }
    }
}
