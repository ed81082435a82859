// Stand-in for the game's server: scenario, battle, gacha, shop, clan and equipment paths, and the
// one place rewards are added to a player. A random gacha draws its units by their weights; box draws
// and battle results take the first matching master data row.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using LitJson;
using B = Belririx.Api.Net;
using Belririx.Api.Models.Candy;
using Belririx.Api.Models.Clan;
using Belririx.Api.Models.Equipment;
using Belririx.Api.Models.Gacha;
using Belririx.Api.Models.Item;
using Belririx.Api.Models.Reward;
using MissionStatus = Belririx.Masterdata.Mission.MissionStatus;
using RewardType = Belririx.Masterdata.Reward.RewardType;
using Sc = Belririx.Api.Models.Scenario;
using Mathf = UnityEngine.Mathf;
using Shop = Belririx.Api.Models.Shop;

namespace GameServer
{
    public static class GameHandlers
    {
        public static void Register(Dictionary<string, Func<Call, object>> map)
        {
            // Scenario
            // Scenario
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
                    jewel_count = p.Jewel, gokigen_point = p.Status.gokigen_point, remaining_touch_count = p.Status.remaining_touch_count,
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
                // A scenario's rewards (rows of Scenario/ScenarioReward, a table of the server's own) come with its first finish;
                // the items among them of the bromide category (10) are the reply's bromides too.
                var tag = Master.Str(c.Master.First("Scenario/Scenario", "id", q.scenario), "scenario_tag");
                var got = !p.RewardedScenarios.Add(q.scenario) ? new RewardJson[0] : c.Master.Rows("Scenario/ScenarioReward").Where(r => Master.Str(r, "scenario_tag") == tag)
                    .Select(r => Grant(c, Master.Int(r, "reward_type") ?? 0, Master.Int(r, "reward_id"), Master.Int(r, "reward_value") ?? 1)).ToArray();
                var bromides = got.Where(r => r.reward_type == (int)RewardType.Item && Master.Int(c.Master.First("Item/Item", "id", r.item ?? 0), "category") == 10)
                    .Select(r => p.Items.First(i => i.item == r.item)).ToArray();
                Boost(c, p, q.selections);
                // The finished scenario comes back as read (its start marked it), so the client's list counts it viewed.
                return new B.Scenario.Finish.ResponseJson {
                    new_items = Scenarios(c, c.Master.Rows("Scenario/Scenario").Where(r => Master.Int(r, "id") == q.scenario)), changed_characters = new Belririx.Api.Models.Character.CharacterJson[0], changed_character_chapters = new Belririx.Api.Models.Character.CharacterChapterJson[0],
                    jewel_count = p.Jewel, gokigen_point = p.Status.gokigen_point,
                    get_costumes = new Belririx.Api.Models.Costume.CostumeJson[0], delete_costumes = new Belririx.Api.Models.Costume.CostumeJson[0],
                    player_variables = p.Variables.ToArray(), player_character_variables = p.CharacterVariables.ToArray(),
                    selection_logs = p.SelectionLogs.ToArray(), get_bromides = bromides, got_items = got,
                };
            };
            map["/kt/api/scenario/reducetime"] = c => new B.Scenario.ReduceTime.ResponseJson { remaining_seconds = null };

            // Battle: the stage is a Stage row (its battle row holds the act cost, taken once at the battle's
            // first stage, stage_number 1, as the client's start check shows it); the drop is the first
            // DroptableDetail row of the stage's droptable, a win adds the first BattleReward row of the stage.
            map["/kt/api/battle/start"] = c => {
                var p = c.Player;
                var q = c.Req<B.Battle.Start.RequestJson>();
                var stage = c.Master.First("Battle/Stage", "id", q.stage);
                if (stage == null) return new B.Battle.Start.ResponseJson { is_error = true, error_code = "NOT_FOUND", message = "no such stage" };
                int act = Master.Int(stage, "stage_number") != 1 ? 0 : Master.Int(c.Master.First("Battle/Battle", "id", Master.Int(stage, "battle") ?? 0), "act") ?? 0;
                if (p.Status.act_point < act) return new B.Battle.Start.ResponseJson { is_error = true, error_code = "NOT_ENOUGH", message = "not enough act point" };
                p.Status.act_point -= act;
                string uuid = Guid.NewGuid().ToString();
                p.Battles[uuid] = q.stage;
                var drop = c.Master.First("Battle/DroptableDetail", "droptable", Master.Int(stage, "droptable") ?? 0);
                return new B.Battle.Start.ResponseJson { stage_uuid = uuid,
                    blind_rewards = drop == null ? new BlindRewardJson[0] : new[] { new BlindRewardJson { droptable_detail = Master.Int(drop, "id") ?? 0 } } };
            };
            map["/kt/api/battle/finish"] = c => {
                var p = c.Player;
                var q = c.Req<B.Battle.Finish.RequestJson>();
                int stage;
                if (q.stage_uuid == null || !p.Battles.TryGetValue(q.stage_uuid, out stage))
                    return new B.Battle.Finish.ResponseJson { is_error = true, error_code = "NOT_FOUND", message = "no such battle" };
                p.Battles.Remove(q.stage_uuid);
                // The tutorial battle's units (the client's tutorial clans) are held until that battle ends: the client then
                // forms its decks without them (ClanDecks.SetupDecks), and its friend choice leaves out anyone holding them.
                if (Master.Int(c.Master.First("Battle/Stage", "id", stage), "battle") == belririx.BattleLogic3.TutorialBattleId)
                    RemoveClans(p, p.Clans.Where(x => Belririx.ClanDecks.IsTutorialClan(Util.TaggedInt32<Belririx.Masterdata.Clan.ClanTag>.Make(x.clan))).Select(x => x.unique_id).ToList());
                var got = new List<RewardJson>();
                var drops = new List<RewardJson>();
                int? next = null;
                if (q.result) {
                    p.Status.gokigen_point = Math.Min(p.Status.gokigen_point + q.gokigen_point, Math.Max(p.Status.gokigen_point_max, p.Status.gokigen_point));
                    var row = c.Master.First("Battle/Stage", "id", stage);
                    var drop = c.Master.First("Battle/DroptableDetail", "droptable", Master.Int(row, "droptable") ?? 0);
                    if (Master.Int(drop, "reward_type") != null) {
                        drops.Add(Grant(c, Master.Int(drop, "reward_type").Value, Master.Int(drop, "reward_id"), Master.Int(drop, "reward_value") ?? 1));
                        drops[0].drop_table_detail_id = Master.Int(drop, "id");
                    }
                    var r = c.Master.First("Battle/BattleReward", "stage", stage);
                    int? type = Master.Int(r, "reward_type");
                    bool once = r != null && r.ContainsKey("reward_once") && r["reward_once"] != null && r["reward_once"].IsBoolean && (bool)r["reward_once"];
                    if (type != null && !(once && p.ClearedStages.Contains(stage))) {
                        got.Add(Grant(c, type.Value, Master.Int(r, "reward_id"), Master.Int(r, "reward_value") ?? 1));
                        got[0].battle_reward_id = Master.Int(r, "id");
                    }
                    p.ClearedStages.Add(stage);
                    var rows = c.Master.Rows("Battle/Stage");
                    int i = rows.FindIndex(x => Master.Int(x, "id") == stage);
                    if (i >= 0 && i + 1 < rows.Count && Master.Int(rows[i + 1], "battle") == Master.Int(row, "battle")) next = Master.Int(rows[i + 1], "id");
                    // A battle won (its last stage cleared) counts toward the open missions whose condition counts battle wins.
                    if (next == null)
                        foreach (var m in AccountHandlers.WithMissions(c).Missions.Where(m => m.mission_status_id == (int)MissionStatus.Challenge))
                            if (Master.Int(c.Master.First("Mission/MissionCondition", "id", Master.Int(c.Master.First("Mission/Mission", "id", m.mission_id), "mission_condition") ?? 0), "mission_condition_type") == 1
                                && ++m.progress_value >= m.need_value) m.mission_status_id = (int)MissionStatus.Clear;
                }
                return new B.Battle.Finish.ResponseJson {
                    next_stage = next, drop_rewards = drops.ToArray(), stage_rewards = got.ToArray(), missed_rewards = new RewardJson[0],
                    new_scenarios = new Sc.ListItemJson[0], event_rewards = new RewardJson[0],
                };
            };
            // A continue costs the five jewels the client's continue dialog names.
            map["/kt/api/battle/continue"] = c => PayJewel(c.Player, 5) ? new B.Battle.Continue.ResponseJson()
                : new B.Battle.Continue.ResponseJson { is_error = true, error_code = "NOT_ENOUGH", message = "not enough jewels" };
            map["/kt/api/battle/eventpoint"] = c => {
                int v;
                c.Player.EventPoints.TryGetValue(c.Req<B.Battle.EventPoint.RequestJson>().event_point_id, out v);
                return new B.Battle.EventPoint.ResponseJson { event_point_value = v };
            };

            // Gacha
            map["/kt/api/gacha/list"] = c => {
                var p = c.Player;
                return new B.Gacha.List.ResponseJson {
                    gachas = c.Master.Rows("Gacha/Gacha").Select(r => Gacha(c, p, r)).ToArray(), player = p.Status,
                    gacha_tickets = p.Tickets.ToArray(), free_coin = p.FreeCoin, paid_coin = p.PaidCoin,
                };
            };
            map["/kt/api/gacha/ticket"] = c => new B.Gacha.Ticket.ResponseJson { gacha_tickets = c.Player.Tickets.ToArray() };
            map["/kt/api/gacha/draw"] = Draw;

            // Shop: the goods of each shop type, with their price and money, are rows of Shop/Goods (a table of the server's own).
            map["/kt/api/shop/list"] = c => {
                var p = c.Player;
                int shop = c.Req<B.Shop.List.RequestJson>().shop_type;
                return new B.Shop.List.ResponseJson { items = c.Master.Rows("Shop/Goods").Where(r => Master.Int(r, "shop_type") == shop).Select(r => new Shop.ListItemJson {
                    item = Master.Int(r, "item") ?? 0, product_type = Master.Int(r, "product_type") ?? 1, money_type = Master.Int(r, "money_type") ?? 2,
                    price = Master.Int(r, "price") ?? 0, get_count = Count(p.ShopCounts, Master.Int(r, "item") ?? 0), is_new = false, chapter = Master.Int(r, "chapter") ?? 1 }).ToArray() };
            };
            map["/kt/api/shop/exchange"] = c => {
                var p = c.Player;
                var q = c.Req<B.Shop.Exchange.RequestJson>();
                var r = c.Master.Rows("Shop/Goods").FirstOrDefault(x => Master.Int(x, "shop_type") == q.shop_type && Master.Int(x, "item") == q.shop_item_id);
                if (r == null || c.Master.First("Item/Item", "id", q.shop_item_id) == null) return new B.Shop.Exchange.ResponseJson { is_error = true, error_code = "NOT_FOUND", message = "no such item" };
                int price = (Master.Int(r, "price") ?? 0) * q.quantity;
                bool paid = Master.Int(r, "money_type") == 1 ? p.Status.gokigen_point >= price : PayJewel(p, price);
                if (!paid) return new B.Shop.Exchange.ResponseJson { is_error = true, error_code = "NOT_ENOUGH", message = "not enough to pay" };
                if (Master.Int(r, "money_type") == 1) p.Status.gokigen_point -= price;
                Grant(c, (int)RewardType.Item, q.shop_item_id, q.quantity);
                p.ShopCounts[q.shop_item_id] = Count(p.ShopCounts, q.shop_item_id) + q.quantity;
                return new B.Shop.Exchange.ResponseJson { items = p.Items.ToArray() };
            };
            map["/kt/api/shop/candyshop"] = c => {
                var p = c.Player;
                var q = c.Req<B.Shop.CandyShop.RequestJson>();
                var r = c.Master.First("Shop/CandyShop", "id", q.candy_shop_id);
                if (r == null) return new B.Shop.CandyShop.ResponseJson { is_error = true, error_code = "NOT_FOUND", message = "no such goods" };
                if (!PayJewel(p, (Master.Int(r, "price") ?? 0) * q.quantity)) return new B.Shop.CandyShop.ResponseJson { is_error = true, error_code = "NOT_ENOUGH", message = "not enough jewel" };
                int candy = Master.Int(r, "candy") ?? 0;
                Grant(c, (int)RewardType.Candy, candy, (Master.Int(r, "reward") ?? 1) * q.quantity);
                return new B.Shop.CandyShop.ResponseJson { candy = p.Candies.First(x => x.candy == candy) };
            };
            map["/kt/api/shop/clanjewel_list"] = c => {
                var p = c.Player;
                return new B.Shop.ClanjewelList.ResponseJson { items = c.Master.Rows("Shop/ClanjewelShop").Select(r => new Shop.ClanjewelListItemJson {
                    item = Master.Int(r, "id") ?? 0, period_get_count = Count(p.ShopCounts, -(Master.Int(r, "id") ?? 0)),
                    last_used_date = p.ShopDates.ContainsKey(Master.Int(r, "id") ?? 0) ? p.ShopDates[Master.Int(r, "id") ?? 0] : DateTime.MinValue }).ToArray() };
            };
            map["/kt/api/shop/clanjewelshop"] = c => {
                var p = c.Player;
                var q = c.Req<B.Shop.ClanjewelShop.RequestJson>();
                var r = c.Master.First("Shop/ClanjewelShop", "id", q.goods_id);
                if (r == null) return new B.Shop.ClanjewelShop.ResponseJson { is_error = true, error_code = "NOT_FOUND", message = "no such goods" };
                int price = (Master.Int(r, "price") ?? 0) * q.quantity;
                if (p.Status.clanjewel < price) return new B.Shop.ClanjewelShop.ResponseJson { is_error = true, error_code = "NOT_ENOUGH", message = "not enough clanjewel" };
                p.Status.clanjewel -= price;
                p.ShopCounts[-q.goods_id] = Count(p.ShopCounts, -q.goods_id) + q.quantity;
                p.ShopDates[q.goods_id] = DateTime.Now;
                return new B.Shop.ClanjewelShop.ResponseJson { goods = Grant(c, Master.Int(r, "reward_type") ?? (int)RewardType.Item, Master.Int(r, "reward_id"), (Master.Int(r, "reward") ?? 1) * q.quantity) };
            };
            map["/kt/api/shop/exchange_costume"] = c => {
                var p = c.Player;
                int id = c.Req<B.Shop.ExchangeCostume.RequestJson>().costume_id;
                var r = c.Master.First("Costume/Costume", "id", id);
                if (r == null) return new B.Shop.ExchangeCostume.ResponseJson { is_error = true, error_code = "NOT_FOUND", message = "no such costume" };
                int ticket = Master.Int(r, "costume_ticket") ?? 0, spend = Master.Int(r, "costume_ticket_spend_value") ?? 0;
                var have = p.Items.FirstOrDefault(x => x.item == ticket);
                if (spend > 0 && (have == null || have.quantity < spend)) return new B.Shop.ExchangeCostume.ResponseJson { is_error = true, error_code = "NOT_ENOUGH", message = "not enough tickets" };
                if (spend > 0) have.quantity -= spend;
                Grant(c, (int)RewardType.Costume, id, 1);
                return new B.Shop.ExchangeCostume.ResponseJson { items = p.Items.ToArray(), costume = new Belririx.Api.Models.Costume.CostumeJson { costume = id } };
            };
            map["/kt/api/shop/expand_maxclan"] = c => {
                var p = c.Player;
                int quantity = c.Req<B.Shop.ExpandMaxClan.RequestJson>().quantity;
                // A jewel a slot, paid jewels first and then free ones (as the client's ClanDilationWindow computes what remains).
                if (!PayJewel(p, quantity, paidFirst: true)) return new B.Shop.ExpandMaxClan.ResponseJson { is_error = true, error_code = "NOT_ENOUGH", message = "not enough jewel" };
                p.Status.clan_count_max = Math.Min(p.Status.clan_count_max + quantity, Math.Max(p.Status.clan_count_max_limit, p.Status.clan_count_max));
                return new B.Shop.ExpandMaxClan.ResponseJson { max_clan_count = p.Status.clan_count_max };
            };

            // Clans
            map["/kt/api/clan/list"] = c => {
                var p = c.Player;
                return new B.Clan.List.ResponseJson { player = p.Status, clans = p.ClanArray, evolution_items = p.EvolutionItems.ToArray(), equipments = p.EquipmentArray, formations = p.Decks.ToArray(), current_deck_number = p.CurrentDeck };
            };
            map["/kt/api/clan/form"] = c => {
                var p = c.Player;
                var q = c.Req<B.Clan.Form.RequestJson>();
                p.Decks = (q.formations ?? new DeckJson[0]).ToList();
                p.CurrentDeck = q.current_deck;
                return new B.Clan.Form.ResponseJson { clans = p.ClanArray, equipments = p.EquipmentArray, formations = p.Decks.ToArray() };
            };
            map["/kt/api/clan/equip"] = c => {
                var p = c.Player;
                var q = c.Req<B.Clan.Equip.RequestJson>();
                foreach (var e in p.Equipments) {
                    if (e.equipping_player_clan_unique_id == q.player_clan_unique_id) e.equipping_player_clan_unique_id = null;
                    if ((q.player_equipment_unique_ids ?? new string[0]).Contains(e.unique_id)) e.equipping_player_clan_unique_id = q.player_clan_unique_id;
                }
                return new B.Clan.Equip.ResponseJson { player = p.Status, clans = p.ClanArray, equipments = p.EquipmentArray };
            };
            map["/kt/api/clan/compose"] = c => {
                var p = c.Player;
                var q = c.Req<B.Clan.Compose.RequestJson>();
                var target = p.Clans.FirstOrDefault(x => x.unique_id == q.target_unique_id);
                if (target == null) return new B.Clan.Compose.ResponseJson { is_error = true, error_code = "NOT_FOUND", message = "no such clan" };
                var seeds = p.Clans.Where(x => x != target && (q.source_unique_ids ?? new string[0]).Contains(x.unique_id)).ToList();
                // The result the client's compose window shows before it asks: the seeds' exp (ClanObject.GetComposedExp)
                // added as ClanObject.AddExp adds it, for the target's level x 100 coins a seed.
                p.Profile.money -= target.level * seeds.Count * 100;
                var row = c.Master.First("Clan/Clan", "id", target.clan);
                foreach (var s in seeds) {
                    var seed = c.Master.First("Clan/Clan", "id", s.clan);
                    target.exp += (int)Mathf.Ceil(RarityRatio(c, seed) * ((Master.Int(seed, "compose_base_value") ?? 0) + Mathf.Pow((s.level - 1) * 1.07f, 2.5f))
                        * Master.Float(c.Master.Rows("Clan/ComposeElementRatio").First(r => (bool)r["matched_element"] == (Master.Int(row, "element") == Master.Int(seed, "element"))), "ratio"));
                }
                for (int next; target.level != Master.Int(row, "max_level") && target.exp >= (next = (int)Mathf.Floor(RarityRatio(c, row) * (5 + Mathf.Pow(target.level * 1.07f, 3f)))); target.level++)
                    target.exp -= next;
                RemoveClans(p, seeds.Select(x => x.unique_id));
                return new B.Clan.Compose.ResponseJson { player = p.Status, clans = p.ClanArray, equipments = p.EquipmentArray, target_clan = target, success_type = 1 };
            };
            map["/kt/api/clan/evolve"] = c => {
                var p = c.Player;
                var target = p.Clans.FirstOrDefault(x => x.unique_id == c.Req<B.Clan.Evolve.RequestJson>().unique_id);
                int? evolved = target == null ? null : Master.Int(c.Master.First("Clan/Clan", "id", target.clan), "evolved_clan");
                if (evolved == null) return new B.Clan.Evolve.ResponseJson { is_error = true, error_code = "NOT_FOUND", message = "no evolution" };
                var need = c.Master.Rows("Clan/EvolutionNeedItem").Where(r => Master.Int(r, "clan") == target.clan).ToList();
                foreach (var r in need) {
                    // The need is held as the player's items of that id (as the client's evolve window counts it).
                    var have = p.Items.FirstOrDefault(x => x.item == Master.Int(r, "need_evolution_item"));
                    if (have == null || have.quantity < (Master.Int(r, "value") ?? 0)) return new B.Clan.Evolve.ResponseJson { is_error = true, error_code = "NOT_ENOUGH", message = "not enough evolution items" };
                }
                foreach (var r in need) p.Items.First(x => x.item == Master.Int(r, "need_evolution_item")).quantity -= Master.Int(r, "value") ?? 0;
                // The result the client's evolve window shows before it asks: the rarity's (int) ratio x 1000 coins, the evolved unit at level 1.
                int rarity = Master.Int(c.Master.First("Clan/Clan", "id", target.clan), "rarity") ?? 0;
                p.Profile.money -= (int)Master.Float(c.Master.First("Clan/EvolutionConsumeMoneyRatio", "rarity", rarity), "ratio") * 1000;
                target.clan = evolved.Value;
                target.level = 1;
                target.exp = 0;
                p.AcquiredClans.Add(target.clan);
                return new B.Clan.Evolve.ResponseJson { player = p.Status, clans = p.ClanArray, evolution_items = p.EvolutionItems.ToArray(), equipments = p.EquipmentArray, target_clan = target };
            };
            map["/kt/api/clan/favorite"] = c => {
                var q = c.Req<B.Clan.Favorite.RequestJson>();
                foreach (var x in c.Player.Clans.Where(x => x.unique_id == q.unique_id)) x.favorite = q.favorite;
                return new B.Clan.Favorite.ResponseJson();
            };
            map["/kt/api/clan/sell"] = c => {
                var p = c.Player;
                var ids = c.Req<B.Clan.Sell.RequestJson>().unique_ids ?? new string[0];
                foreach (var x in p.Clans.Where(x => ids.Contains(x.unique_id))) PaySale(c, p, "Clan", x.clan, x.level);
                RemoveClans(p, ids);
                return new B.Clan.Sell.ResponseJson { player = p.Status, clans = p.ClanArray, equipments = p.EquipmentArray };
            };
            map["/kt/api/clan/acquired"] = c => new B.Clan.Acquired.ResponseJson { clan_ids = c.Player.AcquiredClans.OrderBy(x => x).ToArray() };
            map["/kt/api/clan/set_support_clan"] = c => { c.Player.SupportClan = c.Req<B.Clan.SetSupportClan.RequestJson>().support_clan_unique_id; return new B.Clan.SetSupportClan.ResponseJson(); };

            // Equipment
            map["/kt/api/equipment/list"] = c => { var p = c.Player; return new B.Equipment.List.ResponseJson { player = p.Status, clans = p.ClanArray, equipments = p.EquipmentArray }; };
            map["/kt/api/equipment/favorite"] = c => {
                var q = c.Req<B.Equipment.Favorite.RequestJson>();
                foreach (var x in c.Player.Equipments.Where(x => x.unique_id == q.unique_id)) x.favorite = q.favorite;
                return new B.Equipment.Favorite.ResponseJson();
            };
            map["/kt/api/equipment/sell"] = c => {
                var p = c.Player;
                var ids = c.Req<B.Equipment.Sell.RequestJson>().unique_ids ?? new string[0];
                foreach (var x in p.Equipments.Where(x => ids.Contains(x.unique_id))) PaySale(c, p, "Equipment", x.equipment, x.level);
                p.Equipments.RemoveAll(x => ids.Contains(x.unique_id));
                return new B.Equipment.Sell.ResponseJson { player = p.Status, clans = p.ClanArray, equipments = p.EquipmentArray };
            };
            map["/kt/api/equipment/compose"] = c => {
                var p = c.Player;
                var q = c.Req<B.Equipment.Compose.RequestJson>();
                var target = p.Equipments.FirstOrDefault(x => x.unique_id == q.target_unique_id);
                if (target == null) return new B.Equipment.Compose.ResponseJson { is_error = true, error_code = "NOT_FOUND", message = "no such equipment" };
                var ids = (q.source_unique_ids ?? new string[0]).Where(u => u != target.unique_id).ToList();
                p.Equipments.RemoveAll(x => ids.Contains(x.unique_id));
                return new B.Equipment.Compose.ResponseJson { player = p.Status, clans = p.ClanArray, equipments = p.EquipmentArray, target_equipment = target, success_type = 1 };
            };
        }

        /// <summary>Adds one reward to the player (reward types as the client's RewardType) and answers it as a RewardJson.</summary>
        public static RewardJson Grant(Call c, int type, int? id, int value)
        {
            var p = c.Player;
            var r = new RewardJson { reward_type = type, value = value };
            int n = id ?? 0;
            switch ((RewardType)type) {
            case RewardType.PlayerExp: p.Status.exp += value; break;
            case RewardType.Clan:
                r.clan = n;
                r.already_owned = p.AcquiredClans.Contains(n);
                r.player_clan = new ClanJson { unique_id = c.Store.NewId("clan"), clan = n, level = 1, created_at = DateTime.Now };
                p.Clans.Add(r.player_clan);
                p.AcquiredClans.Add(n);
                break;
            case RewardType.Item: r.item = n; Add(p.Items, n, value); break;
            case RewardType.Money: p.Profile.money += value; break;
            case RewardType.VacancePointAdd: p.Status.vacance_point += value; break;
            case RewardType.GachaTicket:
                r.gacha_ticket = n;
                var t = p.Tickets.FirstOrDefault(x => x.gacha_ticket == n);
                if (t == null) p.Tickets.Add(t = new GachaTicketJson { gacha_ticket = n });
                t.quantity += value;
                break;
            case RewardType.Equipment:
                r.equipment = n;
                r.player_equipment = new EquipmentJson { unique_id = c.Store.NewId("equipment"), equipment = n, level = 1, created_at = DateTime.Now };
                p.Equipments.Add(r.player_equipment);
                break;
            case RewardType.Jewel: p.FreeCoin += value; break;
            case RewardType.Costume:
                r.costume = n;
                r.already_owned = p.Costumes.Any(x => x.costume == n);
                if (r.already_owned == false) p.Costumes.Add(new Belririx.Api.Models.Costume.CostumeJson { costume = n });
                break;
            case RewardType.Candy:
                r.candy = n;
                var k = p.Candies.FirstOrDefault(x => x.candy == n);
                if (k == null) p.Candies.Add(k = new CandyJson { candy = n });
                k.quantity += value;
                break;
            case RewardType.ClanPoint: p.Status.clan_point += value; break;
            default: r.param = id; break;
            }
            return r;
        }

        static void Add(List<ItemJson> items, int id, int quantity)
        {
            var x = items.FirstOrDefault(i => i.item == id);
            if (x == null) items.Add(x = new ItemJson { item = id });
            x.quantity += quantity;
        }

        static int Count(Dictionary<int, int> d, int key) { int v; return d.TryGetValue(key, out v) ? v : 0; }

        // Takes price jewels, free ones first (paid ones first where paidFirst); false, taking none, when they don't reach.
        static bool PayJewel(PlayerState p, int price, bool paidFirst = false)
        {
            if (p.Jewel < price) return false;
            ref int first = ref paidFirst ? ref p.PaidCoin : ref p.FreeCoin;
            ref int second = ref paidFirst ? ref p.FreeCoin : ref p.PaidCoin;
            int taken = Math.Min(first, price);
            first -= taken;
            second -= price - taken;
            return true;
        }

        // A sold unit or equipment (kind Clan or Equipment) pays in money what the client's sell list shows (ClanObject.SellValue,
        // Equipment.SellValue): its rarity's ratio x its master row's base value x (1 + (level - 1) x 0.5); and its rarity's clan jewels.
        static void PaySale(Call c, PlayerState p, string kind, int id, int level)
        {
            var row = c.Master.First(kind + "/" + kind, "id", id);
            int rarity = Master.Int(row, "rarity") ?? 0;
            p.Profile.money += (int)Mathf.Floor(Master.Float(c.Master.First(kind + "/SellMoneyRatio", "rarity", rarity), "ratio") * (Master.Int(row, "sell_base_value") ?? 0) * (1f + (level - 1) * 0.5f));
            p.Status.clanjewel += Master.Int(c.Master.First(kind + "/SellClanjewel", "rarity", rarity), "value") ?? 0;
        }

        static float RarityRatio(Call c, JsonData clan) => Master.Float(c.Master.First("Clan/ComposeRarityRatio", "rarity", Master.Int(clan, "rarity") ?? 0), "ratio");

        static void RemoveClans(PlayerState p, IEnumerable<string> ids)
        {
            var set = new HashSet<string>(ids);
            p.Clans.RemoveAll(x => set.Contains(x.unique_id));
            foreach (var e in p.Equipments.Where(e => e.equipping_player_clan_unique_id != null && set.Contains(e.equipping_player_clan_unique_id))) e.equipping_player_clan_unique_id = null;
        }



        static Sc.ListItemJson[] Scenarios(Call c, IEnumerable<JsonData> rows)
        {
            var p = c.Player;
            return rows.Select(r => new Sc.ListItemJson { scenario_id = Master.Int(r, "id") ?? 0, is_active = true, is_new = !p.ReadScenarios.Contains(Master.Int(r, "id") ?? 0), choice_complete_ratio = 0 }).ToArray();
        }

        /// <summary>A clan boost the client reports by its selection tag (cbsel_ch0&lt;character&gt;_&lt;chapter&gt;_&lt;boost number&gt;, as its
        /// boost menu names it) adds its ClanBoost row's param to the character's buff of the row's kind, once per boost.</summary>
        static void Boost(Call c, PlayerState p, Sc.SelectionJson[] selections)
        {
            foreach (var b in c.Master.Rows("Clan/ClanBoost")) {
                int? who = Master.Int(c.Master.Rows("Character/Character").FirstOrDefault(x => Master.Str(x, "cid") == Master.Str(b, "cid")), "id");
                string tag = string.Format("cbsel_ch0{0}_{1}_{2}", who, Master.Int(b, "chapter"), Master.Int(b, "boostNumber"));
                var ch = p.Characters.FirstOrDefault(x => x.character == who);
                if (ch == null || !(selections ?? new Sc.SelectionJson[0]).Any(s => s.tag_name == tag) || !p.Boosts.Add(Master.Int(b, "id") ?? 0)) continue;
                int v = Master.Int(b, "param") ?? 0;
                switch (Master.Str(b, "kind")) {
                case "ATK": ch.buff_atk += v; break;
                case "DEF": ch.buff_defense += v; break;
                case "HEAL": ch.buff_heal += v; break;
                case "AGILITY": ch.buff_agi += v; break;
                case "HP": ch.buff_hp += v; break;
                }
            }
        }

        static void Log(PlayerState p, Sc.SelectionLogJson[] logs)
        {
            foreach (var l in logs ?? new Sc.SelectionLogJson[0]) {
                p.SelectionLogs.RemoveAll(x => x.name == l.name);
                p.SelectionLogs.Add(l);
            }
        }

        static DateTime? Date(JsonData row, string field)
        {
            DateTime d;
            string s = Master.Str(row, field);
            return s != null && DateTime.TryParse(s, CultureInfo.InvariantCulture, DateTimeStyles.None, out d) ? d : (DateTime?)null;
        }

        /// <summary>The table a random draw's item type names, by RewardType.</summary>
        static string TableOf(int rewardType)
        {
            switch (rewardType) {
            case 3: return "Item/Item";
            case 10: return "Item/GachaTicket";
            case 11: return "Equipment/Equipment";
            case 13: return "Costume/Costume";
            default: return "Clan/Clan";
            }
        }

        static RewardJson RowReward(JsonData r)
        {
            var w = new RewardJson { reward_type = Master.Int(r, "reward_type") ?? 0, value = Master.Int(r, "reward_value") };
            int? id = Master.Int(r, "reward_id");
            switch (w.reward_type) {
            case 2: w.clan = id; break;
            case 3: w.item = id; break;
            case 10: w.gacha_ticket = id; break;
            case 11: w.equipment = id; break;
            case 13: w.costume = id; break;
            case 14: w.candy = id; break;
            default: w.param = id; break;
            }
            return w;
        }

        static GachaJson Gacha(Call c, PlayerState p, JsonData r)
        {
            int id = Master.Int(r, "id") ?? 0, type = Master.Int(r, "gacha_type") ?? 1;
            var g = new GachaJson {
                gacha_id = id, gacha_type = type, start_at = Date(r, "start_at"), end_at = Date(r, "end_at"), title = Master.Str(r, "title"),
                description = Master.Str(r, "description"), group_type = Master.Int(r, "group_type") ?? 0, group_number = Master.Int(r, "group_number") ?? 0,
                repeat_type = Master.Int(r, "repeat_type") ?? 0, chapter = Master.Int(r, "chapter"),
                consume_data_list = c.Master.Rows("Gacha/ConsumeData").Where(x => Master.Int(x, "gacha") == id).Select(x => new ConsumeDataJson {
                    consume_type = Master.Int(x, "consume_type") ?? 0, gacha_ticket = Master.Int(x, "gacha_ticket"), already_drawn = p.DrawnGachas.Contains(id), value = Master.Int(x, "value") }).ToArray(),
            };
            if (type == 2) {
                g.box_gacha = new BoxGachaJson { contents = c.Master.Rows("Gacha/BoxGachaContent").Where(x => Master.Int(x, "box") == Master.Int(r, "box")).Select(x => new BoxGachaContentJson {
                    reward = RowReward(x), initial_quantity = Master.Int(x, "quantity") ?? 0,
                    quantity = (Master.Int(x, "quantity") ?? 0) - Count(p.BoxDrawn, Master.Int(x, "id") ?? 0) }).ToArray() };
            }
            else {
                var seq = c.Master.First("Gacha/RandomGachaSequence", "gacha", id);
                var details = c.Master.Rows("Gacha/RandomGachaDropTableDetail").Where(x => seq != null && Master.Int(x, "drop_table") == Master.Int(seq, "drop_table")).ToList();
                float total = details.Sum(x => Master.Int(x, "weight") ?? 0);
                g.random_gacha = new RandomGachaJson { frequencies = details.Select(x => new RandomGachaFrequencyJson {
                    item_type = Master.Int(x, "item_type") ?? 0, frequency = total > 0 ? (Master.Int(x, "weight") ?? 0) / total : 0 }).ToArray() };
            }
            return g;
        }

        /// <summary>Pays the ConsumeData row asked for, then gives for a box gacha the first box content
        /// left, for a random one draw_count rows of the item type's table, each drawn at random by its
        /// weight in the drop table's weight group (a weight 0 row never).</summary>
        static object Draw(Call c)
        {
            var p = c.Player;
            var q = c.Req<B.Gacha.Draw.RequestJson>();
            var g = c.Master.First("Gacha/Gacha", "id", q.gacha_id);
            var cost = c.Master.Rows("Gacha/ConsumeData").FirstOrDefault(x => Master.Int(x, "gacha") == q.gacha_id && Master.Int(x, "consume_type") == q.consume_type
                && (q.gacha_ticket == null || Master.Int(x, "gacha_ticket") == q.gacha_ticket));
            if (g == null || cost == null) return new B.Gacha.Draw.ResponseJson { is_error = true, error_code = "NOT_FOUND", message = "no such gacha" };
            int value = Master.Int(cost, "value") ?? 0;
            bool paid = true;
            switch (q.consume_type) {
            case 2: paid = p.Status.clan_point >= value; if (paid) p.Status.clan_point -= value; break;
            case 3: case 7: paid = PayJewel(p, value); break;
            case 4:
                var t = p.Tickets.FirstOrDefault(x => x.gacha_ticket == Master.Int(cost, "gacha_ticket"));
                paid = t != null && t.quantity >= value;
                if (paid) t.quantity -= value;
                break;
            }
            if (!paid) return new B.Gacha.Draw.ResponseJson { is_error = true, error_code = "NOT_ENOUGH", message = "not enough to draw" };
            p.DrawnGachas.Add(q.gacha_id);
            var got = new List<RewardJson>();
            if (Master.Int(g, "gacha_type") == 2) {
                var box = c.Master.Rows("Gacha/BoxGachaContent").FirstOrDefault(x => Master.Int(x, "box") == Master.Int(g, "box") && (Master.Int(x, "quantity") ?? 0) > Count(p.BoxDrawn, Master.Int(x, "id") ?? 0));
                if (box != null) {
                    p.BoxDrawn[Master.Int(box, "id") ?? 0] = Count(p.BoxDrawn, Master.Int(box, "id") ?? 0) + 1;
                    got.Add(Grant(c, Master.Int(box, "reward_type") ?? 0, Master.Int(box, "reward_id"), Master.Int(box, "reward_value") ?? 1));
                }
            }
            else {
                var seq = c.Master.First("Gacha/RandomGachaSequence", "gacha", q.gacha_id);
                var table = c.Master.First("Gacha/RandomGachaDropTable", "id", Master.Int(seq, "drop_table") ?? 0);
                var detail = c.Master.First("Gacha/RandomGachaDropTableDetail", "drop_table", Master.Int(seq, "drop_table") ?? 0);
                int type = Master.Int(detail, "item_type") ?? 2;
                string weight = "gacha_group" + (Master.Int(table, "item_weight_group") ?? 1) + "_weight";
                var rows = c.Master.Rows(TableOf(type)).Where(x => (Master.Int(x, weight) ?? 0) > 0).ToList();
                int total = rows.Sum(x => Master.Int(x, weight).Value);
                for (int i = 0; rows.Count > 0 && i < Math.Max(1, Master.Int(seq, "draw_count") ?? 1); i++) {
                    int n = Random.Shared.Next(total);
                    got.Add(Grant(c, type, Master.Int(rows.First(x => (n -= Master.Int(x, weight).Value) < 0), "id"), 1));
                }
            }
            return new B.Gacha.Draw.ResponseJson {
                rewards = got.ToArray(), player = p.Status, items = p.Items.ToArray(), gacha_tickets = p.Tickets.ToArray(), clans = p.ClanArray, equipments = p.EquipmentArray,
            };
        }
    }
}
