// Stand-in for the game's server: the paths whose reply classes are not yet in the game build
// (home, story, scenario, battle finish). GameServer.csproj leaves this file out until
// src/Game.csproj builds those classes; then the <Compile Remove> line there goes.
using System;
using System.Collections.Generic;
using System.Linq;
using LitJson;
using B = Belririx.Api.Net;
using Belririx.Api.Models.Item;
using Belririx.Api.Models.Reward;
using Belririx.Api.Models.Story;
using Sc = Belririx.Api.Models.Scenario;

namespace GameServer
{
    public partial class PlayerState
    {
        public List<Sc.PlayerVariableJson> Variables = new List<Sc.PlayerVariableJson>();
        public List<Sc.PlayerCharacterVariableJson> CharacterVariables = new List<Sc.PlayerCharacterVariableJson>();
        public List<Sc.SelectionLogJson> SelectionLogs = new List<Sc.SelectionLogJson>();
    }

    public sealed partial class Server
    {
        partial void RegisterPending(Dictionary<string, Func<Call, object>> map)
        {
            map["/kt/api/home"] = c => {
                var p = c.Player;
                return new B.Home.Home.ResponseJson {
                    player = p.P, characters = p.Characters.ToArray(), character_chapters = p.Chapters.ToArray(),
                    equipments = p.EquipmentArray, items = p.Items.ToArray(), candies = p.Candies.ToArray(),
                    vacance_point = p.P.vacance_point, player_costumes = p.Costumes.ToArray(), current_costumes = p.CurrentCostumes.ToArray(),
                    player_variables = p.Variables.ToArray(), player_character_variables = p.CharacterVariables.ToArray(),
                    unexchanged_shop_item_count = 0,
                };
            };

            map["/kt/api/story/get_opened_stories"] = c => {
                var q = c.Req<B.Story.GetOpenedStories.RequestJson>();
                return new B.Story.GetOpenedStories.ResponseJson { stories = c.Player.Stories.Where(s => s.story_type == q.group).ToArray() };
            };
            map["/kt/api/story/init"] = c => { c.Player.Stories.Clear(); return new B.Story.Init.ResponseJson(); };
            map["/kt/api/story/open_story"] = c => {
                var q = c.Req<B.Story.OpenStory.RequestJson>();
                var s = SaveStory(c.Player, q.story);
                s.is_opened = q.open_flag;
                return new B.Story.OpenStory.ResponseJson { story = s };
            };
            map["/kt/api/story/set_progress"] = c => {
                var q = c.Req<B.Story.SetProgress.RequestJson>();
                var s = SaveStory(c.Player, q.story);
                s.progress = q.progress;
                s.cleared = q.cleared;
                return new B.Story.SetProgress.ResponseJson { story = s, rewards = new RewardJson[0] };
            };

            map["/kt/api/scenario/list"] = c => new B.Scenario.List.ResponseJson { items = Scenarios(c, c.Master.Rows("Scenario/Scenario")) };
            map["/kt/api/scenario/startup"] = c => {
                var q = c.Req<B.Scenario.Startup.RequestJson>();
                var rows = c.Master.Rows("Scenario/Scenario").Where(r => Master.Int(r, "character") == q.character && Master.Int(r, "chapter") == q.chapter);
                return new B.Scenario.Startup.ResponseJson { scenario_items = Scenarios(c, rows), current_costumes = c.Player.CurrentCostumes.Where(x => x.character == q.character).ToArray() };
            };
            map["/kt/api/scenario/start"] = c => {
                var p = c.Player;
                p.ReadScenarios.Add(c.Req<B.Scenario.Start.RequestJson>().scenario);
                return new B.Scenario.Start.ResponseJson { items = p.Items.ToArray(), selection_logs = p.SelectionLogs.ToArray() };
            };
            map["/kt/api/scenario/apply"] = c => {
                var p = c.Player;
                Log(p, c.Req<B.Scenario.Apply.RequestJson>().selection_logs);
                return new B.Scenario.Apply.ResponseJson {
                    new_items = new Sc.ListItemJson[0], changed_characters = new Belririx.Api.Models.Character.CharacterJson[0], changed_character_chapters = new Belririx.Api.Models.Character.CharacterChapterJson[0],
                    jewel_count = p.Jewel, gokigen_point = p.P.gokigen_point, remaining_touch_count = p.P.remaining_touch_count,
                    get_costumes = new Belririx.Api.Models.Costume.CostumeJson[0], delete_costumes = new Belririx.Api.Models.Costume.CostumeJson[0],
                    player_variables = p.Variables.ToArray(), player_character_variables = p.CharacterVariables.ToArray(),
                    selection_logs = p.SelectionLogs.ToArray(), get_bromides = new ItemJson[0], got_items = new RewardJson[0],
                };
            };
            map["/kt/api/scenario/finish"] = c => {
                var p = c.Player;
                var q = c.Req<B.Scenario.Finish.RequestJson>();
                Log(p, q.selection_logs);
                foreach (var k in q.costumes ?? new Sc.CostumeJson[0]) {
                    p.CurrentCostumes.RemoveAll(x => x.character == k.character && x.timezone_name == k.timezone_name);
                    p.CurrentCostumes.Add(k);
                }
                return new B.Scenario.Finish.ResponseJson {
                    new_items = new Sc.ListItemJson[0], changed_characters = new Belririx.Api.Models.Character.CharacterJson[0], changed_character_chapters = new Belririx.Api.Models.Character.CharacterChapterJson[0],
                    jewel_count = p.Jewel, gokigen_point = p.P.gokigen_point,
                    get_costumes = new Belririx.Api.Models.Costume.CostumeJson[0], delete_costumes = new Belririx.Api.Models.Costume.CostumeJson[0],
                    player_variables = p.Variables.ToArray(), player_character_variables = p.CharacterVariables.ToArray(),
                    selection_logs = p.SelectionLogs.ToArray(), get_bromides = new ItemJson[0], got_items = new RewardJson[0],
                };
            };

            map["/kt/api/battle/finish"] = c => {
                var p = c.Player;
                var q = c.Req<B.Battle.Finish.RequestJson>();
                int stage;
                if (q.stage_uuid == null || !p.Battles.TryGetValue(q.stage_uuid, out stage))
                    return new B.Battle.Finish.ResponseJson { is_error = true, error_code = "NOT_FOUND", message = "no such battle" };
                p.Battles.Remove(q.stage_uuid);
                var got = new List<RewardJson>();
                int? next = null;
                if (q.result) {
                    p.P.gokigen_point = Math.Min(p.P.gokigen_point + q.gokigen_point, Math.Max(p.P.gokigen_point_max, p.P.gokigen_point));
                    var r = c.Master.First("Battle/BattleReward", "stage", stage);
                    int? type = Master.Int(r, "reward_type");
                    bool once = r != null && (bool)(r["reward_once"] ?? new JsonData(false));
                    if (type != null && !(once && p.ClearedStages.Contains(stage))) got.Add(GameHandlers.Grant(c, type.Value, Master.Int(r, "reward_id"), Master.Int(r, "reward_value") ?? 1));
                    p.ClearedStages.Add(stage);
                    var rows = c.Master.Rows("Battle/Battle");
                    int i = rows.FindIndex(x => Master.Int(x, "id") == stage);
                    if (i >= 0 && i + 1 < rows.Count) next = Master.Int(rows[i + 1], "id");
                }
                return new B.Battle.Finish.ResponseJson {
                    next_stage = next, drop_rewards = new RewardJson[0], stage_rewards = got.ToArray(), missed_rewards = new RewardJson[0],
                    new_scenarios = new Sc.ListItemJson[0], event_rewards = new RewardJson[0],
                };
            };
        }

        static StoryJson SaveStory(PlayerState p, StoryJson s)
        {
            if (s == null) throw new ApiError(400, "BAD_REQUEST", "no story");
            var old = p.Stories.FirstOrDefault(x => x.story_type == s.story_type && x.main_story == s.main_story && x.event_story == s.event_story
                && x.episode_story == s.episode_story && x.special_story == s.special_story);
            if (old != null) return old;
            p.Stories.Add(s);
            return s;
        }

        static Sc.ListItemJson[] Scenarios(Call c, IEnumerable<JsonData> rows)
        {
            var p = c.Player;
            return rows.Select(r => new Sc.ListItemJson { scenario_id = Master.Int(r, "id") ?? 0, is_active = true, is_new = !p.ReadScenarios.Contains(Master.Int(r, "id") ?? 0), choice_complete_ratio = 0 }).ToArray();
        }

        static void Log(PlayerState p, Sc.SelectionLogJson[] logs)
        {
            foreach (var l in logs ?? new Sc.SelectionLogJson[0]) {
                p.SelectionLogs.RemoveAll(x => x.name == l.name);
                p.SelectionLogs.Add(l);
            }
        }
    }
}
