/// <summary>
/// Kinds of note; the notes data names them in its Type field.
/// </summary>
public enum NoteType
{
	Tablet,
	Weapon,
	History,
	Tip,
	Cutscene,
	ConceptArt,
	LocationVideo,
	LocationPhoto,
}
