using System;
using System.Collections.Generic;
using UnityEngine;

namespace CommonWindow
{
	/// <summary>
	/// A modal message window: the prefab UI/&lt;name&gt; with its message, an optional picture and the
	/// buttons under Panel/PicArea that its Kind uses (Ok: CenterButton; OkCancel and YesNo:
	/// RightButton and LeftButton; Auto: LeftButton cancels, CenterButton and RightButton select 1
	/// and 2). A button answers with its kind's event, else the other name of the same answer (Ok
	/// or Yes, Cancel or No). A button or the hardware back key closes it before its event runs.
	/// It shows its Panel once its texts and buttons are set, as the windows do whose start hook
	/// hides their panel until they are set up.
	/// </summary>
	public class Dialog : UI.Window
	{
		public enum Kind { Ok, OkCancel, YesNo, Auto, Nothing }

		public enum Alignment { UpperLeft, UpperCenter, UpperRight, Left, Center, Right, LowerLeft, LowerCenter, LowerRight }

		public static bool isDialogWindowActive;

		private Kind kind;
		private string prefab, picture, message, seTag;
		private Dictionary<string, string> texts;
		private Action onOk, onCancel, onYes, onNo;
		private Action<int> onSelect;
		private int sortOrder;
		private bool hardButton = true;
		private bool closeAfter = true;
		private Alignment? alignment;

		public void Make (Kind kind, string prefab, string picture, string message = null, string seTag = null, Dictionary<string, string> texts = null)
		{
			this.kind = kind;
			this.prefab = prefab;
			this.picture = picture;
			this.message = message;
			this.seTag = seTag;
			this.texts = texts;
		}

		public override string GetWindowName () { return prefab; }

		protected override string GetWindowPrefabName ()
		{
			return prefab == null ? null : prefab.StartsWith ("UI/") ? prefab : "UI/" + prefab;
		}

		public override OpenAnimationType GetOpenAnimationType () { return OpenAnimationType.None; }

		public void SetOkEvent (Action action) { onOk = action; }
		public void SetCancelEvent (Action action) { onCancel = action; }
		public void SetYesEvent (Action action) { onYes = action; }
		public void SetNoEvent (Action action) { onNo = action; }
		public void SetSelectEvent (Action<int> action) { onSelect = action; }
		public void SetEnableHardButton (bool enable) { hardButton = enable; }

		/// <summary>Whether a button closes the dialog before its event runs (it does unless set false).</summary>
		public void setCloseAfter (bool close) { closeAfter = close; }

		public bool isDialogLoaded () { return isReady; }

		public void setActive (bool active) { GetWindow ().SetActive (active); }

		/// <summary>Shows or hides the child at path under the panel.</summary>
		public void SetGameObject (string path, bool active)
		{
			StartCoroutine (WhenReady (() => GetPanel ().FindChild (path).gameObject.SetActive (active)));
		}

		private System.Collections.IEnumerator WhenReady (Action action)
		{
			yield return WaitUntilReady ();
			action ();
		}

		public void SetSortOrder (int order)
		{
			sortOrder = order;
			if (isReady) {
				ApplySortOrder ();
			}
		}

		public void SetAlignment (Alignment value)
		{
			alignment = value;
			if (isReady) {
				ApplyAlignment ();
			}
		}

		/// <summary>The picture shown in PicArea/Image, once the window is loaded.</summary>
		public void SetImage (Sprite sprite)
		{
			GetPanel ().FindChild ("PicArea/Image").GetComponent<UnityEngine.UI.Image> ().sprite = sprite;
		}

		/// <summary>The caption line above the message, once the window is loaded.</summary>
		public void SetCaption (string caption)
		{
			SetText ("Caption", caption);
		}

		protected override void OnStart ()
		{
			isDialogWindowActive = true;
			if (!string.IsNullOrEmpty (seTag)) {
				PlaySeTag (seTag);
			}
			if (message != null) {
				SetText ("Message", message);
			}
			var picArea = GetPanel ().FindChild ("PicArea");
			if (!string.IsNullOrEmpty (picture)) {
				picArea.FindChild (picture).gameObject.SetActive (true);
			}
			if (texts != null) {
				foreach (var text in texts) {
					SetText (text.Key, text.Value);
				}
			}
			ApplySortOrder ();
			ApplyAlignment ();
			switch (kind) {
			case Kind.Ok:
				Wire (picArea, "CenterButton", () => onOk ?? onYes);
				break;
			case Kind.OkCancel:
				Wire (picArea, "RightButton", () => onOk ?? onYes);
				Wire (picArea, "LeftButton", () => onCancel ?? onNo);
				break;
			case Kind.YesNo:
				Wire (picArea, "RightButton", () => onYes ?? onOk);
				Wire (picArea, "LeftButton", () => onNo ?? onCancel);
				break;
			case Kind.Auto:
				// The prefab's own buttons answer the events set: a choice where SetSelectEvent
				// was used, else Ok/Yes on the right or centre and Cancel/No on the left.
				Wire (picArea, "LeftButton", () => onCancel ?? onNo);
				Wire (picArea, "CenterButton", () => onSelect != null ? Select (1) : onOk);
				Wire (picArea, "RightButton", () => onSelect != null ? Select (2) : onYes ?? onOk);
				break;
			}
			GetPanel ().gameObject.SetActive (true);
		}

		private Action Select (int index)
		{
			return onSelect == null ? (Action)null : () => onSelect (index);
		}

		private void Wire (Transform picArea, string name, Func<Action> action)
		{
			var button = picArea.FindChild (name).GetComponent<UnityEngine.UI.Button> ();
			button.gameObject.SetActive (true);
			button.onClick.AddListener (() => Answer (action ()));
		}

		private void Answer (Action action)
		{
			if (closeAfter) {
				isDialogWindowActive = false;
				Close ();
			}
			if (action != null) {
				action ();
			}
		}

		private void ApplySortOrder ()
		{
			var canvas = GetWindow ().GetComponent<Canvas> ();
			if (canvas != null && sortOrder != 0) {
				canvas.sortingOrder = sortOrder;
			}
		}

		private void ApplyAlignment ()
		{
			var text = GetText ("Message");
			if (alignment.HasValue && text != null) {
				text.alignment = (TextAnchor)alignment.Value;
			}
		}

		/// <summary>
		/// The hardware back key answers as the dialog's negative button would.
		/// </summary>
		protected override void OnUpdate ()
		{
			if (isReady && hardButton && kind != Kind.Nothing && Input.GetKeyDown (KeyCode.Escape)) {
				Answer (kind == Kind.Ok ? onOk ?? onYes : kind == Kind.YesNo ? onNo ?? onCancel : onCancel ?? onNo);
			}
		}
	}
}
