/*
 * LitJson fills these public fields from the JSON keys with the same names.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Belririx.Masterdata.Equipment
{
class ComposeRarityRatioJson {
    public int id;
    public int rarity;
    public float ratio;
    public ComposeRarityRatioJson() {}
}
}
