/*
 * Links unlimited mission terms to missions. Each row stores one term id, one mission id and a
 * description. The properties resolve the two ids through UnlimitedMissionTerm.Get and Mission.Get
 * on every read. The link rows themselves are parsed once from a single resource into a cached
 * array and id dictionary when Get or All is first called. Finding all missions for one term means
 * scanning All, because the dictionary is keyed only by the link row's own id.
 */
using Json = LitJson.JsonMapper;
using System.Linq;
using Belririx.Masterdata.Mission;

namespace Belririx.Masterdata.Mission
{
    public class InterUnlimitedMissionTerm
    {
        private InterUnlimitedMissionTermJson json;

        private InterUnlimitedMissionTerm(InterUnlimitedMissionTermJson json) {
            this.json = json;
        }

        public global::Util.TaggedInt32<InterUnlimitedMissionTermTag> Id {
            get { return global::Util.TaggedInt32<InterUnlimitedMissionTermTag>.Make(json.id); }
        }

        public UnlimitedMissionTerm UnlimitedMissionTerm {
            // Nothing is cached here, so each read repeats the lookup in the term table.
            get { return UnlimitedMissionTerm.Get(global::Util.TaggedInt32<UnlimitedMissionTermTag>.Make(json.unlimited_mission_term)); }
        }

        public Mission Mission {
            // Resolved through Mission.Get with the stored mission id on each read.
            get { return Belririx.Masterdata.Mission.Mission.Get(global::Util.TaggedInt32<MissionTag>.Make(json.mission)); }
        }

        public string Description {
            get { return json.description; }
        }

        private static void Load()
        {
            if (staticArray != null) {
                return;
            }

            string json = DownloadResource.Instance.LoadAllText("Belririx/Masterdata/Mission/InterUnlimitedMissionTerm");
            var works = Json.ToObject<InterUnlimitedMissionTermJson[]>(json);
            staticArray = works.Select((x) => new InterUnlimitedMissionTerm(x)).ToArray();
            // Duplicate link ids make ToDictionary throw.
            staticDict = staticArray.ToDictionary((x) => x.Id.Get());
        }

        public static InterUnlimitedMissionTerm Get(global::Util.TaggedInt32<InterUnlimitedMissionTermTag> id)
        {
            Load();
            // Throws KeyNotFoundException for an id that has no link row.
            return staticDict[id.Get()];
        }

        public static InterUnlimitedMissionTerm[] All()
        {
            Load();
            return staticArray;
        }

        public override string ToString()
        {
            return Json.ToJson(json);
        }

        public InterUnlimitedMissionTerm Clone()
        {
            return new InterUnlimitedMissionTerm(Json.ToObject<InterUnlimitedMissionTermJson>(Json.ToJson(json)));
        }

        private static InterUnlimitedMissionTerm[] staticArray;
        private static System.Collections.Generic.Dictionary<int, InterUnlimitedMissionTerm> staticDict;
    }
}
