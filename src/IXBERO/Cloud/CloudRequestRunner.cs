using System.Collections;
using UnityEngine;

namespace IXBERO.Cloud
{
    /// <summary>
    /// The object the cloud routines run on, made on first use and kept across scenes.
    /// </summary>
    public class CloudRequestRunner : MonoBehaviour
    {
        private static CloudRequestRunner _instance;

        /// <summary>
        /// Starts the routine at once; the returned instruction keeps waiting until it has ended.
        /// </summary>
        public static new CustomYieldInstruction StartCoroutine(IEnumerator routine)
        {
            if (_instance == null)
            {
                var runner = new GameObject("CloudRequestRunner");
                DontDestroyOnLoad(runner);
                _instance = runner.AddComponent<CloudRequestRunner>();
            }
            var running = new Running();
            ((MonoBehaviour)_instance).StartCoroutine(Follow(routine, running));
            return running;
        }

        private static IEnumerator Follow(IEnumerator routine, Running running)
        {
            try
            {
                while (routine.MoveNext())
                {
                    yield return routine.Current;
                }
            }
            finally
            {
                running.Done = true;
            }
        }

        private class Running : CustomYieldInstruction
        {
            public bool Done;

            public override bool keepWaiting
            {
                get { return !Done; }
            }
        }
    }
}
