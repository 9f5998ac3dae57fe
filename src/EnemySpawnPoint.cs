/*
 * Marks places in the level where enemy groups can spawn, with optional child points that add more
 * positions to the same group. Awake gives each child its own marker, a sphere collider, the spawn
 * point layer and a link back to its parent, so physics queries that hit a child resolve to the
 * parent through SelfOrParentCollider.
 */
using System.Linq;
using THUtils;
using UnityEngine;

public class EnemySpawnPoint : MonoBehaviour
{
    [SerializeField]
    private Transform[] _childSpawnPoints;
    private EnemySpawnPoint _spawnParent;
        
    void Awake()
    {
        if(_childSpawnPoints != null)
        {
            foreach(var c in _childSpawnPoints)
            {
                if (c == null)
                    continue;
                var child = c.GetComponent<EnemySpawnPoint>();
                if (child == null)
                    child = c.gameObject.AddComponent<EnemySpawnPoint>();
                if(child.GetComponent<SphereCollider>() == null)
                {
                    child.gameObject.AddComponent<SphereCollider>();
                }
                child.gameObject.layer = LayerMask.NameToLayer("EnemySpawnPoint");
                // The parent link lets SelfOrParentCollider map a child to its group.
                child._spawnParent = this;
            }
        }
    }

    /// <summary>
    /// Returns the position of each non-null child followed by the point's own position. With no
    /// children, only its own position is returned.
    /// </summary>
    public Vector3[] GetSpawnPoints()
    {
        var self = transform.position.THToSingleArray();
        if (_childSpawnPoints == null || _childSpawnPoints.Length == 0)
            return self;
        return _childSpawnPoints.Where(t => t != null)
            .Select(t => t.position)
            .Concat(self).ToArray();
    }

    public Collider SelfOrParentCollider
    {
        get { return _spawnParent == null ? GetComponent<Collider>() : _spawnParent.GetComponent<Collider>(); }
    }

    /// <summary>
    /// Runs when the component is added in the editor, so a new spawn point gets its collider and
    /// layer.
    /// </summary>
    void Reset()
    {
        if (GetComponent<SphereCollider>() == null)
        {
            gameObject.AddComponent<SphereCollider>();
        }
        gameObject.layer = LayerMask.NameToLayer("EnemySpawnPoint");
    }

    public void OnDrawGizmos()
    {
        Gizmos.color = Color.red;
        Gizmos.DrawSphere(transform.position, 1);
        if(_childSpawnPoints != null)
        {
            foreach (var c in _childSpawnPoints)
            {
                if (c != null)
                    Gizmos.DrawSphere(c.position, 1);
            }
        }
    }
}
