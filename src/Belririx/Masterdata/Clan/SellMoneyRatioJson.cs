/*
 * Plain record whose public field names must match the JSON keys that LitJson maps.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Belririx.Masterdata.Clan
{
class SellMoneyRatioJson {
    public int id;
    public int rarity;
    public float ratio;
    public SellMoneyRatioJson() {}
}
}
