/*
 * Keeps named groups of scene objects and shows one group at a time. Awake builds an id-to-array
 * lookup and a set of every distinct non-null object, then shows the first entry's group as the
 * default. Set hides every object in that set before activating the chosen group and moving each
 * object's whole hierarchy onto this object's layer.
 */
using UnityEngine;
using System.Collections.Generic;

namespace BranoTo
{
	[System.Serializable]
	public class CADSetlist : MonoBehaviour
	{
		[System.Serializable]
		public class Data
		{
			public string id;
			public GameObject[] cads;
			public string[] cad_names;
		}
		public Data[] cadsets;

		Dictionary<string, GameObject[]> dic;
		HashSet<GameObject> CADs;

		[HideInInspector]
		public string curid;
		[HideInInspector]
		public string defaultid;

		void Awake()
		{
			this.CADs = new HashSet<GameObject>();
			dic = new Dictionary<string, GameObject[]>();
			// 一覧に追加
			foreach(var cs in cadsets)
			{
				// Only the first entry for a repeated id is kept; a later duplicate and its
				// objects are ignored, so Set never hides those objects.
				if( !dic.ContainsKey( cs.id ) )
				{
					dic.Add( cs.id, cs.cads );
					foreach( var go in cs.cads )
					{
						if( go == null ) continue;
						if( CADs.Contains( go ) ) continue;
						CADs.Add( go );
					}
				}
			}

			// デフォルトIDを決める
			if( cadsets.Length > 0 )
			{
				defaultid = cadsets[0].id;
			}
			else
			{
				defaultid = string.Empty;
			}

			Set( defaultid );
		}

		void OnDestroy()
		{
			CADs.Clear();
			CADs = null;
			dic.Clear();
			dic = null;
		}

		//===========================================================
		// Public
		//===========================================================
		public void Set( string id )
		{
			Debug.Log( "CADSet "+this.gameObject.name+" "+id );
			// コンテンツを一旦全部消す
			curid = id;

			foreach( var go in CADs )
			{
				go.SetActive(false);
			}

			GameObject[] gos = GetCADSet( id );
			// An unknown id, including the empty default when the list is empty, leaves every
			// object hidden.
			if( gos == null )
			{
				return;
			}

			foreach( var go in gos )
			{
				if( go == null ) continue;
				go.SetActive(true);

				// レイヤーを変更
				var trans = go.GetComponentsInChildren<Transform>();
				foreach( var t in trans )
				{
					t.gameObject.layer = this.gameObject.layer;
				}
			}
		}

		public void Reset()
		{
			Set( defaultid );
		}

		public GameObject[] GetCADSet( string id )
		{
			GameObject[] gos;
			if( dic.TryGetValue( id, out gos ) )
			{
				return gos;
			}
			return null;
		}
	}
}
