/*
 * Holds fixed game data shared across screens: character identifiers with their display names,
 * trinary count limits tied to chapters, and a lookup from candy enum values to texture file
 * names.
 */
using System;
using UnityEngine;
using Entity;

public class AppConst
{
    //---------------------　定数
    public enum eCharacterId
    {
        なし = 0,
        つばめ,
        あやみ,
        ガブリエラ,
        みやび,
        かぐら,
    }

    public const int TRYNARY_INCREASE_CHAPTAR = 36;

    public static int CHAPTAR_35_TRYNARY_MAX_COUNT = 4;
    public static int CHAPTAR_36_TRYNARY_MAX_COUNT = 5;
    public static int TRYNARY_MAX_COUNT = 6;

    /// <summary>
    /// Indexed by the integer value of eCharacterId, so entry 0 pairs with the first enum member
    /// and the order must stay in step with the enum.
    /// </summary>
    public static string[] CHARACTER_NAME = new string[]{
        "Annonimus",
        "Tsubame",
        "Ayami",
        "Gabriella",
        "Miyabi",
        "Kagura"
    };

    public string GetCharacterName(int character_id)
    {
        return CHARACTER_NAME [character_id];
    }

    //------------------------　ガチャ情報
    //NOTE　CandyTypeに対応
    private static string[] candyTextureFileName = new string[]{
                string.Empty,
                "kokoroCandy_ki_small",
                "kokoroCandy_do_small",
                "kokoroCandy_ai_small",
                "kokoroCandy_raku_small",
                "kokoroCandy_ki_big",
                "kokoroCandy_do_big",
                "kokoroCandy_ai_big",
                "kokoroCandy_raku_big",
    };
    /// <summary>
    /// Casts the enum to int and uses it as the array index, so a value past the last entry throws
    /// IndexOutOfRangeException.
    /// </summary>
    public static string GetCandyTextureName(Belririx.Masterdata.Candy.CandyEnum candy)
    {
        return candyTextureFileName[(int)candy];
    }

    public const String REWARD_RESET_DEFAULT_DATE = "1999/01/01 00:00:00";
}
