// Stand-in for the scenario script server at the boot reply's scenario_url: a WebSocket that plays
// the script side of the client's ADVCore link. It sends "ready", the stage and "startScript", reads the start
// command from the client's UnityCB reply and sends the stage and the story of that scenarioTag (or, for the home's, a
// date's and a costume change's starts, which name none, of the Scenario row they ask for) from
// resources/Scenario/<tag>.json (the "story" array the client's ScenarioExecutor reads).
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.WebSockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using LitJson;

namespace GameServer
{
    public static class ScenarioScripts
    {
        public const string Path = "/scenario";

        /// <summary>The stage command; its callback (id 2) asks for nothing more.</summary>
        const string Stage = "{\"command\":\"stage\",\"scenarioTag\":\"\",\"file\":\"stage_0\",\"id\":2,\"callBack\":true}";

        /// <summary>
        /// The client rebuilds a link that stays silent for 4 seconds (of its frame time): a pong
        /// asks for a callback, and each callback is answered by the next pong, so the client
        /// paces them.
        /// </summary>
        const string Pong = "{\"command\":\"pong\",\"scenarioTag\":\"\",\"id\":0,\"callBack\":true}";

        /// <summary>Serves one client link on its own task until it closes.</summary>
        public static void Accept(HttpListenerContext ctx, Master master)
        {
            Task.Run(async () => {
                try {
                    var ws = (await ctx.AcceptWebSocketAsync(null)).WebSocket;
                    await Serve(ws, master);
                } catch (Exception e) { Console.Error.WriteLine("scenario server: " + e.Message); }
            });
        }

        static async Task Serve(WebSocket ws, Master master)
        {
            Func<string, Task> send = text => ws.SendAsync(new ArraySegment<byte>(Encoding.UTF8.GetBytes(text)), WebSocketMessageType.Text, true, CancellationToken.None);
            await send("[{\"command\":\"ready\",\"scenarioTag\":\"\"},{\"command\":\"stage\",\"scenarioTag\":\"\",\"file\":\"stage_0\"},"
                + "{\"command\":\"startScript\",\"scenarioTag\":\"\",\"id\":1,\"callBack\":true}]");
            await send(Pong);
            var buffer = new byte[64 * 1024];
            var message = new MemoryStream();
            while (ws.State == WebSocketState.Open) {
                var r = await ws.ReceiveAsync(new ArraySegment<byte>(buffer), CancellationToken.None);
                if (r.MessageType == WebSocketMessageType.Close) {
                    await ws.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, null, CancellationToken.None);
                    break;
                }
                message.Write(buffer, 0, r.Count);
                if (!r.EndOfMessage) continue;
                string reply = Answer(Encoding.UTF8.GetString(message.ToArray()), master);
                message.SetLength(0);
                if (reply == Pong) await Task.Delay(20);
                if (reply != null) await send(reply);
                // A story asks for no callback: a pong follows it, so the link stays alive while the story plays (a silent
                // link is rebuilt, and its new startScript would start the scene's script again).
                if (reply != null && reply != Pong) await send(Pong);
            }
        }

        /// <summary>
        /// The answer to one client message: a UnityCB reply whose "data" is a start command with a
        /// scenarioTag (or a home, date or costume change start) gets that story as a storyScript command, a pong's callback the next pong;
        /// other messages get none.
        /// </summary>
        public static string Answer(string text, Master master)
        {
            if (!text.StartsWith("UnityCB(")) return null;
            var body = text.Substring("UnityCB(".Length).TrimEnd(';', ' ').TrimEnd(')');
            var reply = JsonMapper.ToObject(body);
            if (reply.IsObject && reply.ContainsKey("id") && reply["id"].IsInt && (int)reply["id"] == 0 && !reply.ContainsKey("data")) return Pong;
            if (!reply.IsObject || !reply.ContainsKey("data") || reply["data"] == null || !reply["data"].IsObject) return null;
            var start = reply["data"];
            string tag = start.ContainsKey("scenarioTag") ? Master.Str(start, "scenarioTag") : null;
            // The home's starts (startHome, startNightDefault) name no tag but the trinary: they play that character's first Home-type (4) scenario.
            var com = Master.Str(start, "com");
            if (tag == null && (com == "startHome" || com == "startNightDefault")) {
                var character = Master.Int(master.Rows("Character/Character").FirstOrDefault(r => Master.Str(r, "cid") == Master.Str(start, "trinary")), "id");
                tag = Master.Str(master.Rows("Scenario/Scenario").FirstOrDefault(r => Master.Int(r, "scenario_type") == 4 && Master.Int(r, "character") == character), "scenario_tag");
            }
            // A date's and a costume change's starts (startDate, startCostumeSelect) name the trinary, time slot and chapter:
            // they play the first Scenario row in that kind's folder (chapNN/date/, chapNN/cos/) of that character, time slot and chapter.
            if (tag == null && (com == "startDate" || com == "startCostumeSelect")) {
                var character = Master.Int(master.Rows("Character/Character").FirstOrDefault(r => Master.Str(r, "cid") == Master.Str(start, "trinary")), "id");
                var folder = com == "startDate" ? "/date/" : "/cos/";
                tag = Master.Str(master.Rows("Scenario/Scenario").FirstOrDefault(r => (Master.Str(r, "scenario_tag") ?? "").Contains(folder) && Master.Int(r, "character") == character
                    && Master.Int(r, "timezone") == Master.Int(start, "timeSlot") && Master.Int(r, "chapter") == Master.Int(start, "chapter")), "scenario_tag");
            }
            string story = Story(master, tag);
            if (story == null) return null;
            var cmd = new JsonData();
            cmd["command"] = "storyScript";
            cmd["scenarioTag"] = tag;
            cmd["story"] = JsonMapper.ToObject(story);
            // The stage comes again before the story: a client whose script was reset (a home's character change) has
            // deleted it, one that holds it answers the stage's callback false.
            return "[" + Stage + "," + cmd.ToJson() + "]";
        }

        /// <summary>The story array text of a scenario tag, or null when resources/Scenario has none.</summary>
        static string Story(Master master, string tag)
        {
            if (string.IsNullOrEmpty(tag) || tag.Contains("..")) return null;
            var file = System.IO.Path.Combine(master.Dir, "Scenario", tag + ".json");
            return File.Exists(file) ? File.ReadAllText(file) : null;
        }
    }
}
