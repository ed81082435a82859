/*
 * Static lookups between character ids (cid), display names, numeric ids and screen order, built
 * on the Character master data and the name_alias table in CharacterSettings. GetCids fixes the
 * six-character display order used by the index-based methods. The first five of those cids also
 * form the trinary set, numbered 1 to 5. Name lookups try the master data first, then fall back to
 * aliases or default values instead of throwing.
 */
using System.Collections.Generic;
using System.Linq;
using BranoTo;
using Util;
using String = System.String;
using Belririx.Masterdata.Character;
using Character = Belririx.Masterdata.Character.Character;
using UnityEngine;
using System;

namespace Entity
{
    public static class NameUtil
    {
        public static string GetName(string cid)
        {
            return Character.GetByCid(cid).Name;
        }

        public static string NameToCid(string name)
        {
            try
            {
                // Any exception from this lookup, such as an unknown name, sends control to the
                // alias fallback.
                return Character.GetbyName(name).Cid;
            }
            catch
            {
                var info = new Dictionary<string, string>();
                if (CharacterSettings.Instance.name_alias.TryGetValue(name, out info))
                {
                    // Looks up the alias entry's "name" value in master data. If that lookup
                    // throws, the exception leaves this method.
                    return Character.GetbyName(CharacterSettings.Instance.name_alias[name]["name"]).Cid;
                }
                Debuglogger.LogWarning(name + "はキャラクター名にありません");
                // Returned when neither the name nor an alias matches.
                return "anonymous";
            }
        }

        public static int NameToId(string name)
        {
            try
            {
                return Character.GetbyName(name).Id.Get();
            }
            catch
            {
                Debug.LogWarning(name + "はキャラクター名にありません");
                // An unknown name falls back to id 1, and no alias lookup is tried here.
                return 1;
            }
        }

        public static bool IsTrinaryCid(this string cid)
        {
            // The same first five cids as GetCids, without "chiharu".
            var tList = new HashSet<string>()
            {
                "tsubame",
                "ayami",
                "gabriella",
                "miyabi",
                "kagura"
            };

            return tList.Contains(cid);
        }

        public static bool IsCharacterCid(string cid)
        {
            return Character.All().Any(c => c.Cid == cid);
        }

        public static string GetFullName(int index)
        {
            // The index follows GetCids order, e.g. 5 gives "chiharu". An index outside 0..5
            // throws IndexOutOfRangeException.
            return GetFullName(GetCids()[index]);
        }

        public static string GetAlphabetFullName(int index)
        {
            return GetAlphabetFullName(GetCids()[index]);
        }

        public static string GetFullName(string cid)
        {
            // A non-character cid, or a character whose Fullname is null, comes back unchanged.
            if (IsCharacterCid(cid))
            {
                var name = Character.GetByCid(cid).Fullname;
                if (name != null)
                {
                    cid = name;
                }
                return cid;
            }

            return cid;
        }

        public static string GetAlphabetFullName(string cid)
        {
            return Character.GetByCid(cid).AlphabetFullname;
        }

        public static string GetChatName(String cid)
        {
            return Character.GetByCid(cid).ChatName;
        }

        public static int CidToIndex(string cid)
        {
            // キャラ選択画面に表示する順で返す
            return GetCids().ToList().IndexOf(cid);
        }

        public static string[] GetCids()
        {
            // A fresh array is built on each call, so changing the result does not affect later
            // calls.
            return new string[]
            {
                "tsubame",
                "ayami",
                "gabriella",
                "miyabi",
                "kagura",
                "chiharu"
            };
        }

        /// <summary>
        /// Scans aliases in dictionary order and stops at the first whose "tag" equals tag. Param
        /// "key" returns that alias's key, any other param returns that entry's value, and no match
        /// returns null. An entry without a "tag" key, or without the requested param, throws
        /// KeyNotFoundException.
        /// </summary>
        public static string getAliasParam(string tag, string param)
        {
            foreach (var kvicon in CharacterSettings.Instance.name_alias)
            {
                if (param == "key" && kvicon.Value["tag"] == tag)
                {
                    return kvicon.Key;
                }

                if (kvicon.Value["tag"] == tag)
                {
                    return kvicon.Value[param];
                }
            }
            return null;
        }
        public static Dictionary<string, int> GetTrinaryNumberDictionary()
        {

            // Each number is the cid's GetCids index plus one, e.g. "miyabi" at index 3 maps to 4.
            var trinaryNumberDic = new Dictionary<string, int>();

            trinaryNumberDic.Add("tsubame", 1);
            trinaryNumberDic.Add("ayami",2);
            trinaryNumberDic.Add("gabriella", 3);
            trinaryNumberDic.Add("miyabi", 4);
            trinaryNumberDic.Add("kagura", 5);

           return trinaryNumberDic;
        }
    }
}
