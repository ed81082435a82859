/*
 * Loads a character through a chain of asynchronous downloads and then builds its scene objects.
 * Act stores its arguments in fields that the later callbacks read, starts an animation wait on
 * the executor and downloads the model set. Next the talk animator controller, the facial
 * blend-shape controller and the model are each taken from a cache dictionary or downloaded,
 * falling back to a common path when the character-specific controller is missing. SetUpCharacter
 * instantiates the model, attaches the model set's backgrounds, props and cameras, registers it in
 * the cast dictionary, ends the wait and calls onLoaded. A second Act before the chain ends
 * overwrites the fields the first load's callbacks read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Belririx.Masterdata.Costume;
using UnityEngine;
using Util.Extension;

namespace BranoTo
{
	/// <summary>
	/// キャラクタのロードを行うコマンド
	/// </summary>
	public class LoadCharacterCommand
	{
		ScenarioExecutor executor = null;
		string cid = string.Empty;			// ロードしたキャラクタのCID
		string costume = string.Empty;		// コスチュームの名前（Bignormal/Normal/Battle1/Battle2/Battle3)
		string positionName = string.Empty;	// 指定された位置情報
		bool isShow = false;				// 一旦非表示にするかどうか
				
		Dictionary<string, Transform> posDic;
		Dictionary<string, CharModelInfo> castDic;
		/// <summary>
		/// Asset caches shared with the caller: the model keyed by cid, controllers keyed by path,
		/// each with a reference count that SetUpCharacter increments per use.
		/// </summary>
		Dictionary<string, ObjRef> modelDic;
		Dictionary<string, ObjRef> animDic;
		Dictionary<string, ObjRef> blendShapeDic;
		/// <summary>
		/// Model set asset downloaded in Act and instantiated by AttachModelSet.
		/// </summary>
		UnityEngine.Object modelSet;

		string talkAnimatorCtrl = string.Empty;
		string blendShape = string.Empty;

		Action<string, Action<UnityEngine.Object>> startDownload;
		Func<UnityEngine.Object, UnityEngine.Object> instantiate;
		Action<UnityEngine.Object> destroy;
		Action onLoaded;

		PositionCommand positionCommand;
		/// <summary>
		/// Set at the start of Act so the setup log can report the total load time.
		/// </summary>
		DateTime startTime;

		string animationControllerName;
		RuntimeAnimatorController commonAnimationController;		
		/// <summary>
		/// Cameras copied from the latest model set; cleared and refilled on each setup.
		/// </summary>
		List<Camera> roomCameraList = new List<Camera>();

		/// <summary>
		/// ロードしたキャラクタ情報を取得
		/// </summary>
		public string GetCurrentCostume () {
			return costume;
		}

		/// <summary>
		/// ロードしたキャラクタを送ってくる
		/// </summary>
		public void Act (
			ScenarioExecutor _executor,
			string _cid, 
			string _costume,	// Battle1, Battle2, Battle3, Normal, BigNormal
			string _pos, 		// キャラクタのポジション C1-C5（指定がない場合はキャラクタごとのpositionNameを利用）
			bool _isShow, 
			string modelSetName, 
			PositionCommand positionCommand,
			Dictionary<string, Transform> _posDic, 
			Dictionary<string, CharModelInfo> _castDic, 
			Dictionary<string, ObjRef> _modelDic, 
			Dictionary<string, ObjRef> _animDic,
			Dictionary<string, ObjRef> _blendShapeDic, 
			Action<string, Action<UnityEngine.Object>> _startDownload,
			Func<UnityEngine.Object, UnityEngine.Object> _instantiate,
			Action<UnityEngine.Object> _destroy,
			Action _onLoaded
		)
		{
			startTime = DateTime.Now;

			executor = _executor;
			this.positionCommand = positionCommand;

 			cid = _cid;

			// コスチュームの指定
			costume = _costume;

			// ポジション指定の無い時はキャラクタごとに決められたポジションを初期配置ポジションとする
			if (string.IsNullOrEmpty(_pos)) {
				if (_castDic.ContainsKey(_cid)) {
					_pos = _castDic[_cid].positionName;
				} else {
					Debug.LogWarning(string.Format("{0}のポジションが'{1}'未定義です",_cid,_pos));
					_pos = "C1";
				}
			}
			positionName = _pos;

			// Suffix chosen by model set name, e.g. ModelSet_NightA gives
			// ActAnimatorController_NightA and any unlisted name gives ActAnimatorController_Day.
			// Both controller paths then start as the same character-specific path and differ only
			// if a fallback rewrites one.
			animationControllerName = "ActAnimatorController";
			if (modelSetName == "Battle") {
				animationControllerName += "_Battle";
			} else if (modelSetName == "ModelSet_NightA") {
				animationControllerName += "_NightA";
			} else if (modelSetName == "ModelSet_NightB") {
				animationControllerName += "_NightB";
			} else {
				animationControllerName += "_Day";
			}
			// Talk Animation Controller
			talkAnimatorCtrl = MakeSpecialPath(_cid, costume, animationControllerName, "common");
			// Mecanim Controller
			blendShape = MakeSpecialPath(_cid, costume, animationControllerName, "common");
			
			isShow = _isShow;
			posDic = _posDic;
			castDic = _castDic;
			modelDic = _modelDic;
			animDic = _animDic;
			blendShapeDic = _blendShapeDic;
			startDownload = _startDownload;
			instantiate = _instantiate;
			destroy = _destroy;
			onLoaded = _onLoaded;			

			// The wait is ended in SetUpCharacter or when the model download fails.
			if (executor != null) {
				executor.StartWait(ScenarioExecutor.WaitKind.ByAnimation);
			}

			// The model set is downloaded on every load; the talk controller is downloaded only
			// when it is not cached yet.
			if (!animDic.ContainsKey(talkAnimatorCtrl)) {
				// キャラになる時かならずポジションにあわせたモデルセットを読み込む
				string modelSetPath = string.Format("Characters/CH_{0}/common/{1}", cid.Split('#')[0], modelSetName);
				startDownload(modelSetPath, (UnityEngine.Object obj) => {
					this.modelSet = obj;
					// まず特殊モデルのロードを試みて、失敗したら共通のAnimControllerをロードする
					startDownload(talkAnimatorCtrl, OnDownloadedSpecialCharacterAnimation);
				});								
			} else {
				// アニメーションはロード済みなので、モデルをロードする
				string modelSetPath = string.Format("Characters/CH_{0}/common/{1}", cid.Split('#')[0], modelSetName);
				// The cached branch goes straight to the model; the blend-shape cache is not
				// checked on this path.
				startDownload(modelSetPath, (UnityEngine.Object obj) => {
					this.modelSet = obj;
					DownloadModel();
				});
			}
		}


		/// <summary>
		/// 記述式に従った、モデルファイル名の取得
		///  #と、#以降の部分が違うと別CIDと判断されてしまう場合があるので、CIDではなく、
		///  キャラ付きモデルのファイル名を作ってそれで判断する
		/// </summary>
		private string GetCustomeModelFilename(string cid, string costumeName)
		{
			// For Battle3D the last seven characters of cid are replaced, e.g. a ten-character cid
			// keeps its first three and gains Trinary; a cid shorter than seven throws
			// ArgumentOutOfRangeException.
			if (costumeName == "Battle3D") {
				return cid.Substring(0, cid.Length - 7) + "Trinary";
			} else {	//記述式モデルデータベースからファイル名を取得
				Costume[] costumes = Costume.All();

				foreach (Costume c in costumes) {
					// The first costume matching both cid and name wins.
					if(c.Character.Cid == cid && c.Name == costumeName) {
						return c.ModelName;
					}
				}

				var text = string.Format("指定されたコスチュームに対応するモデルがありません : cid:{0} costume:{1}", cid, costumeName);
				Debug.LogError(text);
				
				//記述から引っ張ってこれなかった場合、同じCIDのコスチュームから引っ張ってくる
				Costume day = costumes.FindFirstOptional(c => c.Character.Cid == cid);
				if (day != null) {
					return day.Name;
				} else {
					return costumes[0].Name;
				}
			}
		}

		/// <summary>
		/// ダウンロードとギミックを合成した際のアニメーションコントローラが非推奨になっている条件
		/// </summary>
		private static bool NeedReplaceAnimationControllerCid(string cid)
		{
			return false;
		}

		/// <summary>
		/// ダウンロードとギミックを合成した際のアニメーションコントローラへのパスを作る
		/// </summary>
		private string MakeSpecialPath(string cid, string costume, string filename, string place = "prefab")
		{
			// Only the part of cid before the first '#' names the character folder, e.g. cid A#1
			// with Battle3D, place common and filename F gives Characters/CH_A/common/F; other
			// costumes add the costume's model file name as a folder.
			string[] items = cid.Split('#');

			if (costume == "Battle3D") {
				return string.Format("Characters/CH_{0}/{1}/{2}", items[0], place, filename);
			} else {
				var customeModelFilename = GetCustomeModelFilename(cid, costume);
				return string.Format("Characters/CH_{0}/{1}/{2}/{3}", items[0], place, customeModelFilename, filename);
			}
		}

		/// <summary>
		/// 共通のキャラのモデルにセットアップされた状態でのアニメーションコントローラへのパスを作る
		/// </summary>
		public static string MakeCommonPath(string cid, string filename)
		{
			// Same folder rule as MakeSpecialPath, but always under common and with no costume
			// folder.
			string[] items = cid.Split('#');
			return string.Format("Characters/CH_{0}/common/{1}", items[0], filename);
		}
		/// <summary>
		/// ダウンロードとギミックを合成した際のアニメーションコントローラが非推奨になっている場合どうするか
		/// </summary>
		private void OnDownloadedSpecialCharacterAnimation (UnityEngine.Object obj)
		{
			// A null asset means the character-specific controller is missing; talkAnimatorCtrl is
			// rewritten to the common path so the cache key and CharModelInfo.talkAnim name what
			// was actually loaded.
			if (obj == null) {
				// 指定のAnimationControllerは存在しない：共通のものを探す
				if (NeedReplaceAnimationControllerCid(cid) && commonAnimationController == null) {
					startDownload("Characters/Common/animation/ActAnimatorController", (o) => {
						commonAnimationController = o as RuntimeAnimatorController;
						talkAnimatorCtrl = MakeCommonPath(cid, animationControllerName);
						startDownload(talkAnimatorCtrl, (o2) => {
							OnDownloadedCharacterAnimation (o2);
						});
					});
				} else {
					talkAnimatorCtrl = MakeCommonPath(cid, animationControllerName);
					startDownload(talkAnimatorCtrl, (o2) => {
						OnDownloadedCharacterAnimation (o2);
					});
				}
			} else {
				// 特殊チャのアニメーションが使われる場合
				OnDownloadedCharacterAnimation (obj);
			}
		}

		/// <summary>
		/// 共通のチャがロードされる場合にどうするか
		/// </summary>
		private void OnDownloadedCommonCharacterAnimation (UnityEngine.Object obj)
		{
			OnDownloadedCharacterAnimation (obj);
		}

		/// <summary>
		/// アニメーションをロードし終わった場合のコールバック
		/// </summary>
		private void OnDownloadedCharacterAnimation (UnityEngine.Object obj)
		{
			// アニメーションはRuntimeAnimatorControllerのアセットとしてロードされるので、アニメ
			// ーションはそれをcastすることで取得する
			if (obj != null) {
				// A plain controller is cached as it is; an override controller with no base gets
				// commonAnimationController as its base.
				var c = obj as AnimatorOverrideController;
				if (c == null) {
					// 特殊なアニメーションの場合はRuntimeAnimatorControllerとしてしまう
					ObjRef objRef = new ObjRef ();
					// Cached with refCount 0; SetUpCharacter adds the first use.
					objRef.refCount = 0;
					objRef.prefab = obj;
					animDic.CheckedAdd (talkAnimatorCtrl, objRef);
				} else {
					if (c.runtimeAnimatorController == null) {
						c.runtimeAnimatorController = commonAnimationController;
					}
					ObjRef objRef = new ObjRef ();
					objRef.refCount = 0;
					objRef.prefab = c;
					animDic.CheckedAdd (talkAnimatorCtrl, objRef);
				}
			} else {
				// A null controller is only logged, and the chain still goes on.
				Debug.LogError (talkAnimatorCtrl + ": null objectをanimDicにCheckedAddしようとしました。");
			}

			// Next step is the blend-shape controller, downloaded only if not cached; otherwise go
			// on to the model.
			if (blendShape != null && !blendShapeDic.ContainsKey (blendShape)) {
				startDownload (blendShape, OnDownloadedSpecialBlendShapeAnimator);
			} else {
				DownloadModel ();
			}
		}


		/// <summary>
		/// 専用のメカニムをロードしようとしたが値がなかったので共通のメカニムをロードするコールバック
		/// </summary>
		private void OnDownloadedSpecialBlendShapeAnimator (UnityEngine.Object obj)
		{
			if (obj == null) {
				// 指定のAnimationControllerが存在しない
				blendShape = MakeCommonPath (cid, animationControllerName);
				startDownload (blendShape, (o) => {
					if (o == null) {
						Debug.LogError (cid + "/ActAnimatorController のロードに失敗しました");
					}
					OnDownloadedBeldnShapeAnimator (o);
				});
			} else {
				OnDownloadedBeldnShapeAnimator (obj);
			}
		}

		/// <summary>
		/// メカニムをロードし終わった場合のコールバック
		/// </summary>
		private void OnDownloadedBeldnShapeAnimator (UnityEngine.Object obj)
		{
			// BlendShape
			if (obj != null) {
				ObjRef objRef = new ObjRef ();
				objRef.refCount = 0;
				objRef.prefab = obj;
				// Checked again because the fallback may have changed the key after the earlier
				// cache check.
				if (!blendShapeDic.ContainsKey (blendShape)) {
					blendShapeDic.CheckedAdd (blendShape, objRef);
				}
			}
			// Runs even when nothing was loaded, so a missing blend shape surfaces only as an
			// error logged during setup.
			DownloadModel ();
		}

		/// <summary>
		/// キャラクタのモデルのダウンロードを開始する
		/// </summary>
		private void DownloadModel ()
		{
			// Models are cached by cid alone, so reloading a cid reuses its first model whatever
			// the costume.
			if (modelDic.ContainsKey (cid)) {
				SetUpCharacter ();
				return; // 既にロード済みのものを再度ロードしない
			} else {
				var customeModelFilename = GetCustomeModelFilename (cid, costume);
				// キャラクタロード
				var path = MakeSpecialPath (cid, costume, customeModelFilename);
				startDownload (path, obj => {
					// On failure the wait is ended, but onLoaded is never called.
					if (obj == null) {
						Debug.LogError ("モデルの読み込みに失敗しました。" + path);
						var baseScene = BaseScene.GetBaseScene ();
						baseScene.ShowErrorDialog ("データサーバーに接続できません。\n<size=20>(Model data failed.)</size>");
						if (executor != null) {
							executor.EndWait (ScenarioExecutor.WaitKind.ByAnimation);
						}
						return;
					}

					// Only a downloaded model is added to modelDic, and later loads of this cid
					// reuse it.
					var objRef = new ObjRef ();
					objRef.refCount = 0;
					objRef.prefab = obj;
					modelDic.Add (cid, objRef);
					SetUpCharacter ();
				});
				
			}
		}

		private void SetUpCharacter ()
		{
			DateTime process = DateTime.Now;

			// Builds pos_bc, then quake_pos placed and turned for the position, then cid_move
			// carrying ADVMovePos2, then the model, so the model sits two levels under the
			// position anchor.
			Transform basePosition = posDic ["pos_bc"];
			GameObject quake = new GameObject ("quake_pos");
			quake.transform.parent = basePosition;
			// 位置情報がない
			var pn = !string.IsNullOrEmpty (positionName) ? positionName : "C1";
			quake.transform.localPosition = positionCommand.GetPosition (pn);
			quake.transform.localRotation = Quaternion.identity;
			quake.transform.Rotate(positionCommand.GetRotate(pn));

			GameObject move = new GameObject (cid + "_move");
			move.transform.parent = quake.transform;
			move.transform.localPosition = Vector3.zero;
			move.transform.localRotation = Quaternion.identity;
			move.AddComponent<ADVMovePos2> ();

			//　キャラクタ本体モデルセットアップ
			ObjRef objRef = modelDic [cid];
			// Each setup adds one reference to the model, one to the talk controller and one to
			// the blend-shape controller when assigned.
			objRef.refCount++;

			// キャラクタモデルをロードして本体配置
			var castObject = instantiate(objRef.prefab) as GameObject;
			castObject.name = cid;
			castObject.transform.parent = move.transform;
			castObject.transform.localPosition = Vector3.zero;
			castObject.transform.localRotation = Quaternion.identity;
			castObject.SetActive (isShow);			

			// 環境モデルを探して背景とプロップを配置
			AttachModelSet(castObject, quake);

			var info = new CharModelInfo ();
			info.go = castObject;
			info.model = cid;
			info.talkAnim = talkAnimatorCtrl;
			info.blendShape = blendShape;
			info.positionName = pn;

			// 前に出してたキャラを消して、新しく出したキャラに置き換える場合
			if (castDic.ContainsKey (cid)) {
				// 残っているモデルは以前に出していたキャラのモデルなので、それを削除する
				destroy (castDic [cid].go);
				// Replacing an existing cid destroys the previous instance through the destroy
				// callback before its entry is overwritten.
				castDic [cid] = info;
			} else {
				castDic.Add (cid, info);
			}

			// 顔モーションをさせる
			 FacialEvent facial = castObject.GetComponent<FacialEvent> ();
			if (facial != null) {
				if(facial.meca != null) {
					// Looked up by the final blendShape path, which may be the common fallback.
					if (blendShapeDic.ContainsKey (blendShape)) {
						objRef = blendShapeDic [blendShape];
						objRef.refCount++;
						facial.meca.runtimeAnimatorController = objRef.prefab as RuntimeAnimatorController;

					} else {
						Debug.LogError (cid + "に" + blendShape + "がありません");
					}
				}
			}

			CharMecanimCtrl_c ch = castObject.GetComponent<CharMecanimCtrl_c> ();
			if (ch != null) {
				ch.enabled = true;
			} else {
				Debug.Log ("GetComponent<CharMecanimCtrl_c> is null");
			}

			// アニメーションをさせる
			objRef = animDic [talkAnimatorCtrl];
			// animDic must hold talkAnimatorCtrl by now; otherwise the indexer throws
			// KeyNotFoundException.
			objRef.refCount++;
			var anim = objRef.prefab as RuntimeAnimatorController;
			castObject.GetComponent<Animator> ().runtimeAnimatorController = anim;

			CADSetlist cadSetter = castObject.GetComponent<CADSetlist> ();
			if (cadSetter != null) {
				cadSetter.Set (string.Empty);

			}

			Debug.Log (string.Format ("LoadCharacter({0}) Setup:{1}ms Total:{2}ms",
				cid, (DateTime.Now-process).TotalMilliseconds, (DateTime.Now-startTime).TotalMilliseconds));

			// The wait ends before onLoaded runs.
			if (executor != null) {
				executor.EndWait (ScenarioExecutor.WaitKind.ByAnimation);
			}


			if (onLoaded != null) {
				onLoaded ();
			}
		}

		// 子オブジェクトを再帰的に探す
		GameObject FindChildRecursive(GameObject obj, Func<GameObject, bool> pred)
		{
			// Depth-first pre-order search: each child is tested before its own children, the root
			// is never tested, and null means no match.
			for (int i = 0; i < obj.transform.childCount; i++) {
				var cobj = obj.transform.GetChild(i).gameObject;
				if (pred (cobj)) {
					return cobj;
				}
				var ret = FindChildRecursive (cobj, pred);
				if (ret != null) {
					return ret;
				}
			}
			return null;
		}

		// モデルセットに含まれている背景、小道具、カメラを取り付ける
		private void AttachModelSet (GameObject castObject, GameObject quakeObject)
		{
			// モデルセット(ロケ地)の取り付け
			// modelSet : 都度ロードしているモデルセット
			if (modelSet == null || castObject == null || quakeObject == null) {
				return;
			}
			var setObj = instantiate(modelSet) as GameObject;
			if (setObj == null) {
				return;
			}
			// Parented beside quake_pos under the position anchor, not under the character, so it
			// does not follow the quake or move transforms.
			setObj.transform.parent = quakeObject.transform.parent;
			setObj.name = "ModelSet";
			setObj.transform.localPosition = Vector3.zero;
			setObj.transform.localRotation = Quaternion.identity;

			var modelSetScript = setObj.GetComponent<ModelSet> ();

			// Backgrounds and props become children of the model at its origin; null entries are
			// logged and skipped.
			foreach (GameObject model in modelSetScript.BackGround.Concat (modelSetScript.Props)) {
				if (model != null) {
					var backPropObj = instantiate(model) as GameObject;
					backPropObj.name = model.name;
					backPropObj.transform.parent = castObject.transform;
					backPropObj.transform.localPosition = Vector3.zero;
					backPropObj.transform.localRotation = Quaternion.identity;
				} else {
					Debug.LogError ("ModelSet model is null");
				}
			}
						
			foreach (GameObject prop in modelSetScript.AttachProps) {
				if (prop == null) {
					Debug.LogError ("modelSet.AttachPropsにnullオブジェクトがあります。");
					continue;
				}
				// 最初の子の名前が取り付け先の名前で、その子が取り付ける小道具になっている
				Transform trans = prop.transform.GetChild (0);
				string attachRegionName = trans.name;
				Transform propTrans = trans.GetChild (0);
				var parent = instantiate(propTrans.gameObject) as GameObject;
				parent.name = propTrans.name;
				var cast = FindChildRecursive (castObject, x => x.name == attachRegionName);
				parent.transform.parent = cast.transform;
				// Scale zero renders the attached prop invisible until something rescales it.
				parent.transform.localScale = Vector3.zero;
			}

			// モデルセットにあるカメラリストを全コピー
			roomCameraList.Clear();
			{
				// Copies are disabled, and since the list was cleared first it holds only this
				// load's cameras.
				foreach (Camera model in modelSetScript.Cameras) {
					var backPropObj = instantiate(model) as Camera;
					backPropObj.name = model.name;
					backPropObj.transform.parent = castObject.transform;
					backPropObj.enabled = false;		// 非表示にしておく
					roomCameraList.Add(backPropObj);
				}
			}
		}

		public List<Camera> GetRoomCameraList()
		{
			// Returns the live list, which the next setup clears and refills.
			return roomCameraList;
		}
	}
}
