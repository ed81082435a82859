using Boomlagoon.JSON;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

namespace BranoTo
{
	// JSONコマンド生成ユーティリティ。
	public class ScriptCommand
	{
		// JSONコマンドを生成する
		// @param commandName	コマンド名
		// @param args			コマンドに必要な配列
		// 				JSONのバージョン0.9系だとダブルクォーテーション囲みで問題があったので回避
		// 				JSONに	"command" : "addMessage" を渡す場合、
		// 				"command\":\"addMessage
		// 				とエスケープして渡すか、下記のようにもできる
		// 				"command" : addMessage
		// @return				生成されたJSONコマンド
		public static JSONObject Create( string commandName, Dictionary<string, JSONValue> args )
		{
			JSONObject newcommand = new JSONObject();
			// The name is stored under "com", the key GetCommandName reads back.
			newcommand.Add( "com", commandName );
			// Null args give a command that holds only the name.
			if( args != null )
			{
				foreach( var arg in args )
				{
					newcommand.Add( arg.Key, arg.Value );
				}
			}

			return newcommand;
		}

		// JSONコマンドを生成する[引数なし]
		// @param commandName	コマンド名
		// @return				生成されたJSONコマンド
		public static JSONObject Create( string commandName )
		{
			return Create( commandName, null );
		}

		// JSONコマンドからコマンド名を取り出す
		public static string GetCommandName( JSONObject command )
		{
			return command.GetString( "com" );
		}
	};
}
