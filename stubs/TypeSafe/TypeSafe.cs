// Stand-in for the TypeSafe runtime (Stompy Robot) behind the generated THResources: typed resources loaded through
// UnityEngine.Resources by path.
using System.Collections.Generic;
using UnityEngine;

namespace TypeSafe.Linq { internal class NamespaceAnchor { } } // imported by the game, nothing used from it

namespace TypeSafe
{
    public interface IResource
    {
        void Unload();
    }

    public class Resource<T> : IResource where T : Object
    {
        readonly string _path;
        T _asset;

        public Resource(string name, string path) { _path = path; }

        // Resources.Load<T>(path), cached.
        public T Load() => _asset != null ? _asset : (_asset = Resources.Load<T>(_path));

        public void Unload() => _asset = null;
    }

    public class PrefabResource : Resource<GameObject>
    {
        public PrefabResource(string name, string path) : base(name, path) { }

        public GameObject Instantiate() => Object.Instantiate(Load());
    }

    public static class TypeSafeUtil
    {
        public static List<Resource<T>> GetResourcesOfType<T>(IList<IResource> resources) where T : Object
        {
            var list = new List<Resource<T>>();
            foreach (var r in resources) if (r is Resource<T> t) list.Add(t);
            return list;
        }

        public static void UnloadAll(IList<IResource> resources)
        {
            foreach (var r in resources) r.Unload();
        }
    }
}
