using THUtils;
using UnityEngine;

/// <summary>
/// Flashes the skybox tint toward the hurt colour when the player takes damage and fades it back.
/// </summary>
public class SkyboxMaterialHelper : Singleton<SkyboxMaterialHelper>
{
    [SerializeField] private Material _skybox;
    [SerializeField] private string _colorProperty = "_Tint";
    [SerializeField] private Color _hurtColor = Color.red;
    [SerializeField] private float _fadeTime = 0.5f;

    private Color _normalColor;
    private float _hurt;

    private void Start()
    {
        _normalColor = _skybox.GetColor(_colorProperty);
    }

    public void DoHurtEffect()
    {
        _hurt = 1;
    }

    private void Update()
    {
        if (_hurt <= 0)
        {
            return;
        }
        _hurt = Mathf.MoveTowards(_hurt, 0, Time.deltaTime / _fadeTime);
        _skybox.SetColor(_colorProperty, Color.Lerp(_normalColor, _hurtColor, _hurt));
    }
}
