/*
 * Runs nested IEnumerator routines once per frame as a MonoBehaviour singleton. Routines that can
 * make progress sit in a sorted set ordered by Compare: those yielding null come first, then those
 * yielding other values, then those yielding a double game time, earliest first. Each Update
 * advances the due ones through Execute. When a routine yields another enumerator, it leaves the
 * set and is recorded in _parents under that child, which runs in its place. When the child
 * finishes, CleanupRoutine puts the waiting parents back and runs them. Links from routines to
 * GameObjects stop a routine from being advanced after its GameObject is destroyed.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using IXBERO.Core;
using IXBERO.Core.Utilities;
using UnityEngine;

namespace IXBERO.Scheduling
{
    public class Scheduler : SingletonMonobehaviour<Scheduler>, IComparer<IEnumerator>
    {
        /// <summary>
        /// Tie-break ids for Compare, assigned lazily in order of first comparison; CleanupRoutine
        /// drops a finished routine's id.
        /// </summary>
        private Dictionary<IEnumerator, int> _uniqueIdentifiers = new Dictionary<IEnumerator, int>();
        private int _nextUniqueIdentifier;
        /// <summary>
        /// Key and value are the same routine; only the key's sorted position matters, and only
        /// routines not waiting on a child are held here.
        /// </summary>
        private SortedDictionary<IEnumerator, IEnumerator> _routines;
        /// <summary>
        /// Maps a child routine to the routines waiting on it; one child can have several waiters.
        /// </summary>
        private Dictionary<IEnumerator, List<IEnumerator>> _parents = new Dictionary<IEnumerator, List<IEnumerator>>();
        /// <summary>
        /// Routines started with a GameObject, and the children they start, are linked to it here.
        /// </summary>
        private Dictionary<IEnumerator, GameObject> _gameObjects = new Dictionary<IEnumerator, GameObject> ();
        private Dictionary<IEnumerator, string> _debugInfo = new Dictionary<IEnumerator, string> ();

        /// <summary>
        /// Created lazily with this as comparer, because a field initializer cannot refer to this.
        /// </summary>
        private SortedDictionary<IEnumerator, IEnumerator> Routines
        {
            get 
            {
                if (_routines == null)
                {
                    _routines = new SortedDictionary<IEnumerator, IEnumerator>(this);
                }

                return _routines;
            }
        }

        private void Update()
        {
            // Iterates over a copy of the keys because Execute removes and re-adds entries in the
            // set during the loop.
            foreach (IEnumerator routine in new List<IEnumerator>(Routines.Keys))
            {
                if (!IsRunning(routine))
                {
                    // Stopped by a routine that ran earlier in this frame. The lookup gave it an id
                    // again, which CleanupRoutine had already removed.
                    _uniqueIdentifiers.Remove(routine);
                    continue;
                }
                var current = routine.Current;
                if (current != null)
                {
                    if (current is double)
                    {
                        if (TimeLeft(routine) > 0)
                        {
                            // Example: Current 105.0 with Timing.time at 100 gives TimeLeft 5, so
                            // this routine waits, and because doubles sort last and in ascending
                            // order, every later key is due even later.
                            return; // routines are sorted, so there can be no other routines to start now			
                        }
                    }
                    else if (current is AsyncOperation)
                    {
                        // A pending AsyncOperation keeps its place and is checked again next
                        // frame.
                        if (!((AsyncOperation)current).isDone)
                        {
                            continue; // skip over for now
                        }
                    }
                }

                // Null, finished operations, other values and due doubles all advance this frame.
                Execute(routine);
            }
        }

        /// <summary>
        /// Example: routines whose Currents are null, a string, 3.0 and 2.0 sort as null, string,
        /// 2.0, 3.0; equal groups fall through to the id tie-break.
        /// </summary>
        public int Compare (IEnumerator xEnum, IEnumerator yEnum)
        {
            var x = xEnum.Current;
            var y = yEnum.Current;
            if (x == null || y == null)
            {
                if (x != null)
                    return 1;
                if (y != null)
                    return -1;
            }
            else if (x is double || y is double)
            {
                if (!(x is double))
                    return -1;
                if (!(y is double))
                    return 1;
                double x_d = (double)x;
                double y_d = (double)y;
                if (x_d < y_d)
                    return -1;
                if (x_d > y_d)
                    return 1;
            }

            // ignore order, if it doesn't matter
            if (!_uniqueIdentifiers.ContainsKey (xEnum))
            {
                _uniqueIdentifiers [xEnum] = _nextUniqueIdentifier++;
            }

            if (!_uniqueIdentifiers.ContainsKey (yEnum))
            {
                _uniqueIdentifiers [yEnum] = _nextUniqueIdentifier++;
            }
            // The id difference orders ties by first comparison and is 0 only for the same
            // routine, so distinct routines never collide as keys.
            return _uniqueIdentifiers [xEnum] - _uniqueIdentifiers [yEnum];
        }

        public void StartRoutine (IEnumerator routine, GameObject go)
		{
			if (go != null)
			{
				// Dictionary.Add throws for a routine already linked, before the duplicate check
				// in StartRoutine is reached.
				_gameObjects.Add (routine, go);
				_debugInfo.Add (routine, string.Format("{0}: {1}", FullName(go), IXBERO.Core.Utilities.StackTraceUtility.ExtractStackTrace()));
			}

			StartRoutine (routine);
		}

        /// <summary>
        /// Walks from the object up through its parents and prepends each name, producing a path
        /// such as Root/Panel/Button.
        /// </summary>
        private string FullName (GameObject go)
        {
            var result = "";

            Transform t = go.transform;
            while (t != null)
            {
                if (result.Length == 0)
                {
                    result = t.name;
                }
                else
                {
                    result = string.Format("{0}/{1}", t.name, result);
                }

                t = t.parent;
            }

            return result;
        }

        public void StartRoutine(IEnumerator routine)
        {
            // check validity
            if (Routines.ContainsKey(routine))
            {
                // Only the sorted set is checked, which holds routines not currently waiting on a
                // child.
                throw new SchedulerException("You are calling StartRoutine on a routine that was already started.");
            }

            // add to data structures and start at once
            Routines.Add(routine, routine);
            // The first step runs synchronously inside this call.
            Execute(routine);
        }

        public bool IsRunning (IEnumerator routine)
        {
            return Routines.ContainsKey (routine);
        }

        public void StopRoutine (IEnumerator routine)
        {
            // Remove returns true only when the routine was in the set, meaning it was not waiting
            // on a child; that value is passed as leaf, and its parents are re-added without being
            // run now.
            var leaf = Routines.Remove (routine);
            CleanupRoutine (routine, leaf, false);
        }

        [Obsolete("You are calling MonoBehaviour.StartCoroutine while you meant to use Scheduler.StartRoutine instead.", true)]
        public void StartCoroutine(IEnumerator routine)
        {
            throw new InvalidOperationException("You are calling MonoBehaviour.StartCoroutine while you meant to use Scheduler.StartRoutine instead.");
        }

        [Obsolete("You are calling MonoBehaviour.StopCoroutine while you meant to use Scheduler.StopRoutine instead.", true)]
        public void StopCoroutine(IEnumerator routine)
        {
            throw new InvalidOperationException("You are calling MonoBehaviour.StopCoroutine while you meant to use Scheduler.StopRoutine instead.");
        }

        /// <summary>
        /// This is a helper method to allow a user to Start an action to be run at the start of the next Update cycle attached to a GameObject
        /// </summary>
        /// <param name="action">The action to perform</param>
        public void ExecuteNextFrame(GameObject go, Action action)
        {
            // NextFrame yields null first, so the action runs on a later Update rather than during
            // this call.
            StartRoutine(NextFrame(action), go);
        }
        public void ExecuteNextFrame(Action action)
        {
            StartRoutine(NextFrame(action));
        }

        [Obsolete("This is nasty! Just keep track of your routines, and clean them up yourself.")]
        public void DestroyedGameObject(GameObject go)
        {
            // The scan restarts after each stop because StopRoutine removes that routine from
            // _gameObjects; the loop ends once no routine is linked to go.
            IEnumerator routine;
            do
            {
                routine = null;
                foreach (var routineToGameObjectEntry in _gameObjects)
                {
                    if (ReferenceEquals(routineToGameObjectEntry.Value, go))
                    {
                        routine = routineToGameObjectEntry.Key;
                        break;
                    }
                }

                if (routine != null)
                {
                    StopRoutine(routine);
                }
            } while (routine != null);
        }

        private void Execute(IEnumerator routine)
        {
            // Removed before MoveNext because the sorted position depends on Current, which
            // MoveNext changes; it is added back afterwards under its new Current.
            Routines.Remove(routine);

            GameObject go = null;
            bool result = false;
            // Unity's == reports a destroyed object as null, so a destroyed GameObject reaches the
            // else branch; result stays false and the routine is cleaned up as finished without
            // another step.
            if (_gameObjects.TryGetValue (routine, out go))
            {
                if (go != null)
                {
                    result = routine.MoveNext();
                }
                else
                {
                    string name = "unknown";
                    try
                    {
                        // On a destroyed or null object this throws, and the name stays "unknown".
                        name = go.name;
                    }
                    catch{}
                    var debugInfo = "";
                    if (_debugInfo.ContainsKey(routine))
                    {
                        debugInfo = "\n" + _debugInfo[routine];
                    }
                    Debug.LogError (string.Format("Routine was still running on gameObject ({0}) that has been destroyed.{1}", name, debugInfo));
                }
            }
            else
            {
                result = routine.MoveNext();
            }

            // False from MoveNext, or the destroyed-GameObject case, sends the routine to
            // CleanupRoutine as a finished leaf whose parents are resumed at once.
            if (result)
            {
                // A routine that yields an enumerator is not re-added to the set; it is only
                // recorded under that child.
                IEnumerator nestedRoutine = routine.Current as IEnumerator;
                if (nestedRoutine != null)
                {
                    // the routine now waits for nestedRoutine
                    if (!_parents.ContainsKey(nestedRoutine))
                    {
                        _parents[nestedRoutine] = new List<IEnumerator>();
                    }
                    _parents[nestedRoutine].Add(routine);

                    //check if nestedRoutine is itself waiting for a child
                    bool isrunning = IsRunning(nestedRoutine);
                    // The child counts as running if it is in the set or is itself recorded as
                    // waiting on another child.
                    if (!isrunning)
                    {
                        // check all routines waiting...
                        foreach (List<IEnumerator> children in _parents.Values )
                        {
                            if (children.Contains(nestedRoutine))
                            {
                                // found it, so it is waiting for a child
                                isrunning = true;
                                break;
                            }
                        }
                    }

                    if (!isrunning)
                    {
                        // no existing, so it is a real leaf ... start it instead of the parent
                        Routines.Add(nestedRoutine, nestedRoutine);

                        // The child inherits the parent's GameObject link, then runs its first
                        // step here through recursion.
                        if (go != null)
                        {
                            _gameObjects.Add(nestedRoutine, go);
                            _debugInfo.Add (nestedRoutine, string.Format("{0}: {1}", FullName(go), IXBERO.Core.Utilities.StackTraceUtility.ExtractStackTrace()));
                        }

                        Execute(nestedRoutine);
                    }
                    else if (_parents[nestedRoutine].Count < 2)
                    {
                        Debug.LogWarning("Child routine was already running, but it had no parent routines!");
                    }
                    //subroutine already running
                }
                else
                {

                    if (Routines.ContainsKey(routine))
                    {
                        Debug.LogWarning(String.Format("Routine {0} with Current {1} is already in Routines as {2} with current {3}", routine, routine.Current, Routines[routine], Routines[routine].Current));
                    }

                    // For any other value the routine goes back into the set at its new position,
                    // and Update decides when to advance it.
                    Routines.Add(routine, routine);
                    return;
                }
            }
            else
            {
                // now cleanup lists...
                CleanupRoutine(routine, true, true);
            }
        }


        /// <summary>
        /// A leaf has finished or stopped, so the routines waiting on it are resumed. A non-leaf is
        /// detached from the child it waits on, and the routines waiting on it are resumed too. The
        /// child is stopped when no other routine waits on it.
        /// </summary>
        private void CleanupRoutine(IEnumerator routine, bool leaf, bool executeParents)
        {
            // Per-routine bookkeeping is dropped in every case, including the routine's tie-break
            // id.
            _gameObjects.Remove(routine);
			_debugInfo.Remove (routine);
			_uniqueIdentifiers.Remove (routine);
            if (leaf)
            {
                // the routine is a leaf that can be removed... check if there where other routines waiting for it
                if (_parents.ContainsKey(routine))
                {
                    var parents = _parents[routine];
                    _parents.Remove(routine);
                    // All parents go back into the set before any of them runs, because each
                    // Execute starts by removing its routine from the set.
                    foreach (var parent in parents)
                    {
                        // restart parent                        

                        Routines.Add(parent, parent);
                    }
                    // StopRoutine passes false, so parents resume on a later Update instead of
                    // inside the stop call.
                    if (executeParents)
                    {
                        foreach (var parent in parents)
                        {
                            Execute(parent);
                        }
                    }
                }
            }
            else
            {
                // The key found here, held in parent, is the child routine that routine is waiting
                // on.
                IEnumerator parent = null;
                bool lastChild = false;
                foreach (var key in _parents.Keys)
                {
                    if (_parents[key].Contains(routine))
                    {
                        parent = key;
                        // If other routines also wait on that child, only routine is taken off its
                        // list and the child keeps running.
                        if (_parents[key].Count > 1)
                        {
                            _parents[key].Remove(routine);
                        }
                        else
                        {
                            lastChild = true;
                        }
                        break;
                    }
                }

                if (parent == null)
                {
                    Debug.LogWarning("Unable to find routine in _parents");
                    return;
                }

                if (lastChild)
                {
                    // routine was the child's last waiter, so the child is stopped too, and the
                    // routines waiting on routine resume as in the other branch
                    _parents.Remove(parent);
                    // The child is removed from the set, which is true only if it is a leaf, and
                    // cleaned up without resuming waiters; its entry in _parents was already
                    // removed above.
                    var parentLeaf = Routines.Remove(parent);
                    CleanupRoutine(parent, parentLeaf, false);
                    // Routine is then cleaned up as a leaf, so the routines waiting on it resume
                    // as in the leaf branch.
                    CleanupRoutine(routine, true, executeParents);
                }
                else
                {
                    CleanupRoutine(routine, true, executeParents);
                }
            }
        }

        /// <summary>
        /// With a null action the routine ends on its first step without waiting a frame.
        /// </summary>
        public static IEnumerator NextFrame(Action action)
        {
            if (action != null)
            {
                yield return null;
                action();
            }
        }

        public static double TimeLeft(IEnumerator routine)
        {
            object current = routine.Current;
            if (current == null)
            {
                // Returns a value just above 0, so a check such as TimeLeft > 0 treats a null
                // Current as not yet due.
                return 0.000001;
            }
            else if (current is double)
            {
                // Example: Current 105.0 with Timing.time at 100.0 leaves 5 game seconds.
                return ((double)current - Timing.time);
            }
            else
            {
                Debug.LogWarning (string.Format ("TimeLeft requested on routine of which current (type {0}) is not a double", current.GetType ()));
                return 0;
            }
        }
    }
}
