// Stand-in for MoreMountains.Tools singletons (MMSingleton, MMPersistentSingleton): not the real
// MoreMountains library. The instance is the one that woke, else found in the scene, else created.
using UnityEngine;

namespace MoreMountains.Tools
{
    static class SingletonLookup
    {
        /// <summary>The one in the scene, else a new object carrying it.</summary>
        internal static T FindOrCreate<T>() where T : Component
        {
            T found = Object.FindObjectOfType<T>();
            return found != null ? found : new GameObject(typeof(T).Name + "_AutoCreated").AddComponent<T>();
        }
    }

    public class MMSingleton<T> : MonoBehaviour where T : Component
    {
        protected static T _instance;

        public static T Instance
        {
            get
            {
                if (_instance == null) _instance = SingletonLookup.FindOrCreate<T>();
                return _instance;
            }
        }

        protected virtual void Awake() { _instance = this as T; }
    }

    /// <summary>The first instance is kept across scenes; a later copy destroys itself.</summary>
    public class MMPersistentSingleton<T> : MonoBehaviour where T : Component
    {
        protected static T _instance;

        public static T Instance
        {
            get
            {
                if (_instance == null) _instance = SingletonLookup.FindOrCreate<T>();
                return _instance;
            }
        }

        protected virtual void Awake()
        {
            if (_instance == null)
            {
                _instance = this as T;
                DontDestroyOnLoad(transform.gameObject);
            }
            else if (_instance != this)
            {
                Destroy(gameObject);
            }
        }
    }
}
