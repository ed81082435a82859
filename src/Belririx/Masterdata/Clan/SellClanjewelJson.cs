using LitJson;
using Util;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using System;

namespace Belririx.Masterdata.Clan
{
    /// <summary>
    /// クラン売却値(generated from SellClanjewel)
    /// The field names must match the JSON keys, because LitJson maps them by name.
    /// </summary>
    [Serializable]
    internal class SellClanjewelJson
    {
        public int id;
        public int rarity;
        public int value;
        public SellClanjewelJson() {}
    }
}
