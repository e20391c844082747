/*
 * Pairs one prefab with a list of GameObjects. The list starts empty, and the constructor sets
 * only the prefab.
 */
using UnityEngine;
using System.Collections.Generic;

namespace LanvoRix {
    class GameObjectStore {
        public GameObject prefab;
        public List<GameObject> objects = new List<GameObject> ();

        public GameObjectStore (GameObject prefab) {
            this.prefab = prefab;
        }
    }
}
