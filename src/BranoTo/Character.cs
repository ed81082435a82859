/*
 * Central holder for on-screen casts and their loaded assets, which delegates each scenario action
 * to a command object. castDicAll and positionCommand are passed into the load, show, text,
 * animation and walk commands, so all of them read and change the same cast state. Update must be
 * called each frame to drive text display and walking. Removal destroys scene objects through a
 * caller-supplied callback and decrements per-asset reference counts in modelDic, animDic and
 * blendShapeDic. CollisionCheck maps a screen point to a touched character by raycast.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Boomlagoon.JSON;
using Entity;
using Shand;
using UnityEngine;
using Util.Extension;

namespace BranoTo
{
    public class Character
    {
        // 画面に表示されているキャスト
        public Dictionary<string, CharModelInfo> castDicAll = new Dictionary<string, CharModelInfo>();

        //ロードされているキャスト
        public Dictionary<string, ObjRef> modelDic = new Dictionary<string, ObjRef>();
        // ロードされているアニメーション構成データ
        public Dictionary<string, ObjRef> animDic = new Dictionary<string, ObjRef>();
        // ロードされているブレンドシェイプ構成データ
        public Dictionary<string, ObjRef> blendShapeDic = new Dictionary<string, ObjRef>();


		public LoadCharacterCommand loadCharacterCommand = new LoadCharacterCommand();
		private ShowCharacterCommand showCharacterCommand = new ShowCharacterCommand();
		public TextCommand textCommand = new TextCommand();
		public CharacterAnimationCommand characterAnimationCommand = new CharacterAnimationCommand();
		public WalkMoveCommand walkMoveCommand = new WalkMoveCommand();
		public PositionCommand positionCommand = new PositionCommand();

        public void Update(Dictionary<string, Camera> camDic, bool isScenarioScene)
        {
			textCommand.Update(castDicAll, camDic, isScenarioScene);
			walkMoveCommand.Update();
        }

        /// <summary>
        /// Only empties the dictionaries; it destroys no scene objects and does not clear the
        /// prefab references in ObjRef entries.
        /// </summary>
        public void Clear()
        {
            modelDic.Clear();
            animDic.Clear();
            blendShapeDic.Clear();

			// 描画中のキャストをクリア
			castDicAll.Clear();
		}

		/// <summary>
		/// 全キャラクターを削除する
		/// </summary>
		/// <param name="destroy">Destroyが使えないためデストロイ側から強制的に実行する仕様</param>
		public void DeleteAllCharacter(Action<GameObject> destroy)
		{
            foreach (var castItem in castDicAll)
            {
                // Destroys the model's grandparent, the root two levels above the model object,
                // for every cast. Reference counts are then dropped wholesale by Clear rather than
                // decremented.
                destroy(castItem.Value.go.transform.parent.parent.gameObject);
            }

			Clear();
		}

		/// <summary>
		/// Returns false when name is not a cast. parentNumb 2 destroys the model's grandparent,
		/// and any other value destroys its direct parent. model and talkAnim must be present in
		/// modelDic and animDic; otherwise the indexers throw KeyNotFoundException after the cast
		/// has already been removed and its object destroyed.
		/// </summary>
		public bool DeleteCharacter(string name, Action<GameObject> destroy, int parentNumb = 2)
		{
			if (castDicAll.ContainsKey(name))
			{
				var cast = castDicAll[name];
				castDicAll.Remove(name);

				// モデル、モーション、ブレンドシェイプを解放
				var model = cast.go;
				if (parentNumb == 2)
				{
					destroy(model.transform.parent.parent.gameObject);
				}
				else
				{
					destroy(model.transform.parent.gameObject);
				}


				// モデルの参照カウンタを下げて、0以下ならロードリストから外す
				var objRef = modelDic[cast.model];
				// A shared asset survives until its last user is removed: a model loaded for two
				// casts has refCount 2, drops to 1 here, and is released only by the second
				// deletion.
				--objRef.refCount;
				if (objRef.refCount <= 0)
				{
					objRef.prefab = null;
					modelDic.Remove(cast.model);
				}

				objRef = animDic[cast.talkAnim];
				--objRef.refCount;
				if (objRef.refCount <= 0)
				{
					objRef.prefab = null;
					animDic.Remove(cast.talkAnim);
				}

				// ブレンドシェイプがある場合
				if (!string.IsNullOrEmpty(cast.blendShape))
				{
					objRef = blendShapeDic[cast.blendShape];
					--objRef.refCount;
					if (objRef.refCount <= 0)
					{
						objRef.prefab = null;
						blendShapeDic.Remove(cast.blendShape);
					}
				}

				return true;
			}
			return false;
		}

		public string GetCurrentCostume()
		{
			return this.loadCharacterCommand.GetCurrentCostume();
		}

		public List<Camera> GetRoomCameraList()
		{
			return this.loadCharacterCommand.GetRoomCameraList();
		}

		public void Load(ScenarioExecutor _executor, string _cid, string _costume, string _pos, bool _isShow, string modelSetName, Dictionary<string, Transform> _posDic, Action<string, Action<UnityEngine.Object>> _startDownload, Func<UnityEngine.Object, UnityEngine.Object> _instantiate, Action<UnityEngine.Object> _destroy, Action _onLoaded)
		{
			this.loadCharacterCommand.Act(_executor, _cid, _costume, _pos, _isShow, modelSetName, this.positionCommand, _posDic, this.castDicAll, this.modelDic, this.animDic, this.blendShapeDic, _startDownload, _instantiate, _destroy, _onLoaded);
		}

		public void Show(string cid, bool isShow, string position)
		{
			this.showCharacterCommand.Act(cid, isShow, position, this.positionCommand, this.castDicAll);
		}

		/// <summary>
		/// Returns the live dictionary itself, not a copy, so a caller's changes affect every
		/// command that uses it.
		/// </summary>
		public Dictionary<string, CharModelInfo> VisibleCast()
		{
			return castDicAll;
		}

		public Dictionary<string, CharModelInfo> AttachedCast()
		{
			return castDicAll;
		}

		public bool IsVisible(string cid)
		{
			// IsAttached is checked first so that the show command is queried only for casts whose
			// object exists and is parented.
			return IsAttached(cid) && this.showCharacterCommand.IsVisible(cid, this.castDicAll);
		}

		// castDicAllの中にいるかどうか?
		public bool IsAttached(string cid)
		{
			if (castDicAll.ContainsKey(cid))
			{
				// Gameobjectが削除状態
				if (this.castDicAll[cid].go == null)
				{
					return false;
				}

				// A destroyed GameObject compares equal to null in Unity. Otherwise the cast
				// counts as attached when the model's great-grandparent exists, which requires the
				// model to have at least a parent and a grandparent.
				return this.castDicAll[cid].go.transform.parent.parent.parent != null;
			}
			return false;
		}

        /// <summary>
        /// セリフ表示
        /// </summary>
        public IEnumerator Talk(
			ScenarioExecutor _executor, 
			Action enableSkipAutoButtonFunc, 
			Func<bool> isSkippingPred, 
			CommonWindow.LogWindow logWindow,
			bool isScenarioScene,

			string cid,	 
			string text, 
			CommonWindow.BalloonParameter balloonParam, 
			Dictionary<string, Camera> camDic, 
			Action<IDictionary<string, string>> tooltipCb,
			string nameAlias = null // セリフを喋っているキャラクターの名前（表記ゆれを吸収）
		)
		{   
			// Yielding the command's enumerator makes the caller's coroutine wait until the whole
			// line has been shown.
			yield return this.textCommand.Act(_executor, castDicAll, enableSkipAutoButtonFunc, isSkippingPred, logWindow, isScenarioScene, cid, text, balloonParam, camDic,
				tooltipCb, nameAlias);
			
        }

        /// <summary>
        /// 尺指定台詞の表示強制終了
        /// </summary>
        /// <param name="cid">キャラクターID</param>
        public void TalkClose(string cid)
        {
            this.textCommand.ActClose(cid, this.castDicAll);
        }

		/// <summary>
		/// セリフの吹き出しの色を変更する
		/// </summary>
		/// <param name="cid">変更するキャラクターのID</param>
		/// <param name="col">設定する吹き出しの色</param>
		public void SetBallonColor(string cid, Color col)
		{
			this.textCommand.SetBalloonColor(cid, col);
		}

		public void Motion(string cid, string pose, string face)
		{
            this.characterAnimationCommand.Act(this.castDicAll, cid, pose, face);
        }

		public bool ExistsPose(string cid, string pose)
		{
			return characterAnimationCommand.ExistsPose(this.castDicAll, cid, pose);
		}

		// ポーズが終わったか
		public bool IsEndPose(string cid, string pose)
		{
			return this.characterAnimationCommand.IsEndPose(this.castDicAll, cid, pose);
		}

		public void SetPoseFaceTable(JSONObject pose, JSONObject face)
		{
			this.characterAnimationCommand.SetPoseTable(pose);
			this.characterAnimationCommand.SetFaceTable(face);
		}

		public void LoadPoseFaceTable()
		{
			// CharacterSettingsのシリアライズフィールドからデータを取得してさきほどと同じ処理を行います。
			this.characterAnimationCommand.SetFaceTable(BranoTo.CharacterSettings.Instance.face_table);
			this.characterAnimationCommand.SetPoseTable(BranoTo.CharacterSettings.Instance.pose_table2);
		}

		public void WalkMove(string cid, string currentPosition, string position, string pose, string face, Action onEnd)
		{
			this.walkMoveCommand.Act(
				cid,
				currentPosition,
				position,
				pose,
				face,
				() => 
				{
					onEnd();
				},
				this.castDicAll,
				this.positionCommand,
				this.characterAnimationCommand
			);
		}

		public void NonWalkMove(string cid, string currentPosition, string position, float speed, string pose, string face, Action onEnd)
        {
            this.walkMoveCommand.ActAtSpeed(
                cid,
                currentPosition,
                position,
                pose,
                face,
                speed,
                () =>
                {
                    onEnd();
                },
                this.castDicAll,
                this.positionCommand,
                this.characterAnimationCommand
            );
        }

        // キャストの配置
		public void SetCharacterPosition(string cid, string pos)
		{
			// 共有できるキャラクター表示位置座標
			if (positionCommand.hasPosition(pos))
			{
				// Unknown position names are ignored silently, leaving the cast where it is.
				this.positionCommand.SetCharacterPosition(cid, pos, this.castDicAll);
			}
		}

		public bool SetBuc(string bucName)
		{
			return this.positionCommand.SetBuc(bucName);
		}

		public string GetPositionName(string cid)
		{
			return this.positionCommand.GetPositionName(cid, this.castDicAll);
		}

		/// <summary>
		/// キャラクターの当たり判定
		/// </summary>
		public static bool CollisionCheck(Vector3 pos, Func<GameObject, string, Vector3, bool> onCollision, Camera charaCamera = null) // onCollisionには、タッチしたキャラクターGameObject、コライダー名、カーソル座標
		{
			// Without a camera, falls back to the cam_bc object under the stage_0 clone, and gives
			// up with an error log if that object is absent.
			if (charaCamera == null)
			{
				var cam = GameObject.Find("stage_0(Clone)/cam_bc");
				if (cam == null)
				{
					Debug.LogError("stage_0(Clone)/cam_bc が見つかりません");
					return false;
				}

				charaCamera = cam.GetComponent<Camera>();
			}

			var ray = charaCamera.ScreenPointToRay(pos);
			RaycastHit hit = new RaycastHit();
			// Only the nearest hit is examined, so a non-touch collider in front blocks a touch
			// collider behind it.
			if (Physics.Raycast(ray, out hit))
			{
				var go = hit.collider.gameObject;

				// A name such as head_TouchCollision splits into head and TouchCollision, which
				// passes the check and gives head as the collider name; any parts after the second
				// are ignored.
				var names = go.name.Split('_');
				if (names.Count() < 2)
				{
					return false;
				}

				if (names[1] != "TouchCollision")
				{
					return false;
				}

				// If neither the collider nor any of its ancestors passes IsTrinaryCid, parent is
				// null and onCollision receives null.
				var parent = FindParent(go, x => x.name.IsTrinaryCid());

				return onCollision(parent, names[0], pos);
			}

			return false;
		}

		/// <summary>
		/// Checks obj itself first, then each ancestor up to the root, and returns the nearest
		/// match or null.
		/// </summary>
		private static GameObject FindParent(GameObject obj, Func<GameObject, bool> pred)
		{
			if (pred(obj))
			{
				return obj;
			}

			for (; ; )
			{
				var p = obj.transform.parent;
				if (p == null)
				{
					break;
				}

				if (pred(p.gameObject))
				{
					return p.gameObject;
				}

				obj = p.gameObject;
			}

			return null;
		}
	}
}
