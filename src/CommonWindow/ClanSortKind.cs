/*
 * Nine clan sort keys, implicitly zero to eight; inserting one shifts every later value.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace CommonWindow
{
    public enum ClanSortKind
    {
        Level,
        GeneratedTime,
        Atack,
        Defence,
        Name,
        Rarity,
        SkillCharge,
        Synchro,
        Heal,
    }
}
