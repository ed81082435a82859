/*
 * Holds the battle's fixed dialogue as public static tables, with no methods of its own. Each
 * table is built once by its static initializer the first time BattleSerif is touched. Every array
 * stays public and writable, so a change made through any reference is seen by all later readers.
 * Many strings carry an embedded newline that splits the line into two rows. The only nested type,
 * EnemySerif, pairs a tag with two strings for the enemy table.
 */
using System.Runtime.Serialization.Formatters.Binary;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using Shand;
using belririx;

// Serif (Text Data)
public class BattleSerif
{
    /// <summary>
    /// The declared length 54 must equal the number of initializers or the compiler rejects the
    /// array, so adding or removing an entry means changing this number too. Entries come in runs
    /// of six sharing one Id, from 5 up to 13. Within each run Lank 0, 1 and 2 each appear twice,
    /// and every entry uses Speed 100 and Value 1.0. FullbokkoSerif is a class, so each element is
    /// a shared reference, not a copy.
    /// </summary>
    public static FullbokkoSerif[] FullbokkoSerifList = new FullbokkoSerif[54]{
		new FullbokkoSerif(){
			// Object initializer syntax sets these public fields after the parameterless
			// constructor runs, so any field left out keeps its default of 0 or null.
			Id = 5,
			Lank = 0,
			Serif = "大丈夫だって！",
			Speed = 100,
			Value = 1.0f,
		},
		new FullbokkoSerif(){
			Id = 5,
			Lank = 0,
			Serif = "気にしすぎだよ！",
			Speed = 100,
			Value = 1.0f,
		},
		new FullbokkoSerif(){
			Id = 5,
			Lank = 2,
			Serif = "気楽にいこう？",
			Speed = 100,
			Value = 1.0f,
		},
		new FullbokkoSerif(){
			Id = 5,
			Lank = 1,
			Serif = "みんながついてる！",
			Speed = 100,
			Value = 1.0f,
		},
		new FullbokkoSerif(){
			Id = 5,
			Lank = 2,
			Serif = "助け合おうよ",
			Speed = 100,
			Value = 1.0f,
		},
		new FullbokkoSerif(){
			Id = 5,
			Lank = 1,
			Serif = "へっちゃらだって～",
			Speed = 100,
			Value = 1.0f,
		},
		new FullbokkoSerif(){
			Id = 6,
			Lank = 2,
			Serif = "問題ないっス",
			Speed = 100,
			Value = 1.0f,
		},
		new FullbokkoSerif(){
			Id = 6,
			Lank = 0,
			Serif = "楽しんでいこう？",
			Speed = 100,
			Value = 1.0f,
		},
		new FullbokkoSerif(){
			Id = 6,
			Lank = 2,
			Serif = "気張りなさい！",
			Speed = 100,
			Value = 1.0f,
		},
		new FullbokkoSerif(){
			Id = 6,
			Lank = 0,
			Serif = "シャキッとする！",
			Speed = 100,
			Value = 1.0f,
		},
		new FullbokkoSerif(){
			Id = 6,
			Lank = 1,
			Serif = "まだまだだね",
			Speed = 100,
			Value = 1.0f,
		},
		new FullbokkoSerif(){
			Id = 6,
			Lank = 1,
			Serif = "そんなんじゃダメよ",
			Speed = 100,
			Value = 1.0f,
		},
		new FullbokkoSerif(){
			Id = 7,
			Lank = 0,
			Serif = "無理は禁物だぜ",
			Speed = 100,
			Value = 1.0f,
		},
		new FullbokkoSerif(){
			Id = 7,
			Lank = 2,
			Serif = "俺がついてるよ",
			Speed = 100,
			Value = 1.0f,
		},
		new FullbokkoSerif(){
			Id = 7,
			Lank = 2,
			Serif = "それがどうした！",
			Speed = 100,
			Value = 1.0f,
		},
		new FullbokkoSerif(){
			Id = 7,
			Lank = 1,
			Serif = "頭なでなでしよか？",
			Speed = 100,
			Value = 1.0f,
		},
		new FullbokkoSerif(){
			Id = 7,
			Lank = 1,
			Serif = "悩むのは良いことよ",
			Speed = 100,
			Value = 1.0f,
		},
		new FullbokkoSerif(){
			Id = 7,
			Lank = 0,
			Serif = "一緒に考えよ？",
			Speed = 100,
			Value = 1.0f,
		},
		new FullbokkoSerif(){
			Id = 8,
			Lank = 2,
			Serif = "私もがんばるから！",
			Speed = 100,
			Value = 1.0f,
		},
		new FullbokkoSerif(){
			Id = 8,
			Lank = 2,
			Serif = "遊んで忘れようー",
			Speed = 100,
			Value = 1.0f,
		},
		new FullbokkoSerif(){
			Id = 8,
			Lank = 0,
			Serif = "リラックスしようぜ",
			Speed = 100,
			Value = 1.0f,
		},
		new FullbokkoSerif(){
			Id = 8,
			Lank = 0,
			Serif = "どうってことないさ",
			Speed = 100,
			Value = 1.0f,
		},
		new FullbokkoSerif(){
			Id = 8,
			Lank = 1,
			Serif = "気にしすぎｘ２",
			Speed = 100,
			Value = 1.0f,
		},
		new FullbokkoSerif(){
			Id = 8,
			Lank = 1,
			Serif = "私も…同じことある",
			Speed = 100,
			Value = 1.0f,
		},
		new FullbokkoSerif(){
			Id = 9,
			Lank = 2,
			Serif = "パーっとやろう！",
			Speed = 100,
			Value = 1.0f,
		},
		new FullbokkoSerif(){
			Id = 9,
			Lank = 2,
			Serif = "楽しまなきゃね",
			Speed = 100,
			Value = 1.0f,
		},
		new FullbokkoSerif(){
			Id = 9,
			Lank = 0,
			Serif = "いい加減にしろ！",
			Speed = 100,
			Value = 1.0f,
		},
		new FullbokkoSerif(){
			Id = 9,
			Lank = 1,
			Serif = "考えすぎなんだよ！",
			Speed = 100,
			Value = 1.0f,
		},
		new FullbokkoSerif(){
			Id = 9,
			Lank = 1,
			Serif = "いいこ、いいこ",
			Speed = 100,
			Value = 1.0f,
		},
		new FullbokkoSerif(){
			Id = 9,
			Lank = 0,
			Serif = "全部話してみなよ？",
			Speed = 100,
			Value = 1.0f,
		},
		new FullbokkoSerif(){
			Id = 10,
			Lank = 0,
			Serif = "アゲていこうぜー",
			Speed = 100,
			Value = 1.0f,
		},
		new FullbokkoSerif(){
			Id = 10,
			Lank = 2,
			Serif = "考えてもしゃーない",
			Speed = 100,
			Value = 1.0f,
		},
		new FullbokkoSerif(){
			Id = 10,
			Lank = 2,
			Serif = "みんな心配してるよ",
			Speed = 100,
			Value = 1.0f,
		},
		new FullbokkoSerif(){
			Id = 10,
			Lank = 0,
			Serif = "クヨクヨしすぎ",
			Speed = 100,
			Value = 1.0f,
		},
		new FullbokkoSerif(){
			Id = 10,
			Lank = 1,
			Serif = "悩んでどうなるん？",
			Speed = 100,
			Value = 1.0f,
		},
		new FullbokkoSerif(){
			Id = 10,
			Lank = 1,
			Serif = "よしよし",
			Speed = 100,
			Value = 1.0f,
		},
		new FullbokkoSerif(){
			Id = 11,
			Lank = 0,
			Serif = "ノープロブレム！",
			Speed = 100,
			Value = 1.0f,
		},
		new FullbokkoSerif(){
			Id = 11,
			Lank = 0,
			Serif = "私も悲しい",
			Speed = 100,
			Value = 1.0f,
		},
		new FullbokkoSerif(){
			Id = 11,
			Lank = 2,
			Serif = "もうやだー",
			Speed = 100,
			Value = 1.0f,
		},
		new FullbokkoSerif(){
			Id = 11,
			Lank = 1,
			Serif = "シャンとしんさい！",
			Speed = 100,
			Value = 1.0f,
		},
		new FullbokkoSerif(){
			Id = 11,
			Lank = 2,
			Serif = "もうマヂムリ…",
			Speed = 100,
			Value = 1.0f,
		},
		new FullbokkoSerif(){
			Id = 11,
			Lank = 1,
			Serif = "ストレス発散しよ？",
			Speed = 100,
			Value = 1.0f,
		},
		new FullbokkoSerif(){
			Id = 12,
			Lank = 2,
			Serif = "悩みすぎイクナイ！",
			Speed = 100,
			Value = 1.0f,
		},
		new FullbokkoSerif(){
			Id = 12,
			Lank = 0,
			Serif = "気にしぃだなぁ",
			Speed = 100,
			Value = 1.0f,
		},
		new FullbokkoSerif(){
			Id = 12,
			Lank = 2,
			Serif = "ウケルｗｗ",
			Speed = 100,
			Value = 1.0f,
		},
		new FullbokkoSerif(){
			Id = 12,
			Lank = 0,
			Serif = "元気だそうよー",
			Speed = 100,
			Value = 1.0f,
		},
		new FullbokkoSerif(){
			Id = 12,
			Lank = 1,
			Serif = "辛くなんてないよ",
			Speed = 100,
			Value = 1.0f,
		},
		new FullbokkoSerif(){
			Id = 12,
			Lank = 1,
			Serif = "みんないるじゃん？",
			Speed = 100,
			Value = 1.0f,
		},
		new FullbokkoSerif(){
			Id = 13,
			Lank = 2,
			Serif = "相談相手になるぜ？",
			Speed = 100,
			Value = 1.0f,
		},
		new FullbokkoSerif(){
			Id = 13,
			Lank = 0,
			Serif = "メソメソすんなって",
			Speed = 100,
			Value = 1.0f,
		},
		new FullbokkoSerif(){
			Id = 13,
			Lank = 2,
			Serif = "そんな時はカラオケ",
			Speed = 100,
			Value = 1.0f,
		},
		new FullbokkoSerif(){
			Id = 13,
			Lank = 0,
			Serif = "遊んで忘れよう～",
			Speed = 100,
			Value = 1.0f,
		},
		new FullbokkoSerif(){
			Id = 13,
			Lank = 1,
			Serif = "怖がらないで",
			Speed = 100,
			Value = 1.0f,
		},
		new FullbokkoSerif(){
			Id = 13,
			Lank = 1,
			Serif = "あたしがいるよ！",
			Speed = 100,
			Value = 1.0f,
		},
	};
	
	/// <summary>
	/// Four entries at indexes 0 to 3, each split into two rows by its embedded newline.
	/// </summary>
	public static string[] Arrive = new string[] { // Arrive 到着台詞
		"お母さんのこと\n心配じゃないの？",
		"心配だよ！\nだから悩んでるの！",
		"ひどい娘ね。\n自分のことばっかり",
		"そんなこと…\nないもん…！"
	};

	/// <summary>
	/// Four entries like Arrive, but entry 1 has no newline and so fills a single row.
	/// </summary>
	public static string[] Dead = new string[] { // Dead 死亡時台詞
		"心配している\nフリかしら？",
		"違うもん…！",
		"これだけ言っても\n行くんだ…",
		"行かなきゃいけない\n理由があるの！"
	};
	
	/// <summary>
	/// Five entries at indexes 0 to 4; entry 1 has no newline.
	/// </summary>
	public static string[] KizunaAttack = new string[] { // KizunaAttack 絆技
		"大丈夫！\n私を信じて！！",
		"私がついてるよ！",
		"そんなわけ\nないでしょ！",
		"止まってたら\n何も変わらない！",
		"大丈夫\nゆっくり進も？"
	};

	/// <summary>
	/// Only two entries, so any index past 1 throws IndexOutOfRangeException.
	/// </summary>
	public static string[] KizunaAttackBoss = new string[] { // KizunaAttack ボスとの絆技台詞
		"私のこと嫌いなの？",
		"みんな\nわかってくれない！",
	};

	/// <summary>
	/// A rectangular array of 16 rows and 4 columns, read as PC_serif[row, column], so GetLength(0)
	/// gives 16 and GetLength(1) gives 4. C# requires every row to hold exactly four strings, and a
	/// row with more or fewer fails to compile.
	/// </summary>
	public static string[,] PC_serif = new string[,] { // serif
		{"怖くても\n負けたりしない！", "もっとみんなのこと\n信じてよ！！"   , "そんなことない。\nきっと楽しいよ", "みんな一緒だから\n大丈夫だよ！"},
		{"ちょっとくらい\n怖くても頑張れるよ！"  , "決め付けないで！\n怖くなんてない！" , "寮の周りは安全だよ", "少しずつ知っていけば\nいいんだよ"},
		{"みんなで\n不安を吹っ飛ばせ～！"     , "みんな\n大変でも頑張ってるし" , "正直、帰りたいって、\nよく思うよ", "みんなで過ごせば\n絶対楽しいよ！"},
		{"自由気ままに\n暮らせるよ！"       , "もういい大人\nじゃない！"       , "不安なのは\nわかるけど…", "同じ日本の中だし\n大丈夫よ"},
		{"寂しいよ。\nけど、自分で決めたの！", "甘えたこと\n言わないでよ！"       , "わかるよ…でも、\nそれじゃダメなの", "もっと新しいこと\n探してみようよ"},
		{"私たちと一緒じゃ…\nダメ？"         , "仲良しごっこ\nなんかじゃない！"     , "みんなのこと\nもっと信じようよ", "そんな寂しいこと\n思ってない！"},
		{"やってみなきゃ\n分からないよ"      , "いまだけじゃない！\nもっと楽しくするの！" , "そうだね。でも、\n大切なことだと思う", "そうかもしれないね。\nでもそれは悪いこと？"},
		{"楽しい事\n一杯できるよ！"        , "意味なんて関係ない！\n一緒にいたいの！"  , "そんな悲しいこと\n言わないで！", "みんなとだと楽しい。\n意味なんてそれで十分"},
		{"辛いときもあるよ…。\nでも乗り越えなきゃ！", "そろそろ\n独り立ちしないと！"     , "辛いことから\n逃げたくない…", "辛いのなんて\nいまだけだよ"},
		{"みんなだって家族だよ！"          , "もう親離れしないと！"             , "親元を離れるのは\n辛いよね…", "みんなと離れて\n平気なの？"},
		{"寂しいなら\n一緒にいようよ！"      , "誰だって寂しくて…\n大変でも頑張ってる！"  , "不安だろうけどいまは\n楽しい事考えよう？", "わたしはでも、\nみんなと離れたくない"},
		{"少しずつでも自分の\n世界を広げてみたい！", "嫌なことから逃げて\nいるだけじゃない！"     , "わかるよ。お父さんと\n離れたくなんてない…", "逃げてたら\n前に進めない！"},
		{"大丈夫。それは\nわたしが保証するよ！"  , "いまだって\nすごく楽しいよ！"       , "それだけじゃないかも\nでも負けたくない", "みんなといれば\n楽しいよ！"},
		{"みんなと一緒なら\nきっと頑張れるよ"     , "絶対大丈夫！\nきっと何とかなるよ！"     , "辛くても悲しくても\n一緒に頑張ろうよ", "そう。難しく考える\n必要なんてないの"},
		{"楽しいこと、\nもっともっと探そう"      , "ちょっとじゃない！\nすっごく楽しいんだから！" , "楽しい思い出を\nたくさん作りたいね", "みんなといれば\n絶対楽しいよ！"},
		{"お父さんなら\nわかってくれる！"     , "お父さんを理由にして\n逃げてない？"      , "心配させちゃうと思う\nでも…！", "離れてたって\n大切な家族だよ！"},
    };

    /// <summary>
    /// Value type, so copying an element out of EN_serif into a local copies the struct, and
    /// assigning to that copy's fields leaves the array unchanged. Inside this struct the name
    /// FullbokkoSerif means the string field below, not the FullbokkoSerif class.
    /// </summary>
    public struct EnemySerif
    {
        /// <summary>
        /// Runs from 0 to 4 in EN_serif.
        /// </summary>
        public int Tag;
        public string Serif;
        public string FullbokkoSerif;
        
        /// <summary>
        /// Arguments map in order to Tag, Serif and FullbokkoSerif.
        /// </summary>
        public EnemySerif(int tag, string s1, string s2){ Tag = tag; Serif = s1; FullbokkoSerif = s2; }
    }
    /// <summary>
    /// Sixteen entries, the same count as PC_serif's rows. Tag 0 has four entries and tags 1 to 4
    /// have three each, and all sixteen carry the same two strings. Because the elements are
    /// structs, EN_serif[i].Tag = x writes into the array itself.
    /// </summary>
    public static EnemySerif[] EN_serif = new EnemySerif[] { // 敵キャラのセリフ
        new EnemySerif(0, "そうやって\nみんな敵になるんだ！", "こないで！\n放っておいて！"),
        new EnemySerif(0, "そうやって\nみんな敵になるんだ！", "こないで！\n放っておいて！"),
        new EnemySerif(0, "そうやって\nみんな敵になるんだ！", "こないで！\n放っておいて！"),
        new EnemySerif(0, "そうやって\nみんな敵になるんだ！", "こないで！\n放っておいて！"),
        new EnemySerif(1, "そうやって\nみんな敵になるんだ！", "こないで！\n放っておいて！"),
        new EnemySerif(1, "そうやって\nみんな敵になるんだ！", "こないで！\n放っておいて！"),
        new EnemySerif(1, "そうやって\nみんな敵になるんだ！", "こないで！\n放っておいて！"),
        new EnemySerif(2, "そうやって\nみんな敵になるんだ！", "こないで！\n放っておいて！"),
        new EnemySerif(2, "そうやって\nみんな敵になるんだ！", "こないで！\n放っておいて！"),
        new EnemySerif(2, "そうやって\nみんな敵になるんだ！", "こないで！\n放っておいて！"),
        new EnemySerif(3, "そうやって\nみんな敵になるんだ！", "こないで！\n放っておいて！"),
        new EnemySerif(3, "そうやって\nみんな敵になるんだ！", "こないで！\n放っておいて！"),
        new EnemySerif(3, "そうやって\nみんな敵になるんだ！", "こないで！\n放っておいて！"),
        new EnemySerif(4, "そうやって\nみんな敵になるんだ！", "こないで！\n放っておいて！"),
        new EnemySerif(4, "そうやって\nみんな敵になるんだ！", "こないで！\n放っておいて！"),
        new EnemySerif(4, "そうやって\nみんな敵になるんだ！", "こないで！\n放っておいて！"),
    };
}
