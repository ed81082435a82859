// Stand-in for the game's server: the one in-memory store of devices and players, held in the
// client's own Json model classes so replies are made straight from it.
using System;
using System.Collections.Generic;
using System.Linq;
using ApiPlayer = Api.Models.Player;
using Belririx.Api.Models.Candy;
using Belririx.Api.Models.Character;
using Belririx.Api.Models.Clan;
using Belririx.Api.Models.Equipment;
using Belririx.Api.Models.Item;
using Belririx.Api.Models.Mail;
using Belririx.Api.Models.Mission;
using Belririx.Api.Models.Reward;
using Belririx.Api.Models.Story;
using Sc = Belririx.Api.Models.Scenario;

namespace GameServer
{
    public class Account
    {
        public string DeviceId, SecretKey, Udid, Token, Backup;
        public PlayerState Player;
        /// <summary>Made by a signup that came with no credentials (the client signs up before it registers).</summary>
        public bool Anonymous;
    }

    public class PlayerState
    {
        public string Id;
        public ApiPlayer.PlayerJson Profile = new ApiPlayer.PlayerJson { birthday = "" };
        public Belririx.Api.Models.Player.PlayerJson Status = new Belririx.Api.Models.Player.PlayerJson();
        public int FreeCoin, PaidCoin, CurrentDeck;
        public string SupportClan;
        public List<CharacterJson> Characters = new List<CharacterJson>();
        public List<CharacterChapterJson> Chapters = new List<CharacterChapterJson>();
        public List<ClanJson> Clans = new List<ClanJson>();
        public List<EquipmentJson> Equipments = new List<EquipmentJson>();
        public List<DeckJson> Decks = new List<DeckJson>();
        public List<EvolutionItemJson> EvolutionItems = new List<EvolutionItemJson>();
        public List<ItemJson> Items = new List<ItemJson>();
        public List<GachaTicketJson> Tickets = new List<GachaTicketJson>();
        public List<CandyJson> Candies = new List<CandyJson>();
        public List<Belririx.Api.Models.Costume.CostumeJson> Costumes = new List<Belririx.Api.Models.Costume.CostumeJson>();
        public List<Sc.CostumeJson> CurrentCostumes = new List<Sc.CostumeJson>();
        public List<Sc.PlayerVariableJson> Variables = new List<Sc.PlayerVariableJson>();
        public List<Sc.PlayerCharacterVariableJson> CharacterVariables = new List<Sc.PlayerCharacterVariableJson>();
        public List<Sc.SelectionLogJson> SelectionLogs = new List<Sc.SelectionLogJson>();
        public List<MailJson> Mails = new List<MailJson>();
        public List<MissionJson> Missions;
        public List<StoryJson> Stories = new List<StoryJson>();
        public HashSet<int> ReadScenarios = new HashSet<int>(), DrawnGachas = new HashSet<int>(), RewardedScenarios = new HashSet<int>(), AcquiredClans = new HashSet<int>(), ClearedStages = new HashSet<int>(), Boosts = new HashSet<int>();
        public Dictionary<string, int> Friends = new Dictionary<string, int>();
        public Dictionary<string, int> Battles = new Dictionary<string, int>();
        public Dictionary<int, int> EventPoints = new Dictionary<int, int>(), ShopCounts = new Dictionary<int, int>(), BoxDrawn = new Dictionary<int, int>();
        public Dictionary<int, DateTime> ShopDates = new Dictionary<int, DateTime>();

        public ClanJson[] ClanArray { get { return Clans.ToArray(); } }
        public EquipmentJson[] EquipmentArray { get { return Equipments.ToArray(); } }
        public int Jewel { get { return FreeCoin + PaidCoin; } }
    }

    public class Store
    {
        public readonly List<Account> Accounts = new List<Account>();
        public Account Last;
        /// <summary>A new player's free jewels, money and clan jewels (settings --jewels, --money, --clanjewel; default 0).</summary>
        public static int StartJewels, StartMoney, StartClanjewel;
        int serial;

        public string NewId(string prefix) { return prefix + (++serial); }

        public Account ByToken(string token) { return Accounts.FirstOrDefault(a => a.Token == token); }

        /// <summary>The account of a device id; a device this store has not seen (a restart) is added.</summary>
        public Account ByDevice(string deviceId)
        {
            var a = Accounts.FirstOrDefault(x => x.DeviceId == deviceId);
            if (a == null) Accounts.Add(a = new Account { DeviceId = deviceId });
            return a;
        }

        public Account NewAccount(string secretKey, string udid)
        {
            var a = new Account { DeviceId = Guid.NewGuid().ToString("N"), SecretKey = secretKey, Udid = udid };
            Accounts.Add(a);
            return Last = a;
        }

        /// <summary>A credentialed account with no player takes over the last player signed up without
        /// credentials, since the client signs up before its first authorized request registers it.</summary>
        public Account Claim(Account a)
        {
            if (a == null || a.Player != null) return a;
            var anon = Accounts.LastOrDefault(x => x.Anonymous && x.Player != null);
            if (anon != null) {
                a.Player = anon.Player;
                Accounts.Remove(anon);
            }
            return a;
        }

        public IEnumerable<PlayerState> Players { get { return Accounts.Where(a => a.Player != null).Select(a => a.Player); } }

        public PlayerState PlayerById(string id) { return Players.FirstOrDefault(p => p.Id == id); }
    }
}
