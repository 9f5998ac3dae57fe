/// <summary>
/// Perk that stores its extra hit points in GlobalModifier, fully heals the player, then adds a
/// glow bar to the health display and rescales the bar by 1.3.
/// </summary>
public class MoreHealthPerk : PerkBase {
	[UnityEngine.SerializeField]
	private int _additionalHP;
	
	public override void Activate(){
		int healthStages=UnityEngine.Mathf.CeilToInt((float)_additionalHP/(float)THUtils.Singleton<PhysicsPlayer>.Instance.MaxHealth);
		_additionalHP=THUtils.SingletonAutoInstance<GlobalModifier>.Instance.AdditionalHealthPoints=_additionalHP;
		THUtils.Singleton<PhysicsPlayer>.Instance.FullHeal();

		//Rescale the Hp Bar
		UnityEngine.Transform glowBar=THResources.Effects.FXGlowBarHealth.Instantiate().transform;
		glowBar.parent=THUtils.Singleton<PlayerHealthDisplay>.Instance.Background;
		// Assigning parent keeps the world pose, so the local pose is reset to sit the glow on the
		// background.
		glowBar.localRotation=UnityEngine.Quaternion.identity;
		glowBar.localPosition=UnityEngine.Vector3.zero;
		glowBar.localScale=UnityEngine.Vector3.one;
		THUtils.Singleton<PlayerHealthDisplay>.Instance.RescaleBar(1.3f);
	}
}
