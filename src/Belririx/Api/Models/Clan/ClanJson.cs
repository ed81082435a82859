/*
 * Serializable record of one owned unit's saved state; ClanObject wraps it and reads and writes
 * these fields directly.
 */
using System;

namespace Belririx.Api.Models.Clan
{
    public class ClanJson
    {
        public string unique_id;
        public int clan;
        public int level;
        public int exp;
        public bool favorite;
        public DateTime created_at;
        public int limitbreak;

        public ClanJson()
        {
        }
    }

}
