/*
 * Polls the mouse on each Update call and runs a small gesture state machine: a press released
 * without dragging fires the click callback, and a drag fires the flick callback with the movement
 * since the last report. Positions map into a 720 by 1280 space with y pointing down.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Util
{
	public class TouchMotion
	{
		private TouchPhase? phase;
		private Vector3? prevPos;
		private Action<GameObject,Vector3,Vector3> onClick;
		private Action<Vector3,Vector3> onFlick;
		private Func<Vector3,bool> IsDisableTouch;
		private bool endFlick = false;
		private Vector3 rawPos = Vector3.zero;

		public void SetOnClick (Action<GameObject,Vector3,Vector3> f)
		{
			onClick = f;
		}

		public void SetIsDisableTouch (Func<Vector3,bool> act)
		{
			IsDisableTouch = act;
		}

		public void SetOnFlick (Action<Vector3,Vector3> f)
		{
			onFlick = f;
		}

		public void ClearEvent ()
		{
			onClick = null;
			onFlick = null;
		}

		/// <summary>
		/// Also stores the raw screen position passed to callbacks; a viewport point of (0.5, 0.25)
		/// maps to (360, 960).
		/// </summary>
		public Vector3 getMousePosition ()
		{
			Vector3 pos = Input.mousePosition;
			rawPos = pos;
			pos.z = 5f;
			var camera = Camera.main;
			if (camera == null) {
				camera = Camera.allCameras [0];
			}
			Vector3 transPos = camera.ScreenToViewportPoint (pos);
			transPos.x *= 720.0f;
			transPos.y = (1.0f - transPos.y) * 1280.0f;
			transPos.z = 0f;
			return transPos;
		}

		public void Update ()
		{

			var eventSystem = EventSystem.current;

			// Within half a second of a long press, a pending press is cancelled so its release
			// won't count as a click.
			if (Entity.ButtonLongClickDetector2.LastPressDeltaTime () < 0.5f) {
				if (phase == TouchPhase.Began && phase != null) {
					OnTouch (TouchPhase.Canceled, getMousePosition (), null);

				}
				return;
			}


			if (IsDisableTouch != null) {
				if (IsDisableTouch (getMousePosition ()))
					return;
			} else if (BranoTo.ADVCmds.GetInstance ().HasModalWindow () && !BranoTo.ADVCmds.clickPermitDialog) {
				return;
			}
			bool pressedOrReleased = false;
			if (Input.GetMouseButtonDown (0)) {
				var go = eventSystem.currentSelectedGameObject;
				if (go != null) {
					var name = go.name;
					// A press while an object whose name contains "Button" is selected starts no
					// gesture.
					if (name.Contains ("Button")) {
						return;
					}
				}

				OnTouch (TouchPhase.Began, getMousePosition (), go);
				pressedOrReleased = true;
			}
			if (Input.GetMouseButtonUp (0)) {
				OnTouch (TouchPhase.Ended, getMousePosition (), null);
				pressedOrReleased = true;
				endFlick = false;
			}
			// Drag handling only runs on a frame with no press or release.
			if (pressedOrReleased)
				return;

			if (Input.GetMouseButton (0)) {
				if ((phase != null) && (phase.Value == TouchPhase.Moved)) {
					OnTouch (TouchPhase.Moved, getMousePosition (), null);
				} else {
					// Until a drag has begun, it only starts once the pointer is flickDistance
					// away from the press point; after that every held frame reports movement.
					if (prevPos != null) {
						if ((getMousePosition () - (prevPos).Value).magnitude >= Constants.Instance.flickDistance) {
							OnTouch (TouchPhase.Moved, getMousePosition (), null);
						}
					}
				}
			}
		}

		private void OnTouch (TouchPhase _phase, Vector3 pos, GameObject selectedObject)
		{
			if (phase == null || _phase == TouchPhase.Began) {
				prevPos = pos;
				phase = _phase;
				return;
			}
			// Only a release straight after the press is a click; a release after any movement is
			// not.
			if ((phase.Value == TouchPhase.Began) && (_phase == TouchPhase.Ended)) {
				if (onClick != null) {
					onClick (selectedObject, pos, rawPos);
				}
			} else if (_phase == TouchPhase.Moved) {
				Vector3 distance = Vector3.zero;

				if (prevPos != null) {
					distance = pos - (prevPos).Value;
				}
				prevPos = pos;
				// EndFlick silences flick callbacks until the next release.
				if ((onFlick != null) && !endFlick) {
					onFlick (distance, rawPos);
				}
			}
			if ((_phase == TouchPhase.Ended) || (_phase == TouchPhase.Canceled)) {
				this.phase = null;
				this.prevPos = null;
			} else {
				phase = _phase;
			}
		}

		public void EndFlick ()
		{
			endFlick = true;
		}
	}

}
