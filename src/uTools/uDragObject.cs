/*
 * Moves a RectTransform by each drag's pointer delta, tweening its local position over 0.02
 * seconds; target falls back to this object's own RectTransform when unassigned.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using System;

namespace uTools {
	[AddComponentMenu("uTools/Internal/Drag Object(uTools)")]
	public class uDragObject : MonoBehaviour, IDragHandler {
		
		public RectTransform target;
		
		RectTransform cacheTarget {
			get { 
				if (target == null)
					target = GetComponent<RectTransform>();
				return target;
			}
		}
		
		void Start () {
			
		}
		
		void Update () {
			
		}
		
		public void OnDrag(PointerEventData eventData)
		{
			var pos = cacheTarget.localPosition;
			var to = pos + new Vector3(eventData.delta.x, eventData.delta.y);
			uTweenPosition.Begin(cacheTarget.gameObject, pos, to, 0.02f);

		}
	}
}
