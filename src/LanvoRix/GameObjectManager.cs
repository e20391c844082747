/*
 * Indexes the prefabs set on the component by their names when the singleton wakes. Lookups work
 * only after Awake has run.
 */
using System.Collections.Generic;
using IXBERO.Core;
using UnityEngine;

namespace LanvoRix
{
    /// <summary>
    /// The prefabs the grid builds and saves, looked up by their names.
    /// </summary>
    public class GameObjectManager : SingletonMonobehaviour<GameObjectManager>
    {
        public GameObject[] prefabs = new GameObject[0];

        private Dictionary<string, GameObject> _prefabsByName;

        protected override void Awake()
        {
            base.Awake();

            _prefabsByName = new Dictionary<string, GameObject>();
            foreach (GameObject prefab in prefabs)
            {
                // A later prefab with the same name replaces an earlier one, so only the last of
                // two prefabs with the same name can be found.
                _prefabsByName[prefab.name] = prefab;
            }
        }

        public bool HavePrefabWithName(string name)
        {
            return _prefabsByName.ContainsKey(name);
        }

        public GameObject GetPrefabWithName(string name)
        {
            GameObject prefab;
            // An unknown name returns null instead of throwing. HavePrefabWithName lets callers
            // check first.
            _prefabsByName.TryGetValue(name, out prefab);
            return prefab;
        }
    }
}
