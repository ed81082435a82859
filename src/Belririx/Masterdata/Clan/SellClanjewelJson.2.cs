using UnityEngine;
using UnityEngine.UI;
using System;

namespace Belririx.Masterdata.Clan
{
/// <summary>
/// The field names must match the JSON keys, because LitJson maps them by name.
/// </summary>
[Serializable]
class SellClanjewelJson {
    public int id;
    public int rarity;
    public int value;
    public SellClanjewelJson() {}
}
}
