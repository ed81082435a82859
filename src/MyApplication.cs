/*
 * Keeps the client-side game state in one lazily created singleton. Server data from the startup
 * and home requests is cached in arrays and counters, and later screens read it or patch it in
 * place through getters, setters and small update helpers. Locally stored options and user
 * progress go through two operate objects, and most setters that change user data call SaveState
 * right away. ChangeScene pushes an input-stop flag and fades out. It then waits until the loading
 * screen, the server and the target scene are ready, loads the scene, restores the frame rate and
 * fades back in before popping the flag. Initialize runs its body once: it registers JSON
 * converters, records the startup scene, loads stored state and resets the counters.
 */
using Belririx;
using Util;
using Util.Extension;
using UnityEngine;
using System.Collections.Generic;
using System;
using System.Linq;
using LitJson;

using Belririx.Masterdata.Candy;
using Belririx.Masterdata.Character;
using Belririx.Masterdata.Item;
using String = System.String;

/// <summary>
/// アプリケーションデータ
/// </summary>
public class MyApplication
{
    /// <summary>コスチューム調整できるやつ</summary>
    private const int COSTUME_EXCHANGE_TICKET_ITEM_ID = 50001;

    /// <summary>
    /// Stays null until SetHomeResponse fills it, like the other response arrays below; the methods
    /// that walk these arrays expect that call to have happened.
    /// </summary>
    private Belririx.Api.Models.Candy.CandyObject[] candyData = null;
    private Belririx.Api.Models.Item.ItemObject[] playerItemList = null;
    /// <summary>
    /// Set by both SetStartupResponse and SetHomeResponse; holds one costume entry per character
    /// and timezone, which GetCurrentCostume and UpdateCurrentCostume look up by cid and timezone
    /// name.
    /// </summary>
    private Belririx.Api.Models.Scenario.CostumeObject[] currentCostumeList = null;
    /// <summary>トリナリー</summary>
    private Belririx.Api.Models.Character.CharacterObject[] characters = null;
    /// <summary>キャラクター</summary>
    private Belririx.Api.Models.Character.CharacterChapterObject[] chapterCharacters = null;

    /// <summary>
    /// Name/value pairs used by GetPlayerVariable and by ReplaceServerVariable to fill "$name$"
    /// placeholders; UpdateVariables replaces both arrays as a whole.
    /// </summary>
    private Belririx.Api.Models.Scenario.PlayerVariableObject[] playerVariables = null;
    private Belririx.Api.Models.Scenario.PlayerCharacterVariableObject[] characterVariables = null;

    private Belririx.Api.Models.Player.PlayerObject playerObject = null;

    /// <summary>
    /// The player's owned costumes; AddCostumeList grows it by building a new array.
    /// </summary>
    private Belririx.Api.Models.Costume.CostumeObject[] playerCostumeObject = null;

    /// <summary>
    /// Both operate objects are loaded in Initialize; setters that call SaveState on
    /// localUserOperate write the change to storage at once.
    /// </summary>
    Entity.OptionOperate optionOperate = new Entity.OptionOperate();
    Entity.LocalUserOperate localUserOperate = new Entity.LocalUserOperate();

    /// <summary>受信メール</summary>
    public List<Belririx.Api.Models.Mail.MailObject> NewMails = new List<Belririx.Api.Models.Mail.MailObject>();
    /// <summary>受信済みメール</summary>
    public List<Belririx.Api.Models.Mail.MailObject> OldMails = new List<Belririx.Api.Models.Mail.MailObject>();

    /// <summary>
    /// Local clock time computed in SetHomeResponse as now plus the server's remaining seconds; for
    /// example, 90 remaining seconds at 12:00:00 gives 12:01:30.
    /// </summary>
    public DateTime physicalCountRemain = new DateTime();

    /// <summary>ホーム画面リクエスト完了</summary>
    public bool HomeRequestCompleted = false;

    /// <summary>プレイヤー誕生日（キャッシュ）</summary>
    public string Birthday;

    /// <summary>ゲットしたClanIdList</summary>
    public List<int> getClanIdList = new List<int>();
    /// <summary>この端末の識別ID</summary>
    public static string DeviceIdentifier = null;

    /// <summary>バッジつきミッション個数</summary>
    public int missionBadgeCount;

    /// <summary>体感者とのコンタクト可能数</summary>
    public int physicalCount { get; private set; }
    /// <summary>トリナリーとのコンタクト可能数</summary>
    public int trinaryCount { get; private set; }

    /// <summary>強化報酬が受け取れる</summary>
    public bool newPresent { get; set; }
    /// <summary>
    /// These counters are zeroed again by Initialize, and most of them are refilled from the player
    /// object by SetupPlayer.
    /// </summary>
    private int gokigenPoint = 0;
    private int freeJewel = 0;
    private int paidJewel = 0;
    private int clanPoint = 0;
    private int clanCount = 0;
    private int clanMaxCount = 0;
    private int clanLimitCount = 0;
    private int clanJewel = 0;
    public bool isTimeSlotAnimation { get; set; }
    private int friendNum = 0;
    /// <summary>
    /// 20 is both the field default and the value Initialize restores; SetupPlayer overwrites it
    /// with the server's FriendsMax.
    /// </summary>
    private int friendMax = 20;
    /// <summary>
    /// Starts at -1 here and in Initialize until SetGachaTicketCount stores a real count.
    /// </summary>
    private int gachaTicket = -1;
    /// <summary>
    /// False at construction, but Initialize sets it to true.
    /// </summary>
    private bool tutorialGacha = false;

    /// <summary>ブースト最後に激活したトリ</summary>
    private int boostTrinaryIndex = 0;

    public Belririx.ClanDecks clanDecks = new Belririx.ClanDecks();

    public int KuranPointGacha { get; private set; }
    public int KuranArmGacha { get; private set; }
    public int KuranGacha { get; private set; }

    #region Instance
    /// <summary>
    /// Private so that Instance is the only way to get an object.
    /// </summary>
    private MyApplication()
    {
    }

    private static MyApplication _instance;
    /// <summary>
    /// Creates the object on the first read of this property; there is no locking around the null
    /// check.
    /// </summary>
    public static MyApplication Instance
    {
        get
        {
            if ( _instance == null ) {
                _instance = new MyApplication();
            }
            return _instance;
        }
    }
    #endregion
    private int costumeChicket;
    private string supportClanId;
    private UI.Window.OpenAnimationType animationType;

    /// <summary>
    /// Scans the item list in order and returns the quantity of the first entry with the ticket
    /// item ID, or 0 when the player holds none.
    /// </summary>
    public int GetCostumeTicketNum()
    {

        foreach (Belririx.Api.Models.Item.ItemObject itemObject in playerItemList)
        {
            if (itemObject.Item.Id.Get() == COSTUME_EXCHANGE_TICKET_ITEM_ID)
            {
                return itemObject.Quantity;
            }
        }
        return 0;
    }
    /// <summary>
    /// Writes the new quantity into every matching entry; when the player has no ticket entry
    /// nothing changes, so this cannot create one.
    /// </summary>
    public void SetCostumeTicketNum( int ticketNum )
    {
        foreach (Belririx.Api.Models.Item.ItemObject itemObject in playerItemList)
        {
            if (itemObject.Item.Id.Get() == COSTUME_EXCHANGE_TICKET_ITEM_ID)
            {
                itemObject.Quantity = ticketNum;
            }
        }
    }
    /// <summary>
    /// Read-modify-write on the cached quantity; for example, holding 3 and using 2 leaves 1.
    /// </summary>
    public void UseCostumeTicket( int useTicketNum )
    {
        int currentTicketNum = GetCostumeTicketNum();
        SetCostumeTicketNum(currentTicketNum - useTicketNum);
    }

   /// <summary>
   /// Copies the current array into one that is one slot longer, puts the new costume in the last
   /// slot and swaps the reference. An array obtained earlier from GetCostumeList keeps its old
   /// contents.
   /// </summary>
   public void AddCostumeList( Belririx.Api.Models.Costume.CostumeObject costume )
    {
        Belririx.Api.Models.Costume.CostumeObject[] tempCostume = GetCostumeList();
        Belririx.Api.Models.Costume.CostumeObject[] newCostume = new Belririx.Api.Models.Costume.CostumeObject[tempCostume.Length+1];
        for ( int i = 0; i<tempCostume.Length;i++) {
            newCostume[i] = tempCostume[i];
        }
        newCostume[newCostume.Length-1] = costume;
        playerCostumeObject = newCostume;

    }


    public void SetGokigenPoint( int gp )
    {
        gokigenPoint = gp;
    }

    public void SetClanPoint( int cp)
    {
        clanPoint = cp;
    }

    public void SetPaidJewel(int paid)
    {
        paidJewel = paid;
    }

    /// <summary>
    /// Replaces the free jewel count, while AddFreeJwel below adds to it.
    /// </summary>
    public void SetFreeJwel(int free)
    {
        freeJewel = free;
    }
    public void AddFreeJwel(int free)
    {
        freeJewel += free;
    }
    public void SetClanJewel( int jewel ){ clanJewel = jewel;}
    public int GokigenPoint { get { return (gokigenPoint); } }
    public int ClanPoint { get { return (clanPoint); } }
    public int PaidJewel { get { return (paidJewel); } }
    public int FreeJewel { get { return (freeJewel); } }
    /// <summary>
    /// The stored values are returned less 14; for example, a stored ClanCountMax of 20 reads back
    /// as 6.
    /// </summary>
    public int ClanMaxCount { get { return (clanMaxCount-14); } }
    public int ClanLimitCount { get { return (clanLimitCount-14); } }
    public int ClanJewel { get { return (clanJewel); } }

    public void SetFriendMax( int friend ){ friendMax = friend;}
    public void SetFriendNum( int friend ){ friendNum = friend;}

    public int FriendMax { get { return (friendMax); } }
    public int FriendNum { get { return (friendNum); } }

    public void SetClanMaxCount( int count ) { clanMaxCount = count; }
    public void SetClanLimitCount( int count ) { clanLimitCount = count;}

    public void SetGachaTicketCount( int count ){ gachaTicket = count;}
    /// <summary>
    /// When a different list is passed, the current list is cleared before being replaced, so code
    /// still holding the old reference from GetClanIdList sees it empty; passing the same list
    /// keeps its contents.
    /// </summary>
    public void SetGetClanIdList( List<int> ls){ if (!ReferenceEquals(getClanIdList, ls)) getClanIdList.Clear(); getClanIdList = ls;}

    public List<int> GetClanIdList{ get {return (getClanIdList);}}
    public int GachaTicket { get { return (gachaTicket); } }

    public string SupportClanUniqueId { get { return (supportClanId); } }

    /// <summary>
    /// Builds a debug line comparing the stored remaining time with the current clock.
    /// </summary>
    public string physicalCountRemainlog()
    {
        return string.Format( "--physicalCountRemain : {0}, now: {1}", physicalCountRemain, System.DateTime.Now );
    }

    /// <summary>
    // startup 帰ってきたときに設定する.
    /// </summary>
    /// <param name="currentCostumeList"></param>
    public void SetStartupResponse(
            Belririx.Api.Models.Scenario.CostumeObject[] currentCostumeList
            )
    {
        // Only the costume list comes from the startup response; the rest waits for
        // SetHomeResponse.
        this.currentCostumeList = currentCostumeList;
    }

    public Belririx.Api.Models.Scenario.CostumeObject[] GetCurrentCostumeList()
    {
        return this.currentCostumeList;
    }

    public void SetIsChapterWindow( UI.Window.OpenAnimationType kind )
    {
        this.animationType = kind;
    }

    public void SetSupportClanId( string supportClanId )
    {
        this.supportClanId = supportClanId;
    }

    public UI.Window.OpenAnimationType GetIsChapterWindow()
    {
        return this.animationType;
    }

    /// <summary>
    /// 最初にloginとhomeから帰ってきたら設定する
    /// </summary>
    /// <param name="playerItemList">Player item list.</param>
    /// <param name="candy">Candy.</param>
    /// <param name="currentCostumeList">Current costume list.</param>
    /// <param name="characters">Five Trinary character status.</param>
    /// <param name="chapterCharacters">Chapter character status.</param>
    /// <param name="playerVariables">Player variables.</param>
    /// <param name="characterVariables">Character variables.</param>
    /// <param name="playerObject">Player object.</param>
    /// <param name="playerCostumeObject">Player costume list.</param>
    public void SetHomeResponse(
            Belririx.Api.Models.Item.ItemObject[] playerItemList,
            Belririx.Api.Models.Candy.CandyObject[] candy,
            Belririx.Api.Models.Scenario.CostumeObject[] currentCostumeList,
            Belririx.Api.Models.Character.CharacterObject[] characters,
            Belririx.Api.Models.Character.CharacterChapterObject[] chapterCharacters,
            Belririx.Api.Models.Scenario.PlayerVariableObject[] playerVariables,
            Belririx.Api.Models.Scenario.PlayerCharacterVariableObject[] characterVariables,
            Belririx.Api.Models.Player.PlayerObject playerObject,
            Belririx.Api.Models.Costume.CostumeObject[] playerCostumeObject
        )
    {
        // SetupPlayer runs first so the counters and playerObject come from the same object;
        // SetCurrentChapter must follow the characters assignment because it reads the selected
        // character's chapter, and HomeRequestCompleted is set last to signal that every field is
        // filled.
        SetupPlayer(playerObject);
        this.playerItemList = playerItemList;
        this.candyData = candy;
        this.currentCostumeList = currentCostumeList;
        this.characters = characters;
        this.chapterCharacters = chapterCharacters;
        this.playerVariables = playerVariables;
        this.characterVariables = characterVariables;
        physicalCount = playerObject.RemainingTouchCount;
        // Converts the server's remaining seconds into an absolute local time so later code can
        // compare against DateTime.Now.
        this.physicalCountRemain = System.DateTime.Now + TimeSpan.FromSeconds(playerObject.RemainingTouchTime);
        this.playerCostumeObject = playerCostumeObject;
        SetCurrentChapter();
        this.HomeRequestCompleted = true;
    }

    /// <summary>
    /// Replaces only the characters in the update, at the index derived from each cid; entries not
    /// in the update stay as they were.
    /// </summary>
    public void UpdateCharacterObjects(Belririx.Api.Models.Character.CharacterObject[] update)
    {
        foreach (Belririx.Api.Models.Character.CharacterObject character in update) {
            int trynaryID = Entity.NameUtil.CidToIndex(character.Character.Cid);
            characters[trynaryID] = character;
        }
    }

    public void UpdateVariables(
            Belririx.Api.Models.Scenario.PlayerVariableObject[] playerVariables,
            Belririx.Api.Models.Scenario.PlayerCharacterVariableObject[] characterVariables)
    {
        this.playerVariables = playerVariables;
        this.characterVariables = characterVariables;
    }

    public Belririx.Api.Models.Item.ItemObject[] GetPlayerItemList()
    {
        return this.playerItemList;
    }

    public Belririx.Api.Models.Candy.CandyObject[] GetCandyData()
    {
        return this.candyData;
    }

    /// <summary>
    /// Adds count to the quantity of the first candy entry with the given id; a negative count
    /// subtracts.
    /// </summary>
    public void AddCandy( Util.TaggedInt32<CandyTag> id, int count ) {
        var candy = candyData.FindFirstOptional(c => c.Candy.Id == id);
        candy.Quantity += count;
    }

    public Belririx.Api.Models.Player.PlayerObject GetPlayerObject(){
        return this.playerObject;
    }
    public void SetPlayerObject(Belririx.Api.Models.Player.PlayerObject po){
        this.playerObject = po;
    }

    /// <summary>
    /// Tries, in order, the entry matching both cid and timezone, then the first entry for the cid,
    /// and then the first entry in the whole list. For example, with no match for cid "a" in
    /// "night" but an "a" entry for "day", the "day" costume is returned.
    /// </summary>
    public Belririx.Masterdata.Costume.Costume GetCurrentCostume( string cid , string timezoneName){
        var costume =  currentCostumeList.FindFirstOptional( x => x.Character.Cid == cid && x.TimezoneName == timezoneName );
        if ( costume != null ) {
            return costume.Costume;
        } else {
            Debug.LogError( string.Format ("{0}:{1}のコスチュームが見つかりません。他のコスチュームで代替します",cid,timezoneName) );
            try {
                // First throws InvalidOperationException when no entry has this cid; the catch
                // below handles that case.
                costume = this.currentCostumeList.First( x => x.Character.Cid == cid );
                return costume.Costume;
            } catch {
                Debug.LogError( string.Format ("{0}:{1}のコスチュームが見つかりません。",cid,timezoneName) );
                if(currentCostumeList.Count() > 0){
                    return currentCostumeList[0].Costume;
                } else {
                    // Rethrows the caught exception when the list is empty and no fallback costume
                    // exists.
                    throw;
                }
            }
        }
    }

    /// <summary>
    /// Does nothing when no entry matches the cid and timezone pair.
    /// </summary>
    public void UpdateCurrentCostume( string cid, string costume, string timezoneName ) {
        var currentCostume = currentCostumeList.FindFirstOptional( x => x.Character.Cid == cid && x.TimezoneName == timezoneName );
        if ( currentCostume != null ) {
            currentCostume.Costume = Belririx.Masterdata.Costume.Costume.GetByName( costume );
        }
    }

    public Belririx.Api.Models.Costume.CostumeObject[] GetCostumeList(){
        return this.playerCostumeObject;
    }
    /// <summary>
    /// First throws when no character has this cid.
    /// </summary>
    public Belririx.Api.Models.Character.CharacterObject GetCharacterStatus(string cid){
        return this.characters.First(x=>x.Character.Cid == cid);
    }

    public Belririx.Api.Models.Character.CharacterObject[] GetCharacterObjects()
    {
        return this.characters;
    }

    public void SetCharacterObjects(Belririx.Api.Models.Character.CharacterObject[] co){
        this.characters = co;
    }

    /// <summary>
    /// Indexes by the stored selection, which GetCurrentTrinaryIndex keeps at 0 or above.
    /// </summary>
    public Belririx.Api.Models.Character.CharacterObject GetCurrentCharacterObject(){
        return this.characters[GetCurrentTrinaryIndex()];
    }

    /// <summary>
    /// Returns 0 before the home response has arrived; otherwise the highest chapter id among all
    /// characters.
    /// </summary>
    public int GetMaxCharacterChapter()
    {
        if (characters == null)
        {
            return 0;
        }

        return characters.Max(co => co.Chapter.Id.Get());
    }
    /// <summary>
    /// 合言葉の個数が多くなるイベントが発生した章に到達しているかどうか.
    /// </summary>
    /// <returns></returns>
    public int GetMaxTrinaryCount()
    {
        // Picks between two fixed maximums, depending on whether any character has reached the
        // AppConst threshold chapter.
        return GetMaxCharacterChapter() >= AppConst.TRYNARY_INCREASE_CHAPTAR ? AppConst.CHAPTAR_36_TRYNARY_MAX_COUNT : AppConst.CHAPTAR_35_TRYNARY_MAX_COUNT;
    }

    public Belririx.Api.Models.Character.CharacterChapterObject GetChapterCharacterStatus(string cid, int chapter)
    {
        // First throws when no entry matches both the cid and the chapter.
        return this.chapterCharacters.First(x => x.Character.Cid == cid && x.Chapter.Id.Get() == chapter);
    }

    /// <summary>
    /// A missing key returns noent when one is given and an empty string otherwise.
    /// </summary>
    public string GetPlayerVariable( string key, string noent=null){
        var variable = playerVariables.FindFirstOptional(s => s.Name == key);
        if ( variable == null ) {
            return ( noent != null ) ? noent : string.Empty;
        } else {
            return variable.Value;
        }
    }

    /// <summary>
    // 変数を置換する、置換できない場合は何もしない。
    /// </summary>
    /// <param name="text"></param>
    /// <returns>The server variable.</returns>
    public string ReplaceServerVariable(string text)
    {
        // Skips every replacement when the text has no '$' at all.
        if ( ! text.Any( c => c=='$' ) ) return text;

        // Player variables are replaced before character variables, so when both define the same
        // name the player value wins; after the first pass the placeholder is already gone.
        foreach ( Belririx.Api.Models.Scenario.PlayerVariableObject entry in this.playerVariables ) {
            text = text.Replace( "$" + entry.Name + "$", entry.Value );
        }

        foreach ( Belririx.Api.Models.Scenario.PlayerCharacterVariableObject entry in this.characterVariables ) {
            text = text.Replace( "$" + entry.Name + "$", entry.Value );
        }

        return text;
    }

    /// <summary>
    /// 変数を置換する、置換できない場合は何もしない。
    /// </summary>
    /// <param name="text"></param>
    /// <returns>The server variable.</returns>
    public string ReplaceTutorialFlags(string text)
    {
        // Only the first "$key$" pair in the text is examined. For example, "a$intro$b" becomes
        // "a1b" when "intro" is in TutorialShown, and every copy of that same placeholder is
        // replaced.
        if ( ! text.Any( c => c=='$' ) ) return text;

        var n = 1 + text.IndexOf('$');
        var key = text.Substring(n);
        var e = key.IndexOf('$');
        // Without a closing '$' the text is returned unchanged.
        if (e < 0) return text;
        key = key.Substring(0,e);

        if ( this.TutorialShown.Any( s=> s==key ) ) {
            text = text.Replace( "$" + key + "$", "1" );
        }

        return text;
    }

    public int GetTrinaryCount(){
        return this.trinaryCount;
    }
    public void SetTrinaryCount(int count){
        this.trinaryCount = count;
    }

    /// <summary>
    /// The default fix of 99 means "use the stored selection"; any other value looks up the map
    /// directly, and Dictionary's indexer throws for keys outside 0 to 4.
    /// </summary>
    public string GetCurrentTrinaryName(int fix = 99)
    {
        var n = new Dictionary<int, string>
        {
            {0, "tsubame"},
            {1, "ayami"},
            {2, "gabriella"},
            {3, "miyabi"},
            {4, "kagura"},
        };
        if (fix == 99)
        {
            // An out-of-range stored index is reset to 0 in memory only; SaveState is not called
            // here.
            if (this.localUserOperate.data.SelectedTrinaryIndex < 0 || this.localUserOperate.data.SelectedTrinaryIndex > 4)
            {
                this.localUserOperate.data.SelectedTrinaryIndex = 0;
            }
            return n.CheckedAt(this.localUserOperate.data.SelectedTrinaryIndex);
        }
        return n[fix];
    }

    public int GetPhysicalContactCount(){
        return this.physicalCount;
    }
    public void SetPhysicalContactCount(int count){
        this.physicalCount = count;
    }
    public int GetVacancesCount(){
        return 5;
    }
    public int GetTicketNum(){
        return 0;
    }
    public bool GetisNewPresent(){
        return this.newPresent;

    }
    public void SetNewPresent(bool status){
        this.newPresent = status;
    }

    public int GetKuranPointGacha(){
        return this.KuranPointGacha;
    }
    public int GetKuranArmGacha(){
        return this.KuranArmGacha;
    }
    public int GetKuranGacha(){
        return this.KuranGacha;
    }

    public bool isRead(){
        return false;
    }

    /// <summary>
    /// UNIX_EPOCH_LOCAL is the epoch in local time, so subtracting it from a local DateTime yields
    /// seconds since the epoch.
    /// </summary>
    private static readonly System.DateTime UNIX_EPOCH = new System.DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
    private static readonly System.DateTime UNIX_EPOCH_LOCAL = UNIX_EPOCH.ToLocalTime();

    /// <summary>
    /// Registers global LitJson converters. A DateTime is written as whole seconds since the epoch,
    /// truncated by the int cast, and int or long seconds are read back as local time. A float is
    /// written as a double and read back by casting. For example, one hour after the epoch exports
    /// as 3600.
    /// </summary>
    private void RegisterJsonType()
    {
        LitJson.JsonMapper.RegisterExporter
            ((System.DateTime dt, LitJson.JsonWriter writer) => writer.Write((int)(dt - UNIX_EPOCH_LOCAL).TotalSeconds));
        LitJson.JsonMapper.RegisterImporter<int, System.DateTime>
            ((int input) => (UNIX_EPOCH.AddSeconds(input)).ToLocalTime());
        LitJson.JsonMapper.RegisterImporter<long, System.DateTime>
            ((long input) => (UNIX_EPOCH.AddSeconds(input)).ToLocalTime());
        LitJson.JsonMapper.RegisterExporter<float>(
            (float f, LitJson.JsonWriter writer) => writer.Write((double)f));
        LitJson.JsonMapper.RegisterImporter<double, float>(
            (double input) => (float)input);
    }

    /// <summary>
    /// シーンからBaseSceneを取得する
    /// </summary>
    /// <returns>The scene object.</returns>
    /// <param name="sceneName">Scene name.</param>
    public BaseScene GetSceneObject( string sceneName )
    {
        // Finds the behaviour type by appending "SceneBehaviour" to the name. Returns null when
        // the type or a live object of it is missing, or when that object is not a BaseScene.
        var t = System.Type.GetType( sceneName +"SceneBehaviour");
        if(t==null){
            return null;
        }
        MonoBehaviour m = UnityEngine.Object.FindObjectOfType(t) as MonoBehaviour;
        return m as BaseScene;
    }
    public string startupSceneName { get; private set; }

    private Belririx.Masterdata.Scenario.SceneType prevScene = Belririx.Masterdata.Scenario.SceneType.Title;
    /// <summary>
    /// 前回の Scene の名前を返す
    /// </summary>
    /// <value>The name of the previous scene.</value>
    public Belririx.Masterdata.Scenario.SceneType PreviousSceneType {
        get{ return prevScene; }
    }

    /// <summary>
    /// 前回のSceneの名前を設定する
    /// </summary>
    /// <param name="sceneName">Scene name.</param>
    public void SetPreviousSceneType( Belririx.Masterdata.Scenario.SceneType st )
    {
        prevScene = st;
    }

    /// <summary>
    /// Asks the fade manager whether a loading screen is defined for moving from the current scene
    /// to the target at the current chapter; when it is not, ChangeScene sets an empty loading
    /// panel.
    /// </summary>
    private bool checkSceneFader( Belririx.Masterdata.Scenario.SceneType targetScene )
    {
        return ScreenFadeManager.Instance.SearchLoadingScreen( currentScene, targetScene, GetCurrentChapter() );
    }

    // FadeOutを維持する場合は、Travel記載のみ
    // ※FadeInが入ると、Jingleが入り直すために、それを回避する
    // %シーン追加の場合はここ
    private bool isKeepFadeOut( string sceneName ){
        // Only "Battle3" keeps the screen dark after loading; every other name takes the normal
        // fade-in.
        switch ( sceneName )
        {
        case "Battle3":
            return true;
        default:
            return false;
        }
    }
    // 現在のシーン
    public Belririx.Masterdata.Scenario.SceneType currentScene = Belririx.Masterdata.Scenario.SceneType.Title;

    /// <summary>
    /// Keyed by the destination scene; the value is meant to be taken by GetAndResetSceneArgment
    /// once LoadScene has made that scene current.
    /// </summary>
    private Dictionary<Belririx.Masterdata.Scenario.SceneType, string> sceneArgments = new Dictionary<Belririx.Masterdata.Scenario.SceneType, string>();

    // 次シーンへ引数を渡す場合はこちら.
    public string GetAndResetSceneArgment() {
        // The argument is removed as it is read, so a second call for the same scene returns null.
        if (sceneArgments.ContainsKey(this.currentScene)) {
            var arg = sceneArgments[this.currentScene];
            sceneArgments.Remove(this.currentScene);
            return arg;
        }
        return null;
    }
    public void ChangeScene( Belririx.Masterdata.Scenario.SceneType sceneType, string sceneArgment, float duration = 0.5f, System.Action onCompleteFadeout = null, System.Action onCompleteFadein = null , Func<bool> isReady = null ) {
        // A newer argument for the same scene overwrites an older one that was never read.
        if (this.sceneArgments.ContainsKey(sceneType)) {
            this.sceneArgments[sceneType] = sceneArgment;
        } else {
            this.sceneArgments.Add(sceneType, sceneArgment);
        }
        ChangeScene(sceneType, duration, onCompleteFadeout, onCompleteFadein, isReady);
    }
    public void ChangeScene( Belririx.Masterdata.Scenario.SceneType sceneType, float duration, System.Action onCompleteFadeout = null, System.Action onCompleteFadein = null, System.Func<bool> isReady = null )
    {
        // The dictionary indexer throws when the scene type has no name entry.
        var sceneName = Belririx.SceneName.SceneNameDic[sceneType];
        //下でFPSを60にしてるので戻している.
        int backUpFps = Application.targetFrameRate;
        // vSyncCount is set to 0 because Unity ignores targetFrameRate while vSync is on; the
        // earlier rate is restored once the new scene is ready.
        QualitySettings.vSyncCount = 0;
        Application.targetFrameRate = 60;
        Debug.Log("---------------------------- FPS 60 --------------------------------");

        // Paired with the PopStoppingInput in the keep-fade-out branch or the fade-in callback
        // below.
        this.PushStoppingInput();

        if ( ! checkSceneFader( sceneType ) ) {
            ScreenFadeManager.Instance.SetLoadingPanel( string.Empty );
        }

        // Extra fade-out delay for particular targets: 1.5 s for Daydra, 0.8 s for Chapter and
        // Changechara, none otherwise.
        if (sceneType == Belririx.Masterdata.Scenario.SceneType.Daydra) {
            ScreenFadeManager.Instance.FadeOutDelayTime = 1.5f;
        } else if (sceneType == Belririx.Masterdata.Scenario.SceneType.Chapter || sceneType == Belririx.Masterdata.Scenario.SceneType.Changechara) {
            ScreenFadeManager.Instance.FadeOutDelayTime = 0.8f;
        } else {
            ScreenFadeManager.Instance.FadeOutDelayTime = 0;
        }

        // Each fade takes half the duration; the default 0.5 gives 0.25 s out and 0.25 s in.
        float halfDuration = duration / 2;

        // --- 暗くなる ---
        ScreenFadeManager.Instance.FadeOut( halfDuration, Color.black, () => {
            // delay 対応のため
            if (onCompleteFadeout != null) {
                onCompleteFadeout();
            }

            // --- Load ---
            bool loadSceneDone = false;
            // StartWait polls this repeatedly. It waits for the loading screen and for the server
            // to be idle, then loads the scene once, guarded by loadSceneDone, and then waits for
            // the caller's isReady or for the scene object's IsReady.
            Func<bool> isReady2 = () => {
                if (!ScreenFadeManager.Instance.IsLoadingScreenReady) {
                    return false;
                }
                // 通信中の完了を待つ
                if (GameServer.Instance.busy())
                {
                    return false;
                }

                if (!loadSceneDone) {
                    LoadScene( sceneType );
                    loadSceneDone = true;
                }
                if (isReady == null) {
                    var so = this.GetSceneObject( sceneName );
                    return so != null && so.IsReady();
                } else {
                    return isReady();
                }
            };

            //  % : シーン追加の場合はシーン単位で作る。 onReady は得られた情報で指定する
            // 読み込み中にやる場合はこちら
            ScreenFadeManager.Instance.StartWait( isReady2, () => {
                // FPSを戻す
                if (backUpFps == 30 || backUpFps == 60)
                {
                    QualitySettings.vSyncCount = 1;
                }
                else
                {
                    QualitySettings.vSyncCount = 0;
                }
                Application.targetFrameRate = backUpFps;
                Debug.Log("---------------------------- FPS " + backUpFps + " --------------------------------");

                // FadeOutを維持する場合は以下にする
                if (this.isKeepFadeOut( sceneName )) {
                    if (onCompleteFadein != null) {
                        onCompleteFadein();
                    }
                    this.PopStoppingInput();
                    var so = GetSceneObject( sceneName );
                    so.OnFadeIn( this.prevScene);
                } else {
                    // --- 明るくなる ---
                    ScreenFadeManager.Instance.FadeIn( halfDuration, Color.black, () => {
                        if (onCompleteFadein != null) {
                            onCompleteFadein();
                        }

                        // The scene object is looked up after the fade, and OnFadeIn gets the
                        // previous scene type so the new scene can react to where it came from.
                        var so = GetSceneObject( sceneName );
                        this.PopStoppingInput();
                        if ( so != null ) {
                            so.OnFadeIn( this.prevScene);
                        }
                    } );
                }
            } );
        } );
    }

    /// <summary>
    /// Reduced transition with a fixed 0.5 s per fade and no frame-rate change or scene argument.
    /// It waits for the server through GameServer.StartWait, then loads, waits for the caller's
    /// isReady, fades in and calls onEnd before restoring input.
    /// </summary>
    public void DaydraChangeScene( Belririx.Masterdata.Scenario.SceneType sceneType, System.Action waitStartF, System.Func<bool> isReady, System.Action onEnd) {
        var isReadyLoadScene = new Func<bool>(()=>{
                        // 通信中の完了を待つ
                        if (GameServer.Instance.busy())
                        {
                            return false;
                        }
                        return true;
                    });
        // --- 暗くなる ---
        this.PushStoppingInput();
        var halfDuration = 0.5f;
        ScreenFadeManager.Instance.SetLoadingPanel( string.Empty );
        ScreenFadeManager.Instance.FadeOut( halfDuration, Color.black, () => {
            // --- Load ---
            Belririx.GameServer.Instance.StartWait(
                isReadyLoadScene,
                () => {
                    LoadScene( sceneType );
                    ScreenFadeManager.Instance.StartWait(
                        isReady,
                        () => {
                        // --- 明るくなる ---
                        ScreenFadeManager.Instance.FadeIn( halfDuration, Color.black, () => {
                            onEnd();

                            this.PopStoppingInput();

                            // Repeats the GetSceneObject lookup, but builds the name with
                            // SceneName.toName.
                            var t = System.Type.GetType( SceneName.toName(sceneType) + "SceneBehaviour");
                            if(t==null){
                                return;
                            }
                            MonoBehaviour m = UnityEngine.Object.FindObjectOfType(t) as MonoBehaviour;
                            BaseScene so = m as BaseScene;
                            if ( so != null ) {
                                so.OnFadeIn( this.prevScene);
                            }
                        } );
});
});
        } );
    }

    bool isStoppingInput = false;
    public Entity.OptionOperate OptionOperate{
        get{
            return this.optionOperate;
        }
    }

    /// <summary>
    /// Reports true while the fade manager is fading out, whatever the stored flag says.
    /// </summary>
    public bool IsStoppingInput {
        get {
            if (ScreenFadeManager.Instance.IsFadeout ) {
                return true;
            }
            return this.isStoppingInput;
        }
        private set {
            this.isStoppingInput = value;
        }
    }
    Stack<bool> stoppingInputStack = new Stack<bool>();
    /// <summary>
    /// Saves the current flag and clears it; input still reads as stopped during the fade-out
    /// through the getter above.
    /// </summary>
    public void PushStoppingInput() {
        this.stoppingInputStack.Push(this.isStoppingInput);
        this.IsStoppingInput = false;
    }
    /// <summary>
    /// Restores the most recently saved flag, or false when nothing was pushed.
    /// </summary>
    public void PopStoppingInput() {
        if (this.stoppingInputStack.Count() == 0 ) {
            this.IsStoppingInput = false;
        } else {
            this.IsStoppingInput = this.stoppingInputStack.Pop();
        }
    }

    /// <summary>
    /// Records the outgoing scene as previous, except when leaving Scenario or Interruptevent, so
    /// returning from those keeps the scene recorded before them. Unused assets are unloaded and a
    /// GC is run before Unity loads the new scene.
    /// </summary>
    private void LoadScene( Belririx.Masterdata.Scenario.SceneType newScene)
    {
        Debug.Log("##########CHANGE_SCENE:"+currentScene+"/"+newScene);
        if( currentScene != Belririx.Masterdata.Scenario.SceneType.Scenario &&
            currentScene != Belririx.Masterdata.Scenario.SceneType.Interruptevent ) {
            this.prevScene = currentScene;
        }
        BaseScene.BackbuttonLock = false;
        Resources.UnloadUnusedAssets ();
        GC.Collect();
        UnityEngine.SceneManagement.SceneManager.LoadScene( Belririx.SceneName.toName(newScene) );
        this.currentScene = newScene;
        AssetBundleManager.MamagerBusy = false;
    }

    /// <summary>
    /// Starts the scene.
    /// </summary>
    /// <param name="sceneName">Scene name.</param>
    public void StartScene(string sceneName)
    {
    }

    /// <summary>
    /// Matches by item id. It fails without changing anything when the item is missing or the
    /// result would go below zero; for example, holding 2 and consuming 3 returns false, while
    /// consuming 2 leaves 0 and returns true.
    /// </summary>
    public bool ConsumeItem(Belririx.Masterdata.Item.Item item, int quanty = 1)
    {
        var found = this.playerItemList.FindFirstOptional(it => it.Item.Id == item.Id);
        if ( found != null ) {
            if ( found.Quantity - quanty < 0 ) {
                Debug.LogError(found.Item.Name + "は不足しています");
                return false;
            }
            found.Quantity -= quanty;
            return true;
        } else {
            Debug.LogError(item.Name + "は所持していません");
            return false;
        }
    }
    /// <summary>
    /// Copies the server's player values into the cached counters and action-point fields and keeps
    /// the object itself for GetPlayerObject.
    /// </summary>
    public void SetupPlayer(Belririx.Api.Models.Player.PlayerObject player)
    {
        SetClanPoint(player.ClanPoint);
        SetGokigenPoint(player.GokigenPoint);
        SetClanMaxCount(player.ClanCountMax);
        SetClanLimitCount(player.ClanCountMaxLimit);
        SetClanJewel(player.Clanjewel);
        SetFriendMax(player.FriendsMax);
        ActPoint = player.ActPoint;
        ActPointMax = player.ActPointMax;
        ActPointRemainingSeconds = player.ActPointRemainingSeconds;
        ActPointHealingTimeSeconds = player.ActPointHealingTimeSeconds;
        this.playerObject = player;
        Birthday = player.Player.Birthday;
        playerObject.Comment = player.Comment;
    }

    /// <summary>
    /// Filled only by SetupPlayer; ActPointRemainingSeconds is nullable because the player object's
    /// field is.
    /// </summary>
    public int ActPoint;
    public int ActPointMax;
    public int? ActPointRemainingSeconds;
    public int ActPointHealingTimeSeconds;
    /// <summary>
    /// floor(ratio × (5 + (1.07·level)³)); for example, level 2 with ratio 1 gives floor(5 + 9.80)
    /// = 14.
    /// </summary>
    public static int RequireClanExp(int level, float ratio = 1.0f)
    {
        return (int)Mathf.Floor(ratio * (5f + Mathf.Pow(level * 1.07f, 3)));
    }
    /// <summary>
    /// floor((level^1.7 + 4)²); for example, level 2 gives floor((3.249 + 4)²) = floor(52.55) = 52.
    /// </summary>
    public static int RequireTrinaryExp(int level)
    {
        return (int)Mathf.Floor(Mathf.Pow(Mathf.Pow((float)level, 1.7f) + 4, 2));
    }
    /// <summary>
    /// floor((level^1.7 + 3)² × 1.5); for example, level 2 gives floor(39.05 × 1.5) = 58.
    /// </summary>
    public static int RequirePlayerExp(int level)
    {
        return (int)Mathf.Floor(Mathf.Pow(Mathf.Pow(level, 1.7f) + 3, 2) * 1.5f);
    }
    /// <summary>
    /// (X−1)·X·10 + (X−1)³·0.1 with no rounding; for example, X = 3 gives 60 + 0.8 = 60.8, and X =
    /// 1 gives 0.
    /// </summary>
    public static float LoverLevelToExp(int X)
    {
        return (X - 1f) * X * 10f + Mathf.Pow(X - 1f, 3) * 0.1f;
    }
    /// <summary>
    /// Moves each matching mail from NewMails to the front of OldMails and ignores unknown ids; the
    /// ids are handled in order, so the last one moved ends up first.
    /// </summary>
    public void RemoveMails(string[] ids)
    {
        foreach (string id in ids)
        {
            var m = NewMails.FindFirstOptional(x => x.UniqueId == id);
            if (m != null)
            {
                NewMails.Remove(m);
                OldMails.Insert(0, m);
            }
        }
    }

    /// <summary>
    /// Reads MaxDeckCost of the character at that array index.
    /// </summary>
    public int GetClanCost(int trinaryIndex)
    {
        return GetCharacterObjects()[trinaryIndex].MaxDeckCost;
    }

    public Belririx.Masterdata.Scenario.Timezone GetTimeSlotStatus() {
        return localUserOperate.data.TimeSlotIndex;
    }

    public Entity.Option GetOptionData(){
        return this.optionOperate.option;
    }
    public void SaveOptionData()
    {
        this.optionOperate.SaveState();
    }

    /// <summary>
    /// Updates the in-memory progress map only; this setter does not call SaveState.
    /// </summary>
    public void SetScenarioSelectionProgress( string tag, float value )
    {
        this.localUserOperate.data.ScenarioSelectionProgress[tag] = value;
    }

    /// <summary>
    /// Returns 0 for a tag that was never set.
    /// </summary>
    public float ScenarioSelectionProgress(string tag)
    {
        if(ScenarioSelectionExistCheck(tag)){
            return this.localUserOperate.data.ScenarioSelectionProgress[tag];
        }else{
            return 0f;
        }
    }

    public bool ScenarioSelectionExistCheck(string tag){
        return this.localUserOperate.data.ScenarioSelectionProgress.ContainsKey(tag);
    }

    /// <summary>
    /// Appends without a duplicate check and saves; ReplaceTutorialFlags only tests membership, so
    /// repeats do not change its result.
    /// </summary>
    public void AddTutirialShown(string prefab){
        this.localUserOperate.data.TutorialShown.Add(prefab);
        this.localUserOperate.SaveState();
    }
    /// <summary>
    /// Saves the new selection, then recomputes the current chapter from the newly selected
    /// character.
    /// </summary>
    public void SetCurrentTrinary(int index)
    {
        this.localUserOperate.data.SelectedTrinaryIndex = index;
        this.localUserOperate.SaveState();
        this.SetCurrentChapter();
    }
    /// <summary>
    /// A negative stored index is clamped to 0 in memory; there is no upper clamp here.
    /// </summary>
    public int GetCurrentTrinaryIndex()
    {
        if ( this.localUserOperate.data.SelectedTrinaryIndex < 0 ) {
            this.localUserOperate.data.SelectedTrinaryIndex = 0;
        }
        return this.localUserOperate.data.SelectedTrinaryIndex;
    }
    public void SetBoostTrinaryIndex(int index)
    {
        this.boostTrinaryIndex = index;
    }
    public int GetBoostTrinaryIndex()
    {
        return this.boostTrinaryIndex;
    }

    /// <summary>
    /// 時間インデックスを設定する
    /// うすくらがり等にいくと参照するやつ
    /// </summary>
    public void SetTimeSlotStatus(Belririx.Masterdata.Scenario.Timezone kind){
        this.localUserOperate.data.TimeSlotIndex = kind;
        this.localUserOperate.SaveState();
    }

    public bool GetAssent()
    {
        return this.localUserOperate.data.isAssent;
    }

    /// <summary>
    /// Sets the flag without calling SaveState.
    /// </summary>
    public void SetAssent()
    {
        this.localUserOperate.data.isAssent = true;
    }

    public Dictionary<int,List<int>> AcquiredClanList
    {
        set { this.localUserOperate.SetAcquiredClanList(value); }
        get { return this.localUserOperate.GetAcquiredClanList(); }
    }

    /// <summary>
    /// Creates an empty list the first time a stage is asked for, keyed by the stage id's string
    /// form. The returned list is the stored object, so adding to it changes the saved data.
    /// </summary>
    public List<int> GetAcquiredBattleRewardList(TaggedInt32<Belririx.Masterdata.Battle.StageTag> stageId)
    {
        if (!this.AcquiredBattleRewardList.ContainsKey(stageId.ToString()))
        {
            this.AcquiredBattleRewardList.Add(stageId.ToString(), new List<int>() );
        }
        return this.AcquiredBattleRewardList[stageId.ToString()];
    }

    public Dictionary<string, List<int>> AcquiredBattleRewardList
    {
        set { this.localUserOperate.data.AcquiredBattleRewardList = value; }
        get { return this.localUserOperate.data.AcquiredBattleRewardList; }
    }

    public void SaveLocalUserOperate()
    {
        // Copies the auth DeviceId into PlayerUniqId only when it is set, then saves.
        if(Api.Net.Requests.AuthOperate().auth.DeviceId != null)
            this.localUserOperate.data.PlayerUniqId = Api.Net.Requests.AuthOperate().auth.DeviceId;

        this.localUserOperate.SaveState();
    }

    public void ResetLocalUserOperate( )
    {
        this.localUserOperate.Clear();
    }

    public void SetisTimeSlotAnimation( bool isAnimation ){
        this.isTimeSlotAnimation = isAnimation;
    }

    public bool GetisTimeSlotAnimation( ){
        return this.isTimeSlotAnimation;
    }

    /// <summary>
    /// A positive chapter is stored and saved. Otherwise the chapter is taken from the current
    /// character, with 0 mapped to 1, and passed back in; for example, passing 0 while the current
    /// character is at chapter 3 stores 3.
    /// </summary>
    public void SetCurrentChapter( int currentChapter )
    {
        if (currentChapter > 0) {
            this.localUserOperate.data.CurrentChapter = currentChapter;
            this.localUserOperate.SaveState();
        } else {
            var chapter = CurrentTrinaryChapter();
            if (chapter == 0) chapter = 1;
            this.SetCurrentChapter( chapter );
        }
    }

    /// <summary>
    /// Returns 1 before characters arrive; index −1 means the current selection, and a chapter id
    /// of 0 maps to index + 1, so index 2 becomes chapter 3.
    /// </summary>
    public int CurrentTrinaryChapter(int index = -1)
    {
        if (this.characters == null) {
            return 1;
        }
        if (index == -1) index = this.GetCurrentTrinaryIndex();
        var chapter = this.characters[index].Chapter.Id.Get();
        if (chapter == 0) chapter = index+1;

        return chapter;
    }

    /// <summary>
    /// A character counts as enabled when its chapter is at or beyond the stored current chapter.
    /// </summary>
    public bool IsEnableTrinary(int index){
        return CurrentTrinaryChapter(index) >= GetCurrentChapter();
    }

    public int GetCurrentChapter(){
        return this.localUserOperate.data.CurrentChapter;
    }

    public void SetFirstPerson(string firstPerson)
    {
        this.localUserOperate.data.firstPerson = firstPerson;
        this.localUserOperate.SaveState();
    }

    public string GetFirstPerson()
    {
        return this.localUserOperate.data.firstPerson;
    }

    public void SetIsSleep(bool status){
        this.localUserOperate.data.isSleep = status;
        this.localUserOperate.SaveState();
    }

    public bool GetIsSleep(){
        return this.localUserOperate.data.isSleep;
    }
    public List<string> TutorialShown { get { return this.localUserOperate.data.TutorialShown;} }

    public int TutorialProgress { get { return this.localUserOperate.data.TutorialProgress; } }

    public void SetTutorialProgress(int progress){
        this.localUserOperate.data.TutorialProgress = progress;
        this.localUserOperate.SaveState();
    }

    public bool GetIsTutorialGacha()
    {
        return this.tutorialGacha;
    }

    public void SetIsTutorialGacha(bool sts)
    {
        this.tutorialGacha = sts;
    }

    /// <summary>
    /// ユーザデータを保存する
    /// 削除前でも 解除後でもつかう
    /// </summary>
    /// <returns>The user data to string.</returns>
    public string SaveUserDataToString()
    {
        // Stamps the backup time into the data so it is part of the serialized string.
        localUserOperate.data.BackupDate = System.DateTime.Now.ToString( "yyyy/MM/dd HH:mm:ss" );
        return this.localUserOperate.SaveToString();
    }

    public void LoadFromString(string srcdata)
    {
        this.localUserOperate.LoadFromString( srcdata );
    }

    /// <summary>
    /// Stores the selected character's chapter through the int overload, where a non-positive id
    /// falls back to a derived value. Any exception, such as characters not yet loaded, is caught
    /// and only logged.
    /// </summary>
    public void SetCurrentChapter()
    {
        try {
            var characterObject = this.GetCurrentCharacterObject();
            if(characterObject != null){
                if(characterObject.Chapter != null){
                    SetCurrentChapter( characterObject.Chapter.Id.Get() );
                }
            }
        }catch{
            Debug.LogWarning("SetCurrentChapterに失敗しました");
        }
    }

    public int GokigenCount { get; set; }

    private bool initialized = false;

    /// <summary>
    /// The initialized flag makes repeat calls return at once, so the resets below happen a single
    /// time.
    /// </summary>
    public void Initialize()
    {
        if(initialized){
            return;
        }
        initialized = true;

        UnityEngine.Input.multiTouchEnabled = false;

        this.RegisterJsonType();
        // String.Copy gives a separate string instance holding the scene name at startup.
        this.startupSceneName = System.String.Copy(GetCurrentSceneName());

        // Stored options and user data are loaded before the in-memory counters are reset; the
        // reset values are not written back.
        this.optionOperate.LoadState();
        this.localUserOperate.LoadState();

        this.physicalCount = 0;
        this.trinaryCount = 4;
        this.newPresent = true;

        this.gokigenPoint = 0;
        this.clanPoint = 0;
        this.freeJewel = 0;
        this.paidJewel = 0;
        this.clanMaxCount = 0;
        this.clanLimitCount = 0;
        this.clanJewel = 0;
        this.clanCount = 0;

        this.friendMax = 20;
        this.friendNum = 0;

        this.getClanIdList = new List<int>();
        this.gachaTicket = -1;
        this.tutorialGacha = true;
        this.boostTrinaryIndex = 0;

        // Passes a delegate rather than the flags object, so the flags are read through
        // LocalUserData whenever the delegate is invoked.
        Entity.MenuControlFlags.SetData (() => LocalUserData.data.MenuFlags);
    }

    /// <summary>
    /// 現在のシーンの名前を取得
    /// </summary>
    public static string GetCurrentSceneName()
    {
        return UnityEngine.SceneManagement.SceneManager.GetActiveScene().name;
    }
    public void setCurrentSceneName(Belririx.Masterdata.Scenario.SceneType scene)
    {
        currentScene = scene;
    }

    public Entity.LocalUserOperate LocalUserData
    {
        get {
            return this.localUserOperate;
        }
    }
    /// <summary>
    /// Sets the tutorial flag and saves it locally; onEnd goes only to the cloud backup, so with
    /// the value 7 it is not called here.
    /// </summary>
    public void SetTutorialFlag ( int val, Action onEnd = null ) {
        Entity.MenuControlFlags.Set (Entity.MenuControlFlags.Type.tutorial_flag, val);
        SaveLocalUserOperate ();
        // tutorial_flag が 7(終話へ) になった直後では、まだ終わっていないので、
        // クラウドにはバックアップしない。
        if (val != 7) {
            GameServer.Instance.BackupUserData (onEnd);
        }
   }

    /// <summary>
    /// Clears the battle-kind rewards recorded for a stage once per calendar day, tracked by a
    /// saved date per battle name. Mission and other kinds stay recorded, and stages without an
    /// entry are left alone.
    /// </summary>
    public void ResetDailyBattleReward(Belririx.Masterdata.Battle.Stage stage, Belririx.Masterdata.Battle.Battle battle)
    {
        bool isSave = false;

        DateTime today = DateTime.Today;
        string saveDateString = String.Empty;

        // Creates the per-battle reset data before GetRewardResetDate reads from it.
        this.localUserOperate.CreateDailyRewardResetData();


        if (this.AcquiredBattleRewardList.ContainsKey(stage.Id.ToString()))
        {
            string saveDateStr = this.localUserOperate.GetRewardResetDate(battle.Name);
            // This stored string is the default date, so today is saved as the baseline without
            // clearing anything.
            if (saveDateStr.ToString() == "1999/01/01 00:00:00")
            {
                isSave = true;
                saveDateString = today.ToString();
                Debuglogger.Log( "デフォルト日時のため、今日を保存してリセットはしない"  );
            }
            else if( IsEnableDailyRewardReset( today, DateTime.Parse(saveDateStr) ) )
            {
                //報酬獲得IDだけ詰める
                var tmpAcquiredReward = new List<int>();
                var tmpResetReward = new List<int>();
                // Takes the stored list, removes the key, filters out the battle-kind ids and adds
                // the same list back under the key.
                tmpAcquiredReward = Instance.GetAcquiredBattleRewardList(stage.Id);
                Instance.AcquiredBattleRewardList.Remove(stage.Id.ToString());

                Debuglogger.Log( string.Format("----- 報酬リセット {0}:{1}-----",stage.Id,battle.Name ) );
                foreach (var rewardId in tmpAcquiredReward)
                {
                    // ミッションと体感者の報酬は日次でリセットしない
                    if (HosyuItem.GetKind(rewardId) == HosyuItem.Kind.Battle)
                    {
                        tmpResetReward.Add(rewardId);
                        // The date is saved only when at least one battle-kind reward was found;
                        // otherwise the old date stays and the stage is checked again next time.
                        isSave = true;
                    }
                }

                foreach (var rewardId in tmpResetReward)
                {
                    if (tmpAcquiredReward.Remove(rewardId))
                    {
                        Debuglogger.Log( string.Format("リセット報酬ID：{0}", HosyuItem.AcquireIdToId( rewardId ) ) );
                    }
                    else
                    {
                        Debuglogger.Log( "----- 報酬リセット 失敗-----" );
                    }
                }
                Debuglogger.Log( "----- 報酬リセット End-----" );


                Instance.AcquiredBattleRewardList.Add(stage.Id.ToString(), tmpAcquiredReward);
                saveDateString = today.ToString();
            }
            else
            {
                Debuglogger.Log( "すでにリセット済み"  );
            }
        }
        else
        {
            Debuglogger.Log( "まだ未クリアなのでリセットなし"  );
        }

        // Writes the new date and the changed reward list to storage together.
        if (isSave)
        {
            this.localUserOperate.SetDailyRewardResetDate(battle.Name, saveDateString);
            this.localUserOperate.SaveState();
        }
    }

    /// <summary>
    /// todayの日付とsaveの日付と比較して違う場合は報酬リセットする
    /// </summary>
    public bool IsEnableDailyRewardReset( DateTime today , DateTime save)
    {
        // Compares only year, month and day, so a save at 23:59 and a check at 00:00 the next day
        // allow a reset, while two times on the same day never do.
        if( today.Year == save.Year && today.Month == save.Month && today.Day == save.Day ){
            return false;
        }
        return true;
    }

}
