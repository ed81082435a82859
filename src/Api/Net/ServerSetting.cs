/*
 * Saves and restores which server Requests talks to, under the "serversetting" storage key. Save
 * copies Requests.CurrentServer and UserServerUrl into a ServerSetting and stores it, and Load
 * copies them back.
 */
using Entity;
using UnityEngine;

namespace Api.Net
{
    public class ServerSetting
    {
        public ServerType ServerType;
        public string UserServerUrl;

        public static void Load()
        {
            var tempSetting = new ServerSetting();
            if (Storage.Load("serversetting", out tempSetting))
            {
                Requests.CurrentServer = tempSetting.ServerType;
                Requests.UserServerUrl = tempSetting.UserServerUrl;
            }
            else
            {
                // When nothing is stored, debug builds default to Staging and all other builds to
                // Production, and UserServerUrl keeps its current value.
                Requests.CurrentServer = Debug.isDebugBuild ? ServerType.Staging : ServerType.Production;
            }
        }

        public static void Save()
        {
            var tempSetting = new ServerSetting();
            tempSetting.ServerType = Requests.CurrentServer;
            tempSetting.UserServerUrl = Requests.UserServerUrl;
            Storage.Save("serversetting", tempSetting);
        }
    }
}
