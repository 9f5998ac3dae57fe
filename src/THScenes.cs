/// <summary>
/// The scenes in the build, in the form TypeSafe generates beside THResources. A value's name is
/// the scene's name.
/// </summary>
public enum THScenes {
	Menu,
	MASTERscene,
	Tutorial,
	Credits,
}
