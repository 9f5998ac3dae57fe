/// <summary>
/// The project's physics layers, name = layer index, in the form TypeSafe generates beside
/// THResources. This is the one table of named layers: the start hands it to the engine, so
/// NameToLayer, GetMask and the literal masks in the code (e.g. 512 = CollisionObjects, 2048 =
/// Craters, 813760512 = the four enemy layers, 813761280 = those with Player and CollisionObjects)
/// all mean the same layers.
/// </summary>
public enum THLayers {
	Default = 0,
	Player = 8,
	CollisionObjects = 9,
	Ground = 10,
	Craters = 11,
	Player_CombatJetpack = 12,
	Pickup = 13,
	BossBombBlocker = 14,
	NoBombSpawning = 15,
	Enemy = 16,
	Destroyable = 18,
	EnemySpawnPoint = 22,
	EnemyOnPath = 23,
	EnemyCollision = 27,
	BigEnemy = 28,
	BigEnemyOnPath = 29,
}

/// <summary>
/// Layer bit masks to OR into a LayerMask argument.
/// </summary>
public static class Mask {
	public const int Player = 1 << (int)THLayers.Player;
	public const int Ground = 1 << (int)THLayers.Ground;
	/// <summary>
	/// Every enemy layer (813760512), the targets of the player's rockets.
	/// </summary>
	public const int RocketTarget = 1 << (int)THLayers.Enemy | 1 << (int)THLayers.EnemyOnPath | 1 << (int)THLayers.BigEnemy | 1 << (int)THLayers.BigEnemyOnPath;
}

public struct LayerIndex {
	public static readonly LayerIndex Ground = new LayerIndex(THLayers.Ground);

	public readonly int Index;

	private LayerIndex(THLayers layer) {
		Index = (int)layer;
	}
}
