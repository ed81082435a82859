// Stand-in for the game's server: boot, device auth, signup, home, player, character, story,
// mail, mission, friend, server time, payment and backup paths.
using System;
using System.Collections.Generic;
using System.Linq;
using LitJson;
using A = Api.Net;
using B = Belririx.Api.Net;
using Belririx.Api.Models.Character;
using Belririx.Api.Models.Friend;
using Belririx.Api.Models.Mail;
using Belririx.Api.Models.Mission;
using MissionStatus = Belririx.Masterdata.Mission.MissionStatus;
using Belririx.Api.Models.Reward;
using Belririx.Api.Models.Story;
using Sc = Belririx.Api.Models.Scenario;

namespace GameServer
{
    public static class AccountHandlers
    {
        public static void Register(Dictionary<string, Func<Call, object>> map)
        {
            map["/api/boot"] = c => {
                var a = c.Account;
                return new A.Boot.Boot.ResponseJson {
                    resource_base = c.Url + "/resources/files/", resource_list_url = c.Url + "/resources/list.json",
                    api_url = null, scenario_url = c.Url + ScenarioScripts.Path + "/", asset_bundle_url = c.Url + "/resources/assetbundle/",
                    exists_player = a != null && a.Player != null, api_version = c.Req<A.Boot.Boot.RequestJson>().client_api_version,
                };
            };
            map["/api/auth/register"] = c => {
                var q = c.Req<A.Auth.Register.RequestJson>();
                return new A.Auth.Register.ResponseJson { device_id = c.Store.NewAccount(q.secret_key, q.udid).DeviceId };
            };
            map["/api/auth/alive"] = c => {
                var q = c.Req<A.Auth.Alive.RequestJson>();
                var a = c.Store.Accounts.FirstOrDefault(x => x.Udid == q.udid && x.SecretKey == q.secret_key);
                if (a == null) return new A.Auth.Alive.ResponseJson { is_error = true, error_code = "NOT_FOUND", message = "no such device" };
                return new A.Auth.Alive.ResponseJson { device_id = a.DeviceId };
            };
            map["/api/auth/accesstoken"] = c => {
                var q = c.Req<A.Auth.AccessToken.RequestJson>();
                var a = c.Store.ByDevice(q.device_id);
                if (a.SecretKey == null) a.SecretKey = q.secret_key;
                if (a.SecretKey != q.secret_key) throw new ApiError(401, "UNAUTHORIZED", "wrong secret key");
                a.Token = Guid.NewGuid().ToString("N");
                c.Store.Last = a;
                return new A.Auth.AccessToken.ResponseJson { access_token = a.Token, expires_in = 86400 };
            };
            map["/api/player/signup"] = c => {
                bool created;
                var p = Signup(c, c.Req<A.Player.Signup.RequestJson>().name, out created);
                if (p == null) return new A.Player.Signup.ResponseJson { is_error = true, error_code = "REY001", message = "name refused" };
                return new A.Player.Signup.ResponseJson { created = created, player = p.Profile };
            };
            map["/kt/api/player/signup"] = c => {
                bool created;
                var p = Signup(c, c.Req<B.Player.Signup.RequestJson>().name, out created);
                if (p == null) return new B.Player.Signup.ResponseJson { is_error = true, error_code = "REY001", message = "name refused" };
                return new B.Player.Signup.ResponseJson { created = created, player = p.Status };
            };
            map["/api/home"] = c => new A.Home.Home.ResponseJson { player = c.Player.Profile };
            map["/kt/api/home"] = c => {
                var p = c.Player;
                LoginBonus(c, p);
                return new B.Home.Home.ResponseJson {
                    player = p.Status, characters = p.Characters.ToArray(), character_chapters = p.Chapters.ToArray(),
                    equipments = p.EquipmentArray, items = p.Items.ToArray(), candies = p.Candies.ToArray(),
                    vacance_point = p.Status.vacance_point, player_costumes = p.Costumes.ToArray(), current_costumes = p.CurrentCostumes.ToArray(),
                    player_variables = p.Variables.ToArray(), player_character_variables = p.CharacterVariables.ToArray(),
                    unexchanged_shop_item_count = 0,
                };
            };
            map["/kt/api/player/player_info"] = c => {
                var p = c.Player;
                return new B.Player.PlayerInfo.ResponseJson { player = p.Status, characters = p.Characters.ToArray(), free_coin = p.FreeCoin, paid_coin = p.PaidCoin, support_player_clan_unique_id = p.SupportClan };
            };
            map["/kt/api/player/set_properties"] = c => {
                var p = c.Player;
                var q = c.Req<B.Player.SetProperties.RequestJson>();
                p.Status.favorite_character = q.favorite_character;
                p.Status.comment = q.comment;
                p.Status.max_kizuna_atack_damage = q.max_kizuna_atack_damage;
                if (q.birthday != null) p.Profile.birthday = q.birthday;
                p.Status.current_main_story = q.current_main_story;
                p.Status.tutorial_flag = q.tutorial_flag;
                p.Status.menu_flag = q.menu_flag;
                return new B.Player.SetProperties.ResponseJson { player = p.Status };
            };
            map["/kt/api/player/set_verified_info"] = c => {
                var p = c.Player;
                p.Profile.birthday = c.Req<B.Player.SetVerifiedInfo.RequestJson>().birthday;
                return new B.Player.SetVerifiedInfo.ResponseJson { birthday = p.Profile.birthday };
            };
            map["/kt/api/player/accumulated_amount"] = c => new B.Player.AccumulatedAmount.ResponseJson { amount = 0, birthday = c.Player.Profile.birthday };
            map["/api/time/get_server_time"] = c => new A.Time.GetServerTime.ResponseJson { server_now = DateTime.Now };
            // The billing stand-in answers unpaid: no receipt is ever accepted.
            map["/api/payment/payment"] = c => {
                var p = c.Player;
                return new A.Payment.Payment.ResponseJson { is_error = true, error_code = "NOT_PAID", message = "purchase not verified", paid_coin = p.PaidCoin, free_coin = p.FreeCoin };
            };
            map["/api/test"] = c => {
                var q = c.Req<A.Test.Test.RequestJson>();
                return new A.Test.Test.ResponseJson { name = q.name, testdata = q.testdata, relation = q.relation };
            };
            map["/api/backup"] = Backup;

            map["/kt/api/character/get_characters_property"] = c => new B.Character.GetCharactersProperty.ResponseJson { characters = c.Player.Characters.ToArray() };
            map["/kt/api/character/set_characters_property"] = c => {
                var p = c.Player;
                var ch = c.Req<B.Character.SetCharactersProperty.RequestJson>().character;
                if (ch != null) { p.Characters.RemoveAll(x => x.character == ch.character); p.Characters.Add(ch); }
                return new B.Character.SetCharactersProperty.ResponseJson { characters = p.Characters.ToArray() };
            };


            // The group is a set of story types as bits (1 << type - 1): 3 main and event, 12 episode and special.
            map["/kt/api/story/get_opened_stories"] = c => {
                var q = c.Req<B.Story.GetOpenedStories.RequestJson>();
                return new B.Story.GetOpenedStories.ResponseJson { stories = c.Player.Stories.Where(s => (q.group & (1 << (s.story_type - 1))) != 0).ToArray() };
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

            // Asked before boot on a first start (the client's tutorial check), so no player means no mail.
            map["/kt/api/mail/list"] = c => {
                var a = c.Account;
                var p = a != null && a.Player != null ? a.Player : new PlayerState();
                var q = c.Req<B.Mail.List.RequestJson>();
                int limit = q.limit > 0 ? q.limit : int.MaxValue;
                return new B.Mail.List.ResponseJson {
                    mails_received = p.Mails.Where(m => m.received_at != null).Skip(q.offset).Take(limit).ToArray(),
                    mails = p.Mails.Where(m => m.received_at == null).Skip(q.offset).Take(limit).ToArray(),
                };
            };
            map["/kt/api/mail/receive"] = c => {
                var p = c.Player;
                var ids = c.Req<B.Mail.Receive.RequestJson>().unique_ids ?? new string[0];
                var got = new List<RewardJson>();
                foreach (var m in p.Mails.Where(m => m.received_at == null && ids.Contains(m.unique_id))) {
                    m.received_at = DateTime.Now;
                    if (m.reward != null) got.Add(GameHandlers.Grant(c, m.reward.reward_type, RewardId(m.reward), m.reward.value ?? 1));
                }
                return new B.Mail.Receive.ResponseJson { received_rewards = got.ToArray() };
            };

            map["/kt/api/mission/list"] = c => {
                var p = WithMissions(c);
                return new B.Mission.List.ResponseJson { missions_cleared = p.Missions.Where(m => m.mission_status_id == (int)MissionStatus.Clear).ToArray(), missions = p.Missions.Where(m => m.mission_status_id != (int)MissionStatus.Clear).ToArray() };
            };
            map["/kt/api/mission/receive_reward"] = c => {
                var p = WithMissions(c);
                var q = c.Req<B.Mission.ReceiveReward.RequestJson>();
                var m = p.Missions.FirstOrDefault(x => x.unique_id == q.unique_id);
                if (m == null) return new B.Mission.ReceiveReward.ResponseJson { is_error = true, error_code = "NOT_FOUND", message = "no such mission" };
                // Status (the client's MissionStatus): 1 challenge, 2 cleared and not received, 3 received.
                if (m.mission_status_id != (int)MissionStatus.Clear) return new B.Mission.ReceiveReward.ResponseJson { is_error = true, error_code = "NOT_CLEARED", message = "mission not cleared" };
                {
                    m.mission_status_id = (int)MissionStatus.Received;
                    var row = c.Master.First("Mission/Mission", "id", m.mission_id);
                    int? type = Master.Int(row, "reward_type");
                    if (type != null) GameHandlers.Grant(c, type.Value, Master.Int(row, "reward_id"), Master.Int(row, "reward_value") ?? 1);
                }
                return new B.Mission.ReceiveReward.ResponseJson {
                    missions_cleared = p.Missions.Where(x => x.mission_status_id == (int)MissionStatus.Clear).ToArray(), missions = p.Missions.Where(x => x.mission_status_id != (int)MissionStatus.Clear).ToArray(),
                    complete_flag = p.Missions.Where(x => x.mission_category_type == m.mission_category_type).All(x => x.mission_status_id == (int)MissionStatus.Received),
                };
            };

            map["/kt/api/friend/list"] = c => new B.Friend.List.ResponseJson { friends = Friends(c, c.Player) };
            map["/kt/api/friend/candidates"] = c => {
                var me = c.Player;
                var others = c.Store.Players.Where(o => o != me && !me.Friends.ContainsKey(o.Id)).Take(10);
                return new B.Friend.Candidates.ResponseJson { candidates = others.Select(o => FriendOf(o, 0)).ToArray() };
            };
            map["/kt/api/friend/search"] = c => {
                var me = c.Player;
                string number = c.Req<B.Friend.Search.RequestJson>().short_number;
                var o = c.Store.Players.FirstOrDefault(x => x != me && x.Profile.short_number == number);
                if (o == null) return new B.Friend.Search.ResponseJson { is_error = true, error_code = "NOT_FOUND", message = "no such player" };
                int st;
                // No relation answers Cancelled (1), the first status the client offers an apply for.
                return new B.Friend.Search.ResponseJson { friend = FriendOf(o, me.Friends.TryGetValue(o.Id, out st) ? st : 1) };
            };
            // Friend status (the client's Friend.Status): 2 applying, 3 applied, 4 friend.
            map["/kt/api/friend/apply"] = c => new B.Friend.Apply.ResponseJson { friends = Relate(c, c.Req<B.Friend.Apply.RequestJson>().target_player_id, 2, 3) };
            map["/kt/api/friend/accept"] = c => new B.Friend.Accept.ResponseJson { friends = Relate(c, c.Req<B.Friend.Accept.RequestJson>().target_player_id, 4, 4) };
            map["/kt/api/friend/cancel"] = c => new B.Friend.Cancel.ResponseJson { friends = Relate(c, c.Req<B.Friend.Cancel.RequestJson>().target_player_id, 0, 0) };
            map["/kt/api/friend/reject"] = c => new B.Friend.Reject.ResponseJson { friends = Relate(c, c.Req<B.Friend.Reject.RequestJson>().target_player_id, 0, 0) };
            map["/kt/api/friend/remove"] = c => new B.Friend.Remove.ResponseJson { friends = Relate(c, c.Req<B.Friend.Remove.RequestJson>().target_player_id, 0, 0) };
        }

        /// <summary>Makes the caller's player (or renames it); null when the name is blank.</summary>
        static PlayerState Signup(Call c, string name, out bool created)
        {
            created = false;
            if (string.IsNullOrWhiteSpace(name)) return null;
            var a = c.Account;
            if (a == null) { a = c.Store.NewAccount(null, null); a.Anonymous = true; }
            if (a.Player == null) {
                a.Player = NewPlayer(c);
                created = true;
            }
            a.Player.Profile.name = name;
            return a.Player;
        }

        /// <summary>A new player: plain starting values, one character row per character in DefaultCostume, whose default costumes it owns and wears.</summary>
        static PlayerState NewPlayer(Call c)
        {
            var p = new PlayerState { Id = c.Store.NewId("player") };
            p.Profile.short_number = (100000001 + c.Store.Players.Count()).ToString();
            p.Profile.money = Store.StartMoney;
            p.FreeCoin = Store.StartJewels;
            var j = p.Status;
            j.player = p.Profile;
            j.level = 1;
            j.act_point = j.act_point_max = 100;
            j.act_point_healing_time_seconds = 300;
            j.gokigen_point_max = 100;
            j.friends_max = 30;
            j.clanjewel = Store.StartClanjewel;
            j.clan_count_max = 100;
            j.clan_count_max_limit = 300;
            j.comment = "";
            j.menu_flag = "";
            foreach (var row in c.Master.Rows("Costume/DefaultCostume")) {
                int ch = Master.Int(row, "character") ?? 0;
                p.CurrentCostumes.Add(new Sc.CostumeJson { character = ch, timezone_name = Master.Str(row, "timezone_name"), costume = Master.Int(row, "costume") ?? 0 });
                if (!p.Costumes.Any(x => x.costume == Master.Int(row, "costume"))) p.Costumes.Add(new Belririx.Api.Models.Costume.CostumeJson { costume = Master.Int(row, "costume") ?? 0 });
                if (p.Characters.Any(x => x.character == ch)) continue;
                p.Characters.Add(new CharacterJson { character = ch, level = 1, lovers = 1, chapter = 1, gokigen_level = 1, love2_level = 1, max_deck_cost = 10 });
                p.Chapters.Add(new CharacterChapterJson { character = ch, chapter = 1 });
                if (j.favorite_character == 0) j.favorite_character = ch;
            }
            // Every kind of candy is held from the start, none of it yet.
            foreach (var row in c.Master.Rows("Candy/Candy")) p.Candies.Add(new Belririx.Api.Models.Candy.CandyJson { candy = Master.Int(row, "id") ?? 0 });
            return p;
        }

        /// <summary>Missions come from the Mission rows on first ask: one per row, unstarted (Challenge).</summary>
        internal static PlayerState WithMissions(Call c)
        {
            var p = c.Player;
            if (p.Missions != null) return p;
            var cat = c.Master.Rows("Mission/MissionCategory").FirstOrDefault();
            p.Missions = c.Master.Rows("Mission/Mission").Select(r => new MissionJson {
                mission_category_type = Master.Int(cat, "mission_category_type") ?? 1, unique_id = "mission" + Master.Int(r, "id"),
                title = Master.Str(r, "description"), mission_id = Master.Int(r, "id") ?? 0, mission_status_id = (int)MissionStatus.Challenge,
                progress_value = 0, need_value = Master.Int(r, "need_value") ?? 0,
            }).ToList();
            return p;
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

        /// <summary>The login bonus of the day, once a day, as a mail: the Loginbonus/Reward row of the
        /// running first-type bonus for the next day in its cycle.</summary>
        static void LoginBonus(Call c, PlayerState p)
        {
            var now = DateTime.Now;
            var had = p.Mails.Where(m => m.loginbonus_reward != null).ToList();
            if (had.Any(m => m.created_at.Date == now.Date)) return;
            var bonus = c.Master.Rows("Loginbonus/Loginbonus").FirstOrDefault(b => Master.Int(b, "bonus_type") == 1
                && DateTime.Parse(Master.Str(b, "start_at")) < now && DateTime.Parse(Master.Str(b, "end_at")) > now);
            var rows = c.Master.Rows("Loginbonus/Reward").Where(r => Master.Int(r, "loginbonus") == Master.Int(bonus, "id")).ToList();
            if (bonus == null || rows.Count == 0) return;
            var row = rows.FirstOrDefault(r => Master.Int(r, "days") == had.Count % rows.Count + 1) ?? rows[0];
            int type = Master.Int(row, "reward_type") ?? 0, id = Master.Int(row, "reward_id") ?? 0;
            var reward = type == 0 ? null : new RewardJson { reward_type = type, value = Master.Int(row, "reward_value") ?? 1 };
            if (type == 2) reward.clan = id; else if (type == 3) reward.item = id; else if (type == 10) reward.gacha_ticket = id;
            else if (type == 11) reward.equipment = id; else if (type == 13) reward.costume = id;
            p.Mails.Add(new MailJson { unique_id = c.Store.NewId("mail"), reward = reward, title = Master.Str(row, "mail_title"),
                description = Master.Str(row, "mail_description"), loginbonus_reward = Master.Int(row, "id"), created_at = now });
        }

        static int? RewardId(RewardJson r)
        {
            return r.clan ?? r.item ?? r.gacha_ticket ?? r.equipment ?? r.costume ?? r.candy ?? r.special_battle;
        }

        static FriendPlayerJson FriendOf(PlayerState o, int status)
        {
            var support = o.Clans.FirstOrDefault(x => x.unique_id == o.SupportClan) ?? o.Clans.FirstOrDefault();
            return new FriendPlayerJson {
                player_id = o.Id, name = o.Profile.name, short_number = o.Profile.short_number, level = o.Status.level, last_signed_in_at = DateTime.Now,
                status = status, favorite_character = o.Status.favorite_character, clans = o.ClanArray, support_clan = support,
                max_kizunatack_damage = o.Status.max_kizuna_atack_damage, comment = o.Status.comment, reached_max_friends = o.Friends.Count(f => f.Value == 4) >= o.Status.friends_max,
            };
        }

        static FriendPlayerJson[] Friends(Call c, PlayerState me)
        {
            return me.Friends.Select(f => new { o = c.Store.PlayerById(f.Key), s = f.Value }).Where(x => x.o != null).Select(x => FriendOf(x.o, x.s)).ToArray();
        }

        /// <summary>Sets the relation both ways (0 removes it) and answers the caller's friend list.</summary>
        static FriendPlayerJson[] Relate(Call c, string target, int mine, int theirs)
        {
            var me = c.Player;
            var o = c.Store.PlayerById(target);
            if (o == null || o == me) throw new ApiError(400, "NOT_FOUND", "no such player");
            if (mine == 0) { me.Friends.Remove(o.Id); o.Friends.Remove(me.Id); }
            else { me.Friends[o.Id] = mine; o.Friends[me.Id] = theirs; }
            return Friends(c, me);
        }

        /// <summary>/api/backup/?cmd=store keeps the posted text; cmd=restore gives back the text kept for the PlayerUniqId it names.</summary>
        static object Backup(Call c)
        {
            string cmd = c.Http.QueryString["cmd"];
            string id = null;
            try { var d = JsonMapper.ToObject(c.Body); if (d.IsObject && d.ContainsKey("PlayerUniqId")) id = Master.Str(d, "PlayerUniqId"); } catch (Exception) { }
            if (cmd == "store") {
                var a = id != null ? c.Store.ByDevice(id) : c.Account;
                if (a == null) throw new ApiError(400, "BAD_REQUEST", "no device");
                a.Backup = c.Body;
                return "{}";
            }
            if (cmd == "restore") {
                var a = c.Store.Accounts.FirstOrDefault(x => x.DeviceId == id && x.Backup != null);
                if (a == null) throw new ApiError(404, "NOT_FOUND", "no backup");
                return a.Backup;
            }
            throw new ApiError(400, "BAD_REQUEST", "unknown cmd");
        }
    }
}
