/*
 * Keeps a process-wide table of integer menu flags keyed by the Type enum, mirrored into a string
 * dictionary obtained through a provider function. SetData must run before Get or Set, because
 * Data starts null. It stores the provider and parses each string key and value into Data. Set
 * updates both Data and the provider's dictionary, then calls every registered hook with the flag
 * and value. Owners register with AddHook and drop all their hooks with RemoveHook.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Entity
{
    public class MenuControlFlags
    {
        /// <summary>
        /// Called on every Set instead of caching the dictionary, so writes go to whatever
        /// dictionary the provider returns at that moment.
        /// </summary>
        private static Func<Dictionary<string, string>> OriginalData = null;

        public class HookData
        {
            public Action<Type, int> Hook;
            public object Owner;
        }
        public static List<HookData> OnSetHooks = new List<HookData>();

        public static void SetData(Func<Dictionary<string, string>> d)
        {
            OriginalData = d;
            Data = new Dictionary<Type, int>();
            foreach (var kv in d())
            {
                // Unknown keys map to None, so two unrecognized keys, or one unrecognized key plus
                // a real None key, make Add throw on the duplicate. Values must parse as integers.
                Data.Add(ToType(kv.Key), int.Parse(kv.Value));
            }
        }

        public static Dictionary<Type, int> Data = null;

        public enum Type
        {
            // 制御なし
            None,
            // ホーム画面のメニューを無効化
            DisableHomeMenu,
            DisableMainMenu,
            DisableShopMenu,
            DisableGacyaMenu,
            DisableStoryMenu,
            DisableCuranMenu,
            DisableProfile,
            RingMenuControl,
            
            home_position,
            nochange_home_position,
            CostumeChange,
            Date,
            CuranBoost,
            GokigenShop,
            BedIn,
            JewelShop,
            ShortCutMenu,
            tutorial_flag,
            tutorial_end,
            gacha10_done,
        }

        public static int Get(Type mt)
        {
            if (Data.ContainsKey(mt))
            {
                return Data[mt];
            }
            // An absent flag reads as 0, the same as an explicit 0.
            return 0;
        }

        public static int Get(string key)
        {
            return Get(ToType(key));
        }

        public static bool Contain(string str)
        {
            foreach (Type type in Enum.GetValues(typeof(Type)))
            {
                if (str == type.ToString())
                {
                    return true;
                }
            }
            return false;
        }

        public static Type ToType(string str)
        {
            foreach (Type type in Enum.GetValues(typeof(Type)))
            {
                if (str == type.ToString())
                {
                    return type;
                }
            }
            // Matching is exact and case-sensitive, and anything else falls back to None.
            return Type.None;
        }

        public static void Set(Type mt, int value)
        {
            if (Data.ContainsKey(mt))
            {
                Data[mt] = value;
                OriginalData()[mt.ToString()] = value.ToString();
            }
            else
            {
                Data.Add(mt, value);
                if (OriginalData().ContainsKey(mt.ToString()))
                {
                    OriginalData()[mt.ToString()] = value.ToString();
                }
                else
                {
                    OriginalData().Add(mt.ToString(), value.ToString());
                }
            }
            // Hooks run in registration order after both stores are updated, so a hook that calls
            // Get sees the new value.
            OnSetHooks.ForEach(act => act.Hook(mt, value));
        }

        public static void Set(string key, int value)
        {
            Set(ToType(key), value);
        }

        public static void Set(string key, string value)
        {
            // The string is parsed as a float and truncated toward zero, e.g. "2.7" stores 2 and
            // "-1.5" stores -1.
            Set(ToType(key), (int)float.Parse(value));
        }

        public static void AddHook(object owner, Action<Type, int> hook)
        {
            OnSetHooks.Add(new HookData { Owner=owner, Hook=hook });
        }

        public static void RemoveHook(object owner)
        {
            // Owners are compared by reference. The matches are copied to an array first so the
            // list is not changed while it is being enumerated.
            var removes = OnSetHooks.Where(o => o.Owner == owner).ToArray();
            foreach (var r in removes)
            {
                OnSetHooks.Remove(r);
            }
        }
    }
}
