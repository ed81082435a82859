// Stand-in for the game's server: the master data in resources/ — the list the client downloads,
// the files by content hash, and plain row reading for the handlers.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using LitJson;

namespace GameServer
{
    public class Master
    {
        public readonly string Dir;
        /// <summary>Table name ("Belririx/Masterdata/Item/Item") -> file name in the list (hash of the content).</summary>
        readonly SortedDictionary<string, string> names = new SortedDictionary<string, string>();
        readonly Dictionary<string, byte[]> files = new Dictionary<string, byte[]>();
        readonly Dictionary<string, List<JsonData>> rows = new Dictionary<string, List<JsonData>>();

        public Master(string dir)
        {
            Dir = Path.GetFullPath(dir);
            if (!Directory.Exists(Dir)) return;
            foreach (var f in Directory.GetFiles(Dir, "*.json", SearchOption.AllDirectories)) {
                string table = Path.GetRelativePath(Dir, f).Replace('\\', '/');
                table = table.Substring(0, table.Length - 5);
                if (!table.Contains("Masterdata/")) continue;
                var bytes = File.ReadAllBytes(f);
                string name = Convert.ToHexString(SHA1.HashData(bytes)).ToLowerInvariant();
                names[table] = name;
                files[name] = bytes;
            }
        }

        /// <summary>The list: {"table": {"name": "file name"}, ...}; each file is at files/&lt;name&gt;.</summary>
        public string List()
        {
            var list = new JsonData();
            list.SetJsonType(JsonType.Object);
            foreach (var kv in names) {
                var entry = new JsonData();
                entry["name"] = kv.Value;
                list[kv.Key] = entry;
            }
            var w = new JsonWriter { PrettyPrint = true };
            list.ToJson(w);
            return w.ToString().Trim() + "\n";
        }

        /// <summary>GET /resources/...: list.json, files/&lt;name&gt;, or a file under resources/ by its path.</summary>
        public byte[] Serve(string rel, string baseUrl)
        {
            byte[] b;
            if (rel == "list.json") return Encoding.UTF8.GetBytes(List());
            if (rel.StartsWith("files/") && files.TryGetValue(rel.Substring(6), out b)) return b;
            string full = Path.GetFullPath(Path.Combine(Dir, rel));
            if (full.StartsWith(Dir + Path.DirectorySeparatorChar) && File.Exists(full)) return File.ReadAllBytes(full);
            throw new ApiError(404, "NOT_FOUND", "no resource " + rel);
        }

        /// <summary>The rows of a table, in file order (none when the table is absent).</summary>
        public List<JsonData> Rows(string table)
        {
            List<JsonData> r;
            if (rows.TryGetValue(table, out r)) return r;
            r = new List<JsonData>();
            string name;
            if (names.TryGetValue("Belririx/Masterdata/" + table, out name)) {
                var data = JsonMapper.ToObject(Encoding.UTF8.GetString(files[name]));
                for (int i = 0; data.IsArray && i < data.Count; i++) r.Add(data[i]);
            }
            return rows[table] = r;
        }

        /// <summary>The first row of the table whose field equals the value.</summary>
        public JsonData First(string table, string field, int value)
        {
            return Rows(table).FirstOrDefault(x => Int(x, field) == value);
        }

        public static int? Int(JsonData row, string field)
        {
            if (row == null || !row.IsObject || !row.ContainsKey(field) || row[field] == null) return null;
            var v = row[field];
            if (v.IsInt) return (int)v;
            if (v.IsLong) return (int)(long)v;
            if (v.IsDouble) return (int)(double)v;
            int n;
            return v.IsString && int.TryParse((string)v, out n) ? n : (int?)null;
        }

        public static float Float(JsonData row, string field)
        {
            return row != null && row.ContainsKey(field) && row[field] != null && row[field].IsDouble ? (float)(double)row[field] : Int(row, field) ?? 0;
        }

        public static string Str(JsonData row, string field)
        {
            if (row == null || !row.IsObject || !row.ContainsKey(field) || row[field] == null) return null;
            return row[field].ToString();
        }
    }
}
