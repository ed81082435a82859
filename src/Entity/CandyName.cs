/*
 * Maps each candy kind to its display name through a dictionary built on every call, so an
 * unlisted value throws KeyNotFoundException.
 */
using System.Collections.Generic;
using Belririx.Masterdata.Candy;

namespace Entity
{
    public class CandyName
    {
        public static string Get(CandyEnum e)
        {
            var dic = new Dictionary<CandyEnum, string>();
            dic.Add(CandyEnum.Yellow, "喜のココロキャンディ");
            dic.Add(CandyEnum.Red, "怒のココロキャンディ");
            dic.Add(CandyEnum.Green, "楽のココロキャンディ");
            dic.Add(CandyEnum.Blue, "哀のココロキャンディ");
            dic.Add(CandyEnum.SpecialYellow, "歓喜のココロキャンディ");
            dic.Add(CandyEnum.SpecialRed, "憤怒のココロキャンディ");
            dic.Add(CandyEnum.SpecialGreen, "快楽のココロキャンディ");
            dic.Add(CandyEnum.SpecialBlue, "悲哀のココロキャンディ");
            return dic[e];
        }
    }
}
