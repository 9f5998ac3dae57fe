/// <summary>
/// Perk that fully heals the player, offered only at half health or less.
/// </summary>
public class FullHealth : PerkBaseSingleton<FullHealth> {
	[UnityEngine.SerializeField]
	private int _additionalHP;
	
	/// <summary>
	/// With MaxHealth 100, Health 50 qualifies, 51 does not.
	/// </summary>
	public override bool CanBePicked {
		get { return THUtils.Singleton<PhysicsPlayer>.Instance.Health <= THUtils.Singleton<PhysicsPlayer>.Instance.MaxHealth/2f; }
	}

	public override void Activate(){
		THUtils.Singleton<PhysicsPlayer>.Instance.FullHeal();
	}
}
