using IXBERO.Core;
using IXBERO.Storage;
using UnityEngine;

namespace LanvoRix
{
    /// <summary>
    /// The island on screen: its grid, the builder and destroyer working on it, and the camera
    /// looking at it. Its Start loads the saved grid, or takes in the starting island when the game
    /// has none saved yet.
    /// </summary>
    public class IsometricIsland : MonoBehaviour
    {
        public IsometricGrid grid;
        public Builder builder;
        public Destroyer destroyer;
        public Camera islandCamera;
        public Bounds islandWorldBounds;
        public float pixelsPerUnit = 100f;
        /// <summary>
        /// One tile a line, "u,v,[!]prefab", with "!" for mirrored; "#" starts a comment line.
        /// </summary>
        public TextAsset startingIsland;

        public static IsometricIsland Current { get; private set; }

        private void Awake()
        {
            Current = this;
        }

        private void OnDestroy()
        {
            if (Current == this)
            {
                Current = null;
            }
        }

        private void Start()
        {
            Serializing serializing = grid.serializing;
            if (startingIsland != null && !Storage.Get(serializing.StorageLifecycle).Root.ContainsKey(serializing.StorageKey))
            {
                ImportStartingIsland();
            }
            else
            {
                serializing.Deserialize();
            }
        }

        private void ImportStartingIsland()
        {
            GameObjectManager gom = SingletonMonobehaviour<GameObjectManager>.Instance;
            grid.StartImport();
            foreach (string line in startingIsland.text.Split('\n'))
            {
                string[] parts = line.Trim().Split(',');
                if (parts.Length != 3 || line.StartsWith("#"))
                {
                    continue;
                }

                bool mirrored = parts[2].StartsWith("!");
                string prefabName = mirrored ? parts[2].Substring(1) : parts[2];
                GridIndex index = new GridIndex(int.Parse(parts[0]), int.Parse(parts[1]));
                if (builder.BuildAt(gom.GetPrefabWithName(prefabName), index, mirrored, true))
                {
                    // The starting island's buildings are done building: they complete on the first frame.
                    Serializing tileSerializer = grid[index].Tile.GetComponent<Serializing>();
                    if (tileSerializer != null)
                    {
                        Storage.Get(tileSerializer.StorageLifecycle).GetDictionary(tileSerializer.StorageKey)["constructionFinishTime"] = 0d;
                        tileSerializer.Deserialize();
                    }
                }
            }
            grid.FinishImport();
        }
    }
}
