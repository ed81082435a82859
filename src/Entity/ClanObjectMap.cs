/*
 * Stores clans keyed by UniqueId and saves or loads the whole dictionary through Storage under one
 * fixed file name. Add throws on a repeated UniqueId and At throws on an unknown one, as
 * Dictionary does.
 */
using System;
using System.Collections.Generic;

using Belririx.Api.Models.Clan;

namespace Entity
{
    public class ClanObjectMap
    {
        private Dictionary<string, ClanObject> dict = new Dictionary<string, ClanObject>();

        public ClanObjectMap()
        {
        }

        public int Count
        {
            get
            {
                return this.dict.Count;
            }
        }

        public void Add(ClanObject data)
        {
            this.dict.Add(data.UniqueId, data);
        }


        public ClanObject At(string objectId)
        {
            return this.dict[objectId];
        }

        public void ForEach(Action<ClanObject> f)
        {
            foreach (var kv in this.dict)
            {
                f(kv.Value);
            }
        }

        /// <summary>
        /// ファイル名取得.
        /// </summary>
        /// <returns>ファイル名（text）.</returns>
        private string GetFilename()
        {
            return ("clan_object_map");
        }

        public void LoadState()
        {
            // Loading replaces the dictionary object, dropping anything added before.
            Storage.Load(GetFilename(), out this.dict);
        }

        public void SaveState()
        {
            Storage.Save(GetFilename(), this.dict);
        }
    }
}
