/// <summary>
/// Perk whose activation writes its serialized radius multiplier, 1.3 unless the inspector changes
/// it, into the shared GlobalModifier's DefuseRadius.
/// </summary>
public class BiggerDefuseRadius : PerkBaseSingleton<BiggerDefuseRadius> {
	[UnityEngine.SerializeField]
	private UnityEngine.Material _circularBarMaterial;
	[UnityEngine.SerializeField]
	private float _radiusModifier=1.3f;

	public UnityEngine.Material CircularBarMaterial {
		get { return _circularBarMaterial; }
	}

	public override void Activate(){
		THUtils.SingletonAutoInstance<GlobalModifier>.Instance.DefuseRadius = _radiusModifier;
	}
}
