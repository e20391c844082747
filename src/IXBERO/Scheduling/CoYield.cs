/*
 * Records what a routine waits on together with a kind tag, and turns it on request into the
 * object that Unity's coroutine runner or the IXBERO Scheduler waits on. The static On overloads
 * and NextFrame choose the kind from the argument type. UnityYieldable and IXBEROYieldable each
 * switch on that kind, and they treat a nested enumerator and a game-time double differently.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.Networking;

namespace IXBERO.Scheduling
{
    /// <summary>
    /// Tags what a routine waits on with its kind, so the same statement can be handed to Unity or
    /// to the IXBERO Scheduler.
    /// </summary>
    public class CoYield : IYieldStatement
    {
        /// <summary>
        /// Enumerator is a nested routine, WWW and UnityYield carry Unity yield objects,
        /// IXBEROYield carries a double for the Scheduler, and NullYield means wait one frame.
        /// </summary>
        protected enum YieldType
        {
            Enumerator,
            WWW,
            UnityYield,
            IXBEROYield,
            NullYield
        }

        private object _yieldable;
        private YieldType _type;

        /// <summary>
        /// Neither Unity nor the Scheduler waits on a UnityWebRequest itself, so both get a wait
        /// until the sent request is done.
        /// </summary>
        public static IYieldStatement On(UnityWebRequest webRequest)
        {
            // The lambda captures the request, so isDone is read again each time the WaitUntil is
            // polled.
            return new CoYield(YieldType.WWW, new WaitUntil(() => webRequest.isDone));
        }

        public static IYieldStatement On(double ixberoYield)
        {
            // The double is kept as a point in game time, not a duration: Scheduler.Update
            // compares it with Timing.time, so On(120.0) while Timing.time is 100 holds the
            // routine for about 20 game seconds.
            return new CoYield(YieldType.IXBEROYield, ixberoYield);
        }

        public static IYieldStatement On(float waitSeconds)
        {
            // Unlike the double overload, this waits in Unity time through WaitForSeconds, which
            // follows Time.timeScale.
            var unityYield = new WaitForSeconds(waitSeconds);
            return new CoYield(YieldType.UnityYield, unityYield);
        }

        public static IYieldStatement On(YieldInstruction unityYield)
        {
            return new CoYield(YieldType.UnityYield, unityYield);
        }

        /// <summary>
        /// The enumerator is stored, not started; UnityYieldable starts it on a runner, while
        /// IXBEROYieldable gives it to the Scheduler to run as a child routine.
        /// </summary>
        public static IYieldStatement On(IEnumerator busyEnumerator)
        {
            return new CoYield(YieldType.Enumerator, busyEnumerator);
        }

        /// <summary>
        /// No yieldable is stored, so both converters reach their default case and return null,
        /// which both runners treat as waiting one frame.
        /// </summary>
        public static IYieldStatement NextFrame()
        {
            return new CoYield();
        }


        protected CoYield()
        {
            _type = YieldType.NullYield;
        }

        protected CoYield(YieldType type, object yieldable)
        {
            _type = type;
            _yieldable = yieldable;
        }

        public object UnityYieldable(MonoBehaviour runner)
        {
            switch (_type)
            {
                case YieldType.Enumerator:
                    // Without a MonoBehaviour there is nothing to start the enumerator on, so the
                    // parameterless UnityYieldable always throws for this kind.
                    if (runner == null)
                    {
                        Debug.LogError ("Error! Cannot use busy IEnumerator a unity yield statement!");
                        throw new Exception ("Error! Cannot use busy IEnumerator a unity yield statement!");
                    }
                    var busyEnum = _yieldable as IEnumerator;
                    if (busyEnum == null)
                    {
                        Debug.LogError ("Busy IEnumerator was null. This is unexpected!");
                        throw new Exception ("Busy IEnumerator was null. This is unexpected!");
                    }
                    // Unity waits on the returned Coroutine until the nested enumerator finishes.
                    return runner.StartCoroutine (busyEnum);
                case YieldType.WWW:
                case YieldType.UnityYield:
                    if (_yieldable == null)
                    {
                        Debug.LogError ("A unity yield object was null. This is unexpected!");
                        throw new Exception ("A unity yield object was null. This is unexpected!");
                    }
                    return _yieldable;
                // Unity cannot use the double, so the routine gets null and resumes next frame
                // instead of waiting for that game time.
                case YieldType.IXBEROYield:
                    Debug.LogWarning ("A IXBERO yield instruction is being passed to the Unity Scheduler. You probably don't want this!");
                    return null;
                default:
                    return null;
            }
        }

        public object UnityYieldable()
        {
            return UnityYieldable(null);
        }

        public object IXBEROYieldable()
        {
            switch (_type)
            {
                case YieldType.Enumerator:
                    // The Scheduler runs the returned enumerator as a child and resumes the parent
                    // when it finishes.
                    if (!(_yieldable is IEnumerator))
                    {
                        Debug.LogError ("Busy IEnumerator was null. This is unexpected!");
                        throw new Exception ("Busy IEnumerator was null. This is unexpected!");
                    }
                    return _yieldable;
                // A WaitUntil is a CustomYieldInstruction and therefore an IEnumerator, so the
                // Scheduler runs it as a child routine until its condition holds.
                case YieldType.WWW:
                case YieldType.UnityYield:
                case YieldType.IXBEROYield:
                    if (_yieldable == null)
                    {
                        Debug.LogError ("A yield object was null. This is unexpected!");
                        throw new Exception ("A yield object was null. This is unexpected!");
                    }
                    return _yieldable;
                default:
                    return null;
            }
        }
    }
}
