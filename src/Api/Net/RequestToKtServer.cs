/*
 * Sends requests to the SDK and push endpoints and returns the reply as parsed JSON. Get and Post
 * both go through GetPost, which builds the URL from BASE_URL and the title id, sends the body as
 * UTF-8 through Requests.Send, and parses the reply with JsonMapper when the future completes. The
 * push methods post a form-style body to PUSH_SETTING_URL and parse the reply the same way.
 */
using System.Text;
using BestHTTP;
using LitJson;
using Util;

namespace Api.Net
{
	public class RequestToKtServer
	{

        private const string PushAppId = "YOUR_PUSH_APP_ID";

        static readonly string BASE_URL				= (UnityEngine.Debug.isDebugBuild ? "http://sdk.example/sdk/" : "http://sdk.example/sdk/");
        static readonly string TITILE_ID			= (UnityEngine.Debug.isDebugBuild ? "titleId=YOUR_TITLE_ID" : "titleId=YOUR_TITLE_ID");
        /// <summary>
        /// The push endpoint depends on the build type: debug builds use the plain HTTP address and
        /// release builds use the HTTPS one.
        /// </summary>
        static readonly string PUSH_SETTING_URL		= (UnityEngine.Debug.isDebugBuild ? "http://sdk.example/push/api/save.php" : "https://app.example/push/api/save.php");

        //------------------------------------------
        // 通信基底
        //--------------------------------------------

        public static Future<JsonData> Get(string api, string param, string data = "")
        {
            return GetPost(HTTPMethods.Get, api, param, data); 
        }

        public static Future<JsonData> Post(string api, string param, string data = "")
        {
            return GetPost(HTTPMethods.Post, api, param, data); 
        }
        public static Future<JsonData> GetPost(HTTPMethods method, string api, string param, string data = "")
        {
            // Example: api "user" with param "a=1" gives BASE_URL + "user?" + TITILE_ID + "&a=1".
            // A null or empty param leaves the URL ending at the title id.
            string url = BASE_URL + api + "?" + TITILE_ID;
            if (string.IsNullOrEmpty(param) == false)
            {
                url = url + "&" + param;
            }

            // The data string is sent as UTF-8 bytes even for GET, and the default empty string
            // gives an empty body.
            return (Requests.Send(url, method, Encoding.UTF8.GetBytes(data), true, true))
                .Then<JsonData>(buf =>
                {
                    string json = Encoding.UTF8.GetString(buf);
                    return JsonMapper.ToObject(json);
                });
        }


        //------------------------------------------
        // Push通知
        //--------------------------------------------

        /// <summary>
        /// デバイストークンをkt用Apiに登録にコールする
        /// </summary>
        /// <param name="token">お母さんが生成したプッシュ通知ToKen</param>
        /// <param name="tf">古い実装に合わせました</param>
        public static Future<JsonData> PushRegister(string token, bool tf = true)
        {
            return PushSetting(token, tf);
        }

        /// <summary>
        /// Push通知のON/OFF
        /// </summary>
        /// <param name="token">お母さんが生成したプッシュ通知ToKen</param>
        /// <param name="on">プッシュ通知を受け取るならtrue</param>
        public static Future<JsonData> PushSetting(string token, bool on)
        {
            // With on true, the body reads deviceId=<token>&deviceType=1&<PushAppId>=1, so the app
            // id constant is the field name and the on/off flag is its value.
            string format = "deviceId={0}&deviceType=1&{1}={2}";
            var str = string.Format(format, token, PushAppId, on ? "1" : "0");
            // Unlike GetPost, this call passes false as the last flag to Requests.Send.
            return Requests.Send(PUSH_SETTING_URL, HTTPMethods.Post, Encoding.UTF8.GetBytes(str), true, false)
                .Then<JsonData>(buf =>
                {
                    string json = Encoding.UTF8.GetString(buf);
                    return JsonMapper.ToObject(json);
                });
        }
	}
}
