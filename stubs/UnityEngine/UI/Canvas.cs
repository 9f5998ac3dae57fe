// Stand-in for Unity's engine API (UnityEngine): Canvas and CanvasGroup, as state (nothing is drawn).
// Stand-in only: CanvasGroup.AllowsInteraction(GameObject) tells whether the enabled CanvasGroups on the object and its
// parents let it be interacted with (what Selectable.IsInteractable checks), for the host's pointer.
namespace UnityEngine
{
    public class Canvas : Behaviour
    {
        public bool overrideSorting;
        public int sortingOrder;
    }

    public class CanvasGroup : Behaviour
    {
        public float alpha = 1;
        public bool interactable = true;

        public static bool AllowsInteraction(GameObject go)
        {
            for (var t = go.transform; t != null; t = t.parent)
            {
                var g = t.GetComponent<CanvasGroup>();
                if (g != null && g.enabled && !g.interactable) return false;
            }
            return true;
        }
    }
}
