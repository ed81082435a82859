/*
 * Holds four inspector-assigned GameObject arrays, one per clan element, and returns the one
 * matching a given element; any element not listed falls back to the Ki array.
 */
using UnityEngine;

public class DamageFont : MonoBehaviour {
    public GameObject[] Ki;
    public GameObject[] Do;
    public GameObject[] Ai;
    public GameObject[] Raku;

	public GameObject[] GetElementFont(Belririx.Masterdata.Clan.Element element)
	{
		switch (element)
		{
		case Belririx.Masterdata.Clan.Element.Ki: return Ki;
		case Belririx.Masterdata.Clan.Element.Do: return Do;
		case Belririx.Masterdata.Clan.Element.Ai: return Ai;
		case Belririx.Masterdata.Clan.Element.Raku: return Raku;
		default:
			break;
		}
		return Ki;
	}
}
