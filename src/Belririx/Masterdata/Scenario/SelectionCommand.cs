/*
 * Wraps selection-command rows. Each row ties a scenario to up to three choice tags, a repeat
 * type, and a command string with four string arguments. The rows come from a downloaded JSON
 * resource that Load parses once on the first Get or All call and caches in a static array plus a
 * dictionary keyed by id. All text columns are handed back verbatim; the command and its arguments
 * are not parsed here.
 */
using System.Linq;

namespace Belririx.Masterdata.Scenario
{
    // 選択肢コマンド
    public class SelectionCommand
    {
        /// <summary>
        /// Only instance state; each getter reads the row directly.
        /// </summary>
        SelectionCommandJson json;
        SelectionCommand(SelectionCommandJson json)
        {
            this.json = json;
        }

        /// <summary>選択肢コマンドID</summary>
        public Util.TaggedInt32<SelectionCommandTag> Id
        {
            get { return Util.TaggedInt32<SelectionCommandTag>.Make(json.id); }
        }

        /// <summary>シナリオ</summary>
        public Belririx.Masterdata.Scenario.Scenario Scenario
        {
            // Looked up through Scenario.Get on every read, which throws if the scenario id is
            // absent from that master.
            get { return Belririx.Masterdata.Scenario.Scenario.Get(Util.TaggedInt32<ScenarioTag>.Make(json.scenario)); }
        }

        /// <summary>選択肢1のタグ</summary>
        public string Tag1
        {
            get { return json.tag1; }
        }

        /// <summary>選択肢2のタグ</summary>
        public string Tag2
        {
            get { return json.tag2; }
        }

        /// <summary>選択肢3のタグ</summary>
        public string Tag3
        {
            get { return json.tag3; }
        }

        /// <summary>リピートタイプ</summary>
        public SelectionRepeatType RepeatType
        {
            // Unchecked cast; an unknown repeat value passes through as an unnamed enum value.
            get { return (SelectionRepeatType)json.repeat_type; }
        }

        /// <summary>コマンド</summary>
        public string Command
        {
            get { return json.command; }
        }

        /// <summary>引数1</summary>
        public string Param1
        {
            get { return json.param1; }
        }

        /// <summary>引数2</summary>
        public string Param2
        {
            get { return json.param2; }
        }

        /// <summary>引数3</summary>
        public string Param3
        {
            get { return json.param3; }
        }

        /// <summary>引数4</summary>
        public string Param4
        {
            get { return json.param4; }
        }

        static void Load()
        {
            // Guard so the resource is parsed at most once.
            if (SelectionCommand.staticArray != null) return;
            var text = DownloadResource.Instance.LoadAllText("Belririx/Masterdata/Scenario/SelectionCommand");
            var json = LitJson.JsonMapper.ToObject<SelectionCommandJson[]>(text);
            staticArray = json.Select(x => new SelectionCommand(x)).ToArray();
            // Duplicate ids make ToDictionary throw during the first load.
            staticDict = staticArray.ToDictionary(x => x.Id.Get());
        }

        static SelectionCommand[] staticArray;
        static System.Collections.Generic.Dictionary<int, SelectionCommand> staticDict;

        public static SelectionCommand Get(Util.TaggedInt32<SelectionCommandTag> id)
        {
            Load();
            // Throws KeyNotFoundException for an unknown id.
            return staticDict[id.Get()];
        }

        public static SelectionCommand[] All()
        {
            Load();
            // Callers share this array instance.
            return staticArray;
        }

        public override string ToString()
        {
            return LitJson.JsonMapper.ToJson(json);
        }

        public SelectionCommand Clone()
        {
            // Clones by serializing and reparsing the row, so the copy has its own backing object.
            return new SelectionCommand(LitJson.JsonMapper.ToObject<SelectionCommandJson>(LitJson.JsonMapper.ToJson(json)));
        }
    }
}
