/*
 * Maps logical resource names to cached file names under persistentDataPath/cache and reads them
 * back as UTF-8 text through one shared static instance. AddMapping must run for a name before
 * LoadAllText or GetHash. Unknown names throw KeyNotFoundException, and adding the same name twice
 * throws ArgumentException.
 */
using System.Collections.Generic;
using UnityEngine;

// singleton.
class DownloadResource
{
    public static DownloadResource Instance = new DownloadResource();

    public string ResourceDirectory
    {
        get
        {
            return Application.persistentDataPath + "/cache";
        }
    }
    Dictionary<string, string> mapping = new Dictionary<string, string>();

    public void AddMapping(string name, string mapped)
    {
        mapping.Add(name, mapped);
    }

    public string LoadAllText(string name)
    {
        // The mapped value doubles as the file name on disk, so GetHash returns the same string
        // used to build this path.
        var file = ResourceDirectory + "/" + mapping[name];
        using (var sr = new System.IO.StreamReader(file, System.Text.Encoding.UTF8))
        {
            return sr.ReadToEnd();
        }
    }
    public string GetHash(string name)
    {
        return mapping[name];
    }
}
