using UnityEngine;

namespace THUtils
{
    /// <summary>
    /// Scene singleton. Instance is null until an instance registers in Awake, and is cleared when
    /// that instance is destroyed; it never searches for or creates one.
    /// </summary>
    public class Singleton<T> : MonoBehaviour where T : Singleton<T>
    {
        protected static T _instance;

        public static T Instance
        {
            get { return _instance; }
        }

        protected virtual void Awake()
        {
            _instance = (T)this;
        }

        protected virtual void OnDestroy()
        {
            if (ReferenceEquals(_instance, this))
            {
                _instance = null;
            }
        }
    }

    /// <summary>
    /// Singleton that creates its own GameObject on first use, so it can be reached where no
    /// scene object exists (perks, pathfinding).
    /// </summary>
    public class SingletonAutoInstance<T> : MonoBehaviour where T : SingletonAutoInstance<T>
    {
        private static T _instance;

        public static T Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new GameObject(typeof(T).Name).AddComponent<T>();
                }
                return _instance;
            }
        }
    }

    /// <summary>
    /// Settings asset loaded from the Resources root by its type name on first use; loaded again
    /// if the cached one was destroyed.
    /// </summary>
    public class ScriptableSingleton<T> : ScriptableObject where T : ScriptableObject
    {
        private static T _instance;

        public static T Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = Resources.Load<T>(typeof(T).Name);
                }
                return _instance;
            }
        }
    }
}
