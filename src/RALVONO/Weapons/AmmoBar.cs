/*
 * Shows the equipped weapon's remaining availability as a mesh bar and hides it while the default
 * weapon is held; it listens for the player's weapon changes and refreshes the fill every frame
 * while active.
 */
using THUtils;
using UnityEngine;
using DG.Tweening;

namespace RALVONO.Weapons
{
    public class AmmoBar : Singleton<AmmoBar>
    {
        [SerializeField] private MeshBar _barImage;
        [SerializeField] private SpriteRenderer _backgroundImage;
        [SerializeField] private MeshFilter _weaponMesh;
        
        private float _bgAlpha;

        private void Start()
        {
            _bgAlpha = _backgroundImage.color.a;
            // A zero-duration fade makes the background transparent at once; _bgAlpha keeps the
            // alpha to fade back to.
            _backgroundImage.DOFade(0, 0);

            _barImage.SetColor(Color.clear);
            // Subscribed before the object deactivates itself, so the player's equip event can
            // switch the bar on again later.
            Singleton<PhysicsPlayer>.Instance.OnEquipWeapon += DoFade;
            gameObject.SetActive(false);
        }

        private void DoFade(WeaponBase weapon)
        {
            // The default weapon hides the bar; any other shows it in that weapon's color and
            // mesh, refilled to 1.
            bool visible = weapon.WeaponType != Google2u.GSWeapons.rowIds.Default;
            _barImage.SetColor(weapon.UiBarColor);
            _weaponMesh.mesh = weapon.UiMesh;
            gameObject.SetActive(visible);
            _barImage.DOFade(visible ? 1 : 0, 0.1f).SetEase(Ease.InOutSine);
            _backgroundImage.DOFade(visible ? _bgAlpha : 0, 0.1f).SetEase(Ease.InOutSine);
            _barImage.FillAmount = 1;
        }

        public void ForceVisibility(bool visible)
        {
            // The bar cannot be forced visible while the default weapon is equipped.
            if (visible && Singleton<PhysicsPlayer>.Instance.ActiveWeapon.WeaponType == Google2u.GSWeapons.rowIds.Default)
            {
                visible = false;
            }

            gameObject.SetActive(visible);
        }

        private void Update()
        {
            // E.g. 3 of 10 seconds left gives a fill of 0.3.
            _barImage.FillAmount = Singleton<PhysicsPlayer>.Instance.ActiveWeapon.CurrentAvailableTime /
                                   Singleton<PhysicsPlayer>.Instance.ActiveWeapon.AvailableTime;
        }
    }
}
