using LitJson;
using Util;
using System.Linq;
using UnityEngine;

namespace Belririx.Masterdata.Clan
{
    /// <summary>
    /// クラン売却値(generated from SellClanjewel)
    /// </summary>
    internal class SellClanjewelJson
    {
        public int id;
        public int rarity;
        public int value;
    }
}
