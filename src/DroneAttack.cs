/// <summary>
/// Perk whose activation only switches on the GlobalModifier's DroneGun flag.
/// </summary>
public class DroneAttack : PerkBaseSingleton<DroneAttack> {
	public override void Activate(){
		THUtils.SingletonAutoInstance<GlobalModifier>.Instance.DroneGun = true;
	}
}
