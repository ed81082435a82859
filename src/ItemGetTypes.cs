/// <summary>
/// Grade of the item a stance chain earns in Battle3SceneBehaviour: none, B or C.
/// </summary>
public enum ItemGetTypes
{
	NoItem,
	ItemgetB1,
	ItemgetC1,
}
