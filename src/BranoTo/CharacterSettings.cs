/*
 * Holds shared character configuration in a single lazily created object and fills it through the
 * Load coroutine. Load requests ten text assets one after another through AssetLoader. It parses
 * most of them into JSONObject fields, keeps two as raw strings and maps the last into a nested
 * dictionary with LitJson. After each request it polls until the callback has stored a value, so
 * each file is in place before the next request starts. Once every step has finished, done is set
 * and later calls to Load return at once.
 */
using Boomlagoon.JSON;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using LitJson;

namespace BranoTo
{
	/// <summary>
	/// キャラクター設定を一元管理するクラス
	/// </summary>
	public class CharacterSettings
	{
		/// <summary>
		/// キャラクターに付く素材プリセットの名前と、リソースファイルの対応を定義している
		/// </summary>
		public JSONObject balloon_colors;

		/// <summary>
		/// シナリオ再生時のカメラ位置を定義している
		/// </summary>
		public JSONObject camera;

		/// <summary>
		/// おまけシーンで利用する、breath,blink,ugokiのパラメータを定義している
		/// </summary>
		public JSONObject buc;

		/// <summary>
		/// 各表情で動くオブジェクトの名前を定義している
		/// </summary>
		public JSONObject face_table;

		/// <summary>
		/// おまけシーンで利用する、ものまねのパターンを定義している
		/// </summary>
		public JSONObject pose_table2;

		/// <summary>
		/// おまけシーンの読み返し画面で利用する、Yの限界値を定義している
		/// </summary>
		public JSONObject scroll_limits;

		/// <summary>
		/// 役名から台詞への変換テーブルを定義しているテキスト。
		/// </summary>
		public string VoiceWordData;

		/// <summary>
		/// 読み返しシーンの県名のパラメータを定義しているテキスト。
		/// </summary>
		public string Curanflavor;

		/// <summary>
		/// おまけシーン、リアルタイム談話 をループ再生している際のタイトルを定義している
		/// </summary>
		public JSONObject anime_titles;

		/// <summary>
		/// おまけシーン、シナリオ一覧で役名から名前に変換するテーブル
		/// </summary>
		public Dictionary<string, Dictionary<string, string>> name_alias = new Dictionary<string, Dictionary<string, string>>();
		/// <summary>
		/// Set only after the last file is stored, so a Load that starts before that point repeats
		/// every download.
		/// </summary>
		private bool done;

		/// <summary>
		/// Backing field for Instance; it is assigned only when still null, so every caller shares
		/// one object.
		/// </summary>
		static private CharacterSettings instance;

		/// <summary>
		/// 共通のキャラクター設定データを順に読み込む
		/// </summary>
		static public IEnumerator Load()
		{
			// Returns without any work once an earlier run has completed.
			if (Instance.done) { yield break; }

			yield return AssetLoader.DownloadOperation<TextAsset>("Characters/Common/balloon_colors", asset =>
			{
				if (asset == null)
				{
					BaseScene.GetBaseScene().ShowErrorDialog("データサーバーに接続できません。\n<size=20>(Datafile 01 failed.)</size>", 110);
				}
				Instance.balloon_colors = JSONObject.Parse(asset.text);
			});

			// Polls once per frame until the callback has stored the parsed object, so the next
			// download only begins once this one is in place.
			while (Instance.balloon_colors == null)
			{
				yield return null;
			}

			yield return AssetLoader.DownloadOperation<TextAsset>("Characters/Common/character_camera", asset =>
			{
				if (asset == null)
				{
					BaseScene.GetBaseScene().ShowErrorDialog("データサーバーに接続できません。\n<size=20>(Datafile 02 failed.)</size>", 111);
				}
				Instance.camera = JSONObject.Parse(asset.text);
			});

			while (Instance.camera == null)
			{
				yield return null;
			}

			yield return AssetLoader.DownloadOperation<TextAsset>("Characters/Common/character_buc", asset =>
			{
				if (asset == null)
				{
					BaseScene.GetBaseScene().ShowErrorDialog("データサーバーに接続できません。\n<size=20>(Datafile 03 failed.)</size>", 112);
				}
				Instance.buc = JSONObject.Parse(asset.text);
			});

			while (Instance.buc == null)
			{
				yield return null;
			}

			yield return AssetLoader.DownloadOperation<TextAsset>("Characters/Common/face_table", asset =>
			{
				if (asset == null)
				{
					BaseScene.GetBaseScene().ShowErrorDialog("データサーバーに接続できません。\n<size=20>(Datafile 04 failed.)</size>", 113);
				}
				Instance.face_table = JSONObject.Parse(asset.text);
			});

			while (Instance.face_table == null)
			{
				yield return null;
			}

			yield return AssetLoader.DownloadOperation<TextAsset>("Characters/Common/pose_table2", asset =>
			{
				if (asset == null)
				{
					BaseScene.GetBaseScene().ShowErrorDialog("データサーバーに接続できません。\n<size=20>(Datafile 05 failed.)</size>", 114);
				}
				Instance.pose_table2 = JSONObject.Parse(asset.text);
			});

			while (Instance.pose_table2 == null)
			{
				yield return null;
			}

			yield return AssetLoader.DownloadOperation<TextAsset>("Characters/Common/scroll_limits", asset =>
			{
				if (asset == null)
				{
					BaseScene.GetBaseScene().ShowErrorDialog("データサーバーに接続できません。\n<size=20>(Datafile 06 failed.)</size>", 115);
				}
				Instance.scroll_limits = JSONObject.Parse(asset.text);
			});

			while (Instance.scroll_limits == null)
			{
				yield return null;
			}
			yield return AssetLoader.DownloadOperation<TextAsset>("Characters/Common/voiceworddata", asset =>
			{
				if (asset == null)
				{
					BaseScene.GetBaseScene().ShowErrorDialog("データサーバーに接続できません。\n<size=20>(Datafile 07 failed.)</size>", 116);
				}
				// Kept as raw text rather than parsed, so the wait below checks the string itself
				// for null.
				Instance.VoiceWordData = asset.text;
			});

			while (Instance.VoiceWordData == null)
			{
				yield return null;
			}

			yield return AssetLoader.DownloadOperation<TextAsset>("Characters/Common/curanflavor", asset =>
			{
				if (asset == null)
				{
					BaseScene.GetBaseScene().ShowErrorDialog("データサーバーに接続できません。\n<size=20>(Datafile 08 failed.)</size>", 117);
				}
				Instance.Curanflavor = asset.text;
			});

			while (Instance.Curanflavor == null)
			{
				yield return null;
			}

			//おまけシーン用タイトルデータを読み込み
			yield return AssetLoader.DownloadOperation<TextAsset>("Characters/Common/anime_titles", asset =>
			{
				if (asset == null)
				{
					BaseScene.GetBaseScene().ShowErrorDialog("データサーバーに接続できません。\n<size=20>(Datafile 09 failed.)</size>", 120);
				}
				Instance.anime_titles = JSONObject.Parse(asset.text);
			});

			while (Instance.anime_titles == null)
			{
				yield return null;
			}
			// name_alias starts as an empty dictionary rather than null, so a null check cannot
			// show when it has loaded; this local flag, set inside the callback, is the wait
			// condition instead.
			bool aliasLoaded = false;
			yield return AssetLoader.DownloadOperation<TextAsset>("Characters/Common/name_alias", asset =>
			{
				if (asset == null)
				{
					BaseScene.GetBaseScene().ShowErrorDialog("データサーバーに接続できません。\n<size=20>(Datafile 10 failed.)</size>", 121);
				}
				// LitJson maps the text into outer keys that each hold an inner string-to-string
				// table, replacing the empty dictionary created with the object.
				Instance.name_alias = JsonMapper.ToObject<Dictionary<string, Dictionary<string, string>>>(asset.text);
				aliasLoaded = true;


			});
			while (!aliasLoaded)
			{
				yield return null;
			}


			// Marks completion only after all ten steps, which lets the early return at the top of
			// Load take effect.
			Instance.done = true;
		}

		/// <summary>
		/// Creates the shared object on first read; Load writes its downloaded data into this same
		/// object.
		/// </summary>
		public static CharacterSettings Instance
		{
			get
			{
				if (instance == null)
				{
					instance = new CharacterSettings();
				}
				return instance;
			}
		}
	}
}
