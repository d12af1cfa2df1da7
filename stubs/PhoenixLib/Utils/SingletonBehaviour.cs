// Stand-in for the maker's utility library (PhoenixLib.Utils), written from its callers.
using UnityEngine;

namespace PhoenixLib.Utils
{
    /// <summary>
    /// A scene singleton: the first instance to wake becomes Instance until it is destroyed. A
    /// duplicate is left for the subclass to handle.
    /// </summary>
    public class SingletonBehaviour<T> : MonoBehaviour where T : SingletonBehaviour<T>
    {
        public static T Instance { get; private set; }

        /// <summary>
        /// True to keep the instance alive when another scene loads.
        /// </summary>
        public virtual bool KeepAliveBetweenScenes => false;

        protected virtual void Awake()
        {
            if (Instance != null)
                return;

            Instance = (T)this;
            if (KeepAliveBetweenScenes)
                DontDestroyOnLoad(gameObject);
        }

        protected virtual void OnDestroy()
        {
            if (Instance == this)
                Instance = null;
        }
    }
}
