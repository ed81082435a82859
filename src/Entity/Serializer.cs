/*
 * Thin wrappers over LitJson's JsonMapper that turn objects into JSON text, a writer or a file,
 * and back again. Load reads the text through a caller-supplied function that maps a file name to
 * its contents.
 */
using System;
    using System.IO;
    using System.Text;

namespace Entity
{
	using LitJson;


    public class Serializer
    {
        public static void Serialize<T>(TextWriter stream, T data)
        {
                JsonWriter jsonWriter = new JsonWriter(stream);
                JsonMapper.ToJson(data, jsonWriter);
        }

        public static string SerializeString<T>(T data)
        {

                return JsonMapper.ToJson(data) ;
        }

        public static void Save<T>(string path, T data)
        {
            // Overwrites any existing file and writes UTF-8 without a byte-order mark.
            StreamWriter sw = new StreamWriter(path, false, new System.Text.UTF8Encoding(false));
            Serialize(sw, data);
            sw.Close();
        }

        public static void Deserialize<T>(string serializedText, out T data)
        {
            data = JsonMapper.ToObject<T>(serializedText);

        }

        public static void Load<T>(Func<string, string> loader, string filename, out T data)
        {
                Deserialize(loader(filename), out data);
        }

        public static string Dump<T>(T data)
        {
                return JsonMapper.ToJson(data);
        }
    }
}
