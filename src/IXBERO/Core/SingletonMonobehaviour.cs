/*
 * Gives a MonoBehaviour subclass one static instance. Awake registers the first component to wake,
 * a later one destroys itself, and OnDestroy clears the slot only when the registered instance
 * goes. Subclasses that override Awake or OnDestroy must call the base, and can check
 * _isValidNewInstance to skip their own setup.
 */
using UnityEngine;

namespace IXBERO.Core
{
    /// <summary>
    /// The first instance to wake becomes Instance; a later one is not accepted
    /// (_isValidNewInstance stays false) and is destroyed.
    /// </summary>
    public abstract class SingletonMonobehaviour<T> : MonoBehaviour where T : MonoBehaviour
    {
        /// <summary>
        /// One slot per closed type T, since each generic instantiation has its own statics.
        /// </summary>
        private static T _instance;

        protected bool _isValidNewInstance;

        public static T Instance
        {
            get
            {
                if (_instance == null)
                {
                    Debug.LogError(string.Format("No instance of {0} is available.", typeof(T).Name));
                }
                return _instance;
            }
        }

        public static T InstanceIfAvailable
        {
            get
            {
                // The comparison uses Unity's overloaded ==, so a destroyed object still in the
                // slot comes back as a real null.
                return _instance == null ? null : _instance;
            }
        }

        public static bool IsAvailable
        {
            get
            {
                return _instance != null;
            }
        }

        protected virtual void Awake()
        {
            if (_instance != null && _instance != this)
            {
                Debug.LogWarning(string.Format("A second {0} was not accepted; {1} stays the instance.", typeof(T).Name, _instance.name));
                _isValidNewInstance = false;
                Destroy(this);
                return;
            }
            // T must be the deriving class or a base of it; otherwise this cast throws
            // InvalidCastException.
            _instance = (T)(MonoBehaviour)this;
            _isValidNewInstance = true;
        }

        protected virtual void OnDestroy()
        {
            if (_instance == this)
            {
                _instance = null;
            }
        }
    }
}
