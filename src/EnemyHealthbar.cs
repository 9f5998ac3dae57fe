/*
 * Each frame this sets a mesh bar to the parent enemy's health as a fraction of its starting
 * health and turns the bar using the camera's up vector. SetVisibility shows or hides the bar, its
 * background and the optional extra object together, and enabling the component always shows them.
 */
using UnityEngine;

public class EnemyHealthbar : MonoBehaviour
{
    [SerializeField]
    protected MeshBar _bar;
    [SerializeField]
    protected Transform _background;
    [SerializeField]
    private GameObject _additionalObject;

    private EnemyBase _target;

    private void Awake()
    {
        _target = GetComponentInParent<EnemyBase>();
    }

    private void OnEnable()
    {
        SetVisibility(true);
    }

    private void Update()
    {
        // For example, 30 health out of an initial 100 gives a fill of 0.3.
        _bar.FillAmount = _target.Health / _target.InitialHealth;

        transform.LookAt(_target.transform.position * 2f, MiveRix.Singleton<CameraAbovePlayer>.Instance.transform.up);
    }

    public void SetVisibility(bool visible)
    {
        _bar.gameObject.SetActive(visible);
        _background.gameObject.SetActive(visible);
        if (_additionalObject)
        {
            _additionalObject.SetActive(visible);
        }
    }
}
