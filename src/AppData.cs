/*
 * Keeps global battle mode flags and offers date helpers for the end of a month and the end of a
 * week.
 */
using System;
using UnityEngine;

public class AppData
{
	//　バトルのハイスピードモード（fastForwardMode）
	public static bool isHighSpeedMode = false;

	//バトルの自動モード（autoMode）
	public static bool isBattleAutoMode = false;

	//------------------　月末取得
	public static DateTime GetEndOfTheMonth(int year, int month){
		return new DateTime (year, month, DateTime.DaysInMonth (year, month));
	}
	/// <summary>
	/// Moves forward to the coming Sunday: a Wednesday (DayOfWeek 3) gains 7 - 3 = 4 days, while a
	/// Sunday stays unchanged.
	/// </summary>
	public static DateTime GetWeekEnd(DateTime date){
		var endOfWeek = date.AddDays ( date.DayOfWeek == DayOfWeek.Sunday ? 0 : 7 - (int)date.DayOfWeek);
		return endOfWeek;
	}
}
