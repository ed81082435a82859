/*
 * Defines gacha master data: gacha rows, box gacha boxes with their contents and draw sequences,
 * consumption data, and random gacha drop tables with their details and sequences. Each table
 * class wraps a private raw row, loads its whole JSON resource on the first Get or All, and caches
 * the wrapped rows in an array plus a dictionary keyed by the raw id. A property that holds
 * another row's id resolves it on every read through that table's static Get, which loads the
 * target table on first use. A nullable id yields null without any lookup. Enum properties cast
 * the stored int without checking it.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Belririx.Masterdata.Gacha {
    /// <summary>
    /// Raw box row, holding only an id and a name.
    /// </summary>
    class BoxGachaBoxJson {
        public int id;
        public string name;
    }
}

namespace Belririx.Masterdata.Gacha {
    /// <summary>
    /// Contents and the Gacha row point to a box, but a box keeps no list of its contents. To find
    /// a box's contents, filter BoxGachaContent.All() by Box.
    /// </summary>
    public class BoxGachaBox {
        BoxGachaBoxJson json;

        BoxGachaBox(BoxGachaBoxJson json) {
            this.json = json;
        }

        public Util.TaggedInt32<BoxGachaBoxTag> Id {
            get {
                return Util.TaggedInt32<BoxGachaBoxTag>.Make(json.id);
            }
        }

        public string Name {
            get {
                return json.name;
            }
        }

        static BoxGachaBox[] staticArray;
        static Dictionary<int, BoxGachaBox> staticDict;

        /// <summary>
        /// Loads only the box table; reading Box on a content or gacha row is what first triggers
        /// this for those callers.
        /// </summary>
        static void Load() {
            if (staticArray != null) { return; }
            var json = DownloadResource.Instance.LoadAllText("Belririx/Masterdata/Gacha/BoxGachaBox");
            var array = LitJson.JsonMapper.ToObject<BoxGachaBoxJson[]>(json);
            staticArray = array.Select(x => new BoxGachaBox(x)).ToArray();
            staticDict = staticArray.ToDictionary(x => x.Id.Get());
        }

        public static BoxGachaBox Get(Util.TaggedInt32<BoxGachaBoxTag> id) {
            Load();
            return staticDict[id.Get()];
        }

        public static BoxGachaBox[] All() {
            Load();
            return staticArray;
        }

        public override string ToString() {
            return LitJson.JsonMapper.ToJson(json);
        }

        public BoxGachaBox Clone() {
            return new BoxGachaBox(LitJson.JsonMapper.ToObject<BoxGachaBoxJson>(LitJson.JsonMapper.ToJson(json)));
        }
    }
}
namespace Belririx.Masterdata.Gacha {
    /// <summary>
    /// reward_id and reward_value are nullable, so a row may leave either out and the matching
    /// property returns null.
    /// </summary>
    class BoxGachaContentJson {
        public int id;
        public int box;
        public int reward_type;
        public int? reward_id;
        public int? reward_value;
        public int quantity;
        public int weight;
    }
}

namespace Belririx.Masterdata.Gacha {
    public class BoxGachaContent {
        BoxGachaContentJson json;

        BoxGachaContent(BoxGachaContentJson json) {
            this.json = json;
        }

        public Util.TaggedInt32<BoxGachaContentTag> Id {
            get {
                return Util.TaggedInt32<BoxGachaContentTag>.Make(json.id);
            }
        }

        /// <summary>
        /// Looks the box up again on every read, with nothing kept on the instance. The first read
        /// loads the box table. An id absent from that table throws KeyNotFoundException.
        /// </summary>
        public BoxGachaBox Box {
            get {
                return BoxGachaBox.Get(Util.TaggedInt32<BoxGachaBoxTag>.Make(json.box));
            }
        }

        /// <summary>
        /// An int cast to an enum is not validated, so a reward_type with no matching RewardType
        /// member comes back as that bare number rather than throwing.
        /// </summary>
        public Belririx.Masterdata.Reward.RewardType RewardType {
            get {
                return (Belririx.Masterdata.Reward.RewardType)(json.reward_type);
            }
        }

        /// <summary>
        /// Returned as a raw nullable int with no lookup into any other table, unlike Box.
        /// </summary>
        public int? RewardId {
            get {
                return json.reward_id;
            }
        }

        public int? RewardValue {
            get {
                return json.reward_value;
            }
        }

        public int Quantity {
            get {
                return json.quantity;
            }
        }

        /// <summary>
        /// Returned as stored; nothing in this class checks the weight's sign or sums weights
        /// across a box.
        /// </summary>
        public int Weight {
            get {
                return json.weight;
            }
        }

        /// <summary>
        /// Shared lazy caches for the content table, filled together by Load; a null staticArray
        /// means not loaded.
        /// </summary>
        static BoxGachaContent[] staticArray;
        static Dictionary<int, BoxGachaContent> staticDict;

        static void Load() {
            if (staticArray != null) { return; }
            var json = DownloadResource.Instance.LoadAllText("Belririx/Masterdata/Gacha/BoxGachaContent");
            var array = LitJson.JsonMapper.ToObject<BoxGachaContentJson[]>(json);
            staticArray = array.Select(x => new BoxGachaContent(x)).ToArray();
            staticDict = staticArray.ToDictionary(x => x.Id.Get());
        }

        public static BoxGachaContent Get(Util.TaggedInt32<BoxGachaContentTag> id) {
            Load();
            return staticDict[id.Get()];
        }

        public static BoxGachaContent[] All() {
            Load();
            return staticArray;
        }

        public override string ToString() {
            return LitJson.JsonMapper.ToJson(json);
        }

        public BoxGachaContent Clone() {
            return new BoxGachaContent(LitJson.JsonMapper.ToObject<BoxGachaContentJson>(LitJson.JsonMapper.ToJson(json)));
        }
    }
}
namespace Belririx.Masterdata.Gacha {
    /// <summary>
    /// Raw sequence row: the owning gacha id and a draw count.
    /// </summary>
    class BoxGachaSequenceJson {
        public int id;
        public int gacha;
        public int draw_count;
    }
}

namespace Belririx.Masterdata.Gacha {
    public class BoxGachaSequence {
        BoxGachaSequenceJson json;

        BoxGachaSequence(BoxGachaSequenceJson json) {
            this.json = json;
        }

        public Util.TaggedInt32<BoxGachaSequenceTag> Id {
            get {
                return Util.TaggedInt32<BoxGachaSequenceTag>.Make(json.id);
            }
        }

        /// <summary>
        /// Resolves the owning gacha on each read, so the first read loads the Gacha table. A gacha
        /// id missing from that table throws.
        /// </summary>
        public Gacha Gacha {
            get {
                return Gacha.Get(Util.TaggedInt32<GachaTag>.Make(json.gacha));
            }
        }

        /// <summary>
        /// Plain int with no range check here, so zero or negative values pass through as stored.
        /// </summary>
        public int DrawCount {
            get {
                return json.draw_count;
            }
        }

        static BoxGachaSequence[] staticArray;
        static Dictionary<int, BoxGachaSequence> staticDict;

        static void Load() {
            if (staticArray != null) { return; }
            var json = DownloadResource.Instance.LoadAllText("Belririx/Masterdata/Gacha/BoxGachaSequence");
            var array = LitJson.JsonMapper.ToObject<BoxGachaSequenceJson[]>(json);
            staticArray = array.Select(x => new BoxGachaSequence(x)).ToArray();
            staticDict = staticArray.ToDictionary(x => x.Id.Get());
        }

        public static BoxGachaSequence Get(Util.TaggedInt32<BoxGachaSequenceTag> id) {
            Load();
            return staticDict[id.Get()];
        }

        public static BoxGachaSequence[] All() {
            Load();
            return staticArray;
        }

        public override string ToString() {
            return LitJson.JsonMapper.ToJson(json);
        }

        public BoxGachaSequence Clone() {
            return new BoxGachaSequence(LitJson.JsonMapper.ToObject<BoxGachaSequenceJson>(LitJson.JsonMapper.ToJson(json)));
        }
    }
}
namespace Belririx.Masterdata.Gacha {
    /// <summary>
    /// gacha_ticket and value are nullable, so a row may name no ticket or give no value.
    /// </summary>
    class ConsumeDataJson {
        public int id;
        public int gacha;
        public int consume_type;
        public int? gacha_ticket;
        public int? value;
    }
}

namespace Belririx.Masterdata.Gacha {
    public class ConsumeData {
        ConsumeDataJson json;

        ConsumeData(ConsumeDataJson json) {
            this.json = json;
        }

        public Util.TaggedInt32<ConsumeDataTag> Id {
            get {
                return Util.TaggedInt32<ConsumeDataTag>.Make(json.id);
            }
        }

        public Gacha Gacha {
            get {
                return Gacha.Get(Util.TaggedInt32<GachaTag>.Make(json.gacha));
            }
        }

        /// <summary>
        /// Unchecked cast; an unknown consume_type yields an undefined ConsumeType value, not an
        /// exception.
        /// </summary>
        public ConsumeType ConsumeType {
            get {
                return (ConsumeType)(json.consume_type);
            }
        }

        /// <summary>
        /// Returns null when the row has no gacha_ticket. Otherwise it looks the ticket up in the
        /// Item namespace's GachaTicket table, which loads that table on first use and throws if
        /// the id is absent.
        /// </summary>
        public Belririx.Masterdata.Item.GachaTicket GachaTicket {
            get {
                return json.gacha_ticket.HasValue ? Belririx.Masterdata.Item.GachaTicket.Get(Util.TaggedInt32<Belririx.Masterdata.Item.GachaTicketTag>.Make(json.gacha_ticket.Value)) : null;
            }
        }

        public int? Value {
            get {
                return json.value;
            }
        }

        static ConsumeData[] staticArray;
        static Dictionary<int, ConsumeData> staticDict;

        static void Load() {
            if (staticArray != null) { return; }
            var json = DownloadResource.Instance.LoadAllText("Belririx/Masterdata/Gacha/ConsumeData");
            var array = LitJson.JsonMapper.ToObject<ConsumeDataJson[]>(json);
            staticArray = array.Select(x => new ConsumeData(x)).ToArray();
            staticDict = staticArray.ToDictionary(x => x.Id.Get());
        }

        public static ConsumeData Get(Util.TaggedInt32<ConsumeDataTag> id) {
            Load();
            return staticDict[id.Get()];
        }

        public static ConsumeData[] All() {
            Load();
            return staticArray;
        }

        public override string ToString() {
            return LitJson.JsonMapper.ToJson(json);
        }

        public ConsumeData Clone() {
            return new ConsumeData(LitJson.JsonMapper.ToObject<ConsumeDataJson>(LitJson.JsonMapper.ToJson(json)));
        }
    }
}
namespace Belririx.Masterdata.Gacha {
    /// <summary>
    /// start_at and end_at are nullable DateTimes, so either bound may be absent. Nothing in these
    /// classes compares them with the current time. box and chapter are nullable links, while
    /// bonus_item is a plain int.
    /// </summary>
    class GachaJson {
        public int id;
        public string name;
        public int gacha_type;
        public string image_name;
        public DateTime? start_at;
        public DateTime? end_at;
        public int? box;
        public string title;
        public string description;
        public int group_type;
        public int group_number;
        public int repeat_type;
        public int? chapter;
        public int bonus_item;
    }
}

namespace Belririx.Masterdata.Gacha {
    /// <summary>
    /// The central row that both sequence types and ConsumeData point back to. It stores no links
    /// to them, so finding a gacha's sequences or costs means scanning those tables' All results.
    /// </summary>
    public class Gacha {
        GachaJson json;

        Gacha(GachaJson json) {
            this.json = json;
        }

        public Util.TaggedInt32<GachaTag> Id {
            get {
                return Util.TaggedInt32<GachaTag>.Make(json.id);
            }
        }

        public string Name {
            get {
                return json.name;
            }
        }

        /// <summary>
        /// Unchecked cast, as with the other enum properties; GroupType and RepeatType behave the
        /// same way.
        /// </summary>
        public GachaType GachaType {
            get {
                return (GachaType)(json.gacha_type);
            }
        }

        public string ImageName {
            get {
                return json.image_name;
            }
        }

        public DateTime? StartAt {
            get {
                return json.start_at;
            }
        }

        public DateTime? EndAt {
            get {
                return json.end_at;
            }
        }

        /// <summary>
        /// Returns null when the row has no box id. Otherwise the box must exist in BoxGachaBox's
        /// table, or Get throws.
        /// </summary>
        public BoxGachaBox Box {
            get {
                return json.box.HasValue ? BoxGachaBox.Get(Util.TaggedInt32<BoxGachaBoxTag>.Make(json.box.Value)) : null;
            }
        }

        public string Title {
            get {
                return json.title;
            }
        }

        public string Description {
            get {
                return json.description;
            }
        }

        public GroupType GroupType {
            get {
                return (GroupType)(json.group_type);
            }
        }

        public int GroupNumber {
            get {
                return json.group_number;
            }
        }

        public RepeatType RepeatType {
            get {
                return (RepeatType)(json.repeat_type);
            }
        }

        /// <summary>
        /// Same null-or-lookup rule as Box, against the Scenario namespace's chapter table; a
        /// present id loads that table on first read.
        /// </summary>
        public Belririx.Masterdata.Scenario.Chapter Chapter {
            get {
                return json.chapter.HasValue ? Belririx.Masterdata.Scenario.Chapter.Get(Util.TaggedInt32<Belririx.Masterdata.Scenario.ChapterTag>.Make(json.chapter.Value)) : null;
            }
        }

        /// <summary>
        /// Kept as a plain int, so reading it does no lookup and loads no other table.
        /// </summary>
        public int BonusItem {
            get {
                return json.bonus_item;
            }
        }

        static Gacha[] staticArray;
        static Dictionary<int, Gacha> staticDict;

        /// <summary>
        /// Any Gacha property on a sequence or consume row calls Gacha.Get, so reading one of those
        /// properties first loads this resource.
        /// </summary>
        static void Load() {
            if (staticArray != null) { return; }
            var json = DownloadResource.Instance.LoadAllText("Belririx/Masterdata/Gacha/Gacha");
            var array = LitJson.JsonMapper.ToObject<GachaJson[]>(json);
            staticArray = array.Select(x => new Gacha(x)).ToArray();
            staticDict = staticArray.ToDictionary(x => x.Id.Get());
        }

        /// <summary>
        /// Raw id lookup, so a bad id from any referencing table surfaces here as
        /// KeyNotFoundException.
        /// </summary>
        public static Gacha Get(Util.TaggedInt32<GachaTag> id) {
            Load();
            return staticDict[id.Get()];
        }

        public static Gacha[] All() {
            Load();
            return staticArray;
        }

        public override string ToString() {
            return LitJson.JsonMapper.ToJson(json);
        }

        public Gacha Clone() {
            return new Gacha(LitJson.JsonMapper.ToObject<GachaJson>(LitJson.JsonMapper.ToJson(json)));
        }
    }
}
namespace Belririx.Masterdata.Gacha {
    /// <summary>
    /// Raw drop table row: a name and an int that ItemWeightGroup casts to an enum.
    /// </summary>
    class RandomGachaDropTableJson {
        public int id;
        public string name;
        public int item_weight_group;
    }
}

namespace Belririx.Masterdata.Gacha {
    public class RandomGachaDropTable {
        RandomGachaDropTableJson json;

        RandomGachaDropTable(RandomGachaDropTableJson json) {
            this.json = json;
        }

        public Util.TaggedInt32<RandomGachaDropTableTag> Id {
            get {
                return Util.TaggedInt32<RandomGachaDropTableTag>.Make(json.id);
            }
        }

        public string Name {
            get {
                return json.name;
            }
        }

        /// <summary>
        /// Unchecked cast of item_weight_group; an unknown int is returned as an undefined enum
        /// value.
        /// </summary>
        public RandomGachaItemWeightGroup ItemWeightGroup {
            get {
                return (RandomGachaItemWeightGroup)(json.item_weight_group);
            }
        }

        static RandomGachaDropTable[] staticArray;
        static Dictionary<int, RandomGachaDropTable> staticDict;

        static void Load() {
            if (staticArray != null) { return; }
            var json = DownloadResource.Instance.LoadAllText("Belririx/Masterdata/Gacha/RandomGachaDropTable");
            var array = LitJson.JsonMapper.ToObject<RandomGachaDropTableJson[]>(json);
            staticArray = array.Select(x => new RandomGachaDropTable(x)).ToArray();
            staticDict = staticArray.ToDictionary(x => x.Id.Get());
        }

        public static RandomGachaDropTable Get(Util.TaggedInt32<RandomGachaDropTableTag> id) {
            Load();
            return staticDict[id.Get()];
        }

        public static RandomGachaDropTable[] All() {
            Load();
            return staticArray;
        }

        public override string ToString() {
            return LitJson.JsonMapper.ToJson(json);
        }

        public RandomGachaDropTable Clone() {
            return new RandomGachaDropTable(LitJson.JsonMapper.ToObject<RandomGachaDropTableJson>(LitJson.JsonMapper.ToJson(json)));
        }
    }
}
namespace Belririx.Masterdata.Gacha {
    class RandomGachaDropTableDetailJson {
        public int id;
        public int drop_table;
        public int item_type;
        public int weight;
    }
}

namespace Belririx.Masterdata.Gacha {
    /// <summary>
    /// Each detail names one drop table and pairs an item type with a weight. A drop table keeps no
    /// list of its details, so a table's details are found by filtering All() on DropTable.
    /// </summary>
    public class RandomGachaDropTableDetail {
        RandomGachaDropTableDetailJson json;

        RandomGachaDropTableDetail(RandomGachaDropTableDetailJson json) {
            this.json = json;
        }

        public Util.TaggedInt32<RandomGachaDropTableDetailTag> Id {
            get {
                return Util.TaggedInt32<RandomGachaDropTableDetailTag>.Make(json.id);
            }
        }

        /// <summary>
        /// Resolves the table on every read; a drop_table id missing from RandomGachaDropTable's
        /// table throws.
        /// </summary>
        public RandomGachaDropTable DropTable {
            get {
                return RandomGachaDropTable.Get(Util.TaggedInt32<RandomGachaDropTableTag>.Make(json.drop_table));
            }
        }

        /// <summary>
        /// Unchecked cast of item_type into RandomGachaItemType.
        /// </summary>
        public RandomGachaItemType ItemType {
            get {
                return (RandomGachaItemType)(json.item_type);
            }
        }

        public int Weight {
            get {
                return json.weight;
            }
        }

        static RandomGachaDropTableDetail[] staticArray;
        static Dictionary<int, RandomGachaDropTableDetail> staticDict;

        /// <summary>
        /// Two details for the same drop table and item type are kept as separate rows; only a
        /// repeated id makes ToDictionary throw.
        /// </summary>
        static void Load() {
            if (staticArray != null) { return; }
            var json = DownloadResource.Instance.LoadAllText("Belririx/Masterdata/Gacha/RandomGachaDropTableDetail");
            var array = LitJson.JsonMapper.ToObject<RandomGachaDropTableDetailJson[]>(json);
            staticArray = array.Select(x => new RandomGachaDropTableDetail(x)).ToArray();
            staticDict = staticArray.ToDictionary(x => x.Id.Get());
        }

        public static RandomGachaDropTableDetail Get(Util.TaggedInt32<RandomGachaDropTableDetailTag> id) {
            Load();
            return staticDict[id.Get()];
        }

        public static RandomGachaDropTableDetail[] All() {
            Load();
            return staticArray;
        }

        public override string ToString() {
            return LitJson.JsonMapper.ToJson(json);
        }

        public RandomGachaDropTableDetail Clone() {
            return new RandomGachaDropTableDetail(LitJson.JsonMapper.ToObject<RandomGachaDropTableDetailJson>(LitJson.JsonMapper.ToJson(json)));
        }
    }
}
namespace Belririx.Masterdata.Gacha {
    /// <summary>
    /// Raw row that links one gacha to one drop table with a draw count; both links are required
    /// ints.
    /// </summary>
    class RandomGachaSequenceJson {
        public int id;
        public int gacha;
        public int drop_table;
        public int draw_count;
    }
}

namespace Belririx.Masterdata.Gacha {
    /// <summary>
    /// Both Gacha and DropTable are non-nullable links resolved on each read, so either id missing
    /// from its table throws on access rather than at load time.
    /// </summary>
    public class RandomGachaSequence {
        RandomGachaSequenceJson json;

        RandomGachaSequence(RandomGachaSequenceJson json) {
            this.json = json;
        }

        public Util.TaggedInt32<RandomGachaSequenceTag> Id {
            get {
                return Util.TaggedInt32<RandomGachaSequenceTag>.Make(json.id);
            }
        }

        public Gacha Gacha {
            get {
                return Gacha.Get(Util.TaggedInt32<GachaTag>.Make(json.gacha));
            }
        }

        public RandomGachaDropTable DropTable {
            get {
                return RandomGachaDropTable.Get(Util.TaggedInt32<RandomGachaDropTableTag>.Make(json.drop_table));
            }
        }

        public int DrawCount {
            get {
                return json.draw_count;
            }
        }

        static RandomGachaSequence[] staticArray;
        static Dictionary<int, RandomGachaSequence> staticDict;

        /// <summary>
        /// Loading this table does not load Gacha or RandomGachaDropTable; each loads on the first
        /// read of the matching property.
        /// </summary>
        static void Load() {
            if (staticArray != null) { return; }
            var json = DownloadResource.Instance.LoadAllText("Belririx/Masterdata/Gacha/RandomGachaSequence");
            var array = LitJson.JsonMapper.ToObject<RandomGachaSequenceJson[]>(json);
            staticArray = array.Select(x => new RandomGachaSequence(x)).ToArray();
            staticDict = staticArray.ToDictionary(x => x.Id.Get());
        }

        public static RandomGachaSequence Get(Util.TaggedInt32<RandomGachaSequenceTag> id) {
            Load();
            return staticDict[id.Get()];
        }

        public static RandomGachaSequence[] All() {
            Load();
            return staticArray;
        }

        public override string ToString() {
            return LitJson.JsonMapper.ToJson(json);
        }

        /// <summary>
        /// The clone owns a separate raw row, but its Gacha and DropTable properties still resolve
        /// to the shared cached instances of those tables.
        /// </summary>
        public RandomGachaSequence Clone() {
            return new RandomGachaSequence(LitJson.JsonMapper.ToObject<RandomGachaSequenceJson>(LitJson.JsonMapper.ToJson(json)));
        }
    }
}
