/*
 * Plays the uTweener components in tws one group number at a time. PlayGroup only records the
 * requested group in plyGN; the next Update sees it differs from curGN, restarts that group's
 * tweeners forward, disables all others and sets curGN to match. A callback registered with
 * SetEndCB fires once from Update, when IsExec reports the group requested at registration is no
 * longer running. Start selects group 0 after one frame unless a group was already requested.
 */
using UnityEngine;
using System.Collections;

namespace uTools
{

	[System.Serializable]
	public class uTweenCtrl : MonoBehaviour
	{
		[System.NonSerialized]
		public int curGN;
		public int plyGN;
		public uTweener[] tws;

		System.Action<uTweenCtrl> act;
		int chkGN=-1;
		
		void	OnDestroy()
		{
			tws = null;
			act = null;
		}

		void Awake()
		{
			plyGN=-1;
			curGN=-1;
			Init();
		}

		public void Init()
		{
			foreach(uTweener tw in tws)
			{
				// Only group 0 is reset, and every tweener is disabled until Update picks a group.
				if(tw.group == 0) tw.ResetRT();
				tw.enabled = false;
			}
		}

		IEnumerator Start()
		{
			yield return 0;
			if(plyGN==-1)
				plyGN=0;
		}
		
		void Update()
		{
			if( plyGN !=curGN )
			{
				foreach(uTweener tw in tws)
				{
					if(tw.group==plyGN){
						tw.ResetRT();
						tw.Play(PlayDirection.Forward);
					}else{
						tw.enabled=false;
					}
				}
				curGN=plyGN;
			}

			if( act !=null && !IsExec(chkGN) )
			{
				// The callback is cleared before it runs, so a callback that calls SetEndCB keeps
				// its new registration.
				System.Action<uTweenCtrl> cb = act;
				act=null;
				cb(this);
			}
		}
		
		public	void	PlayGroup(int gn)
		{
			plyGN=gn;
		}

		public void Stop(int gn)
		{
			plyGN=curGN=-1;
			foreach(uTweener tw in tws)
			{
				if(tw.group==gn){
					tw.enabled=false;
				}
			}
		}

		public void Dest()
		{
			if(act!=null) act(this);
			Destroy(gameObject);
		}

		public	void	PlayNext()
		{
			// From curGN 2 this requests group 3; after Stop (curGN -1) it requests group 0.
			PlayGroup(curGN+1);
		}

		/// <summary>
		/// A pending switch counts as running; otherwise any enabled Count-style tweener, in any
		/// group, counts.
		/// </summary>
		public bool    IsExec(int gn=-1)
		{
			if(gn!=-1){
				if(plyGN!=gn && curGN!=gn) return false;
			}

			if( plyGN != curGN ) return true;

			if( tws != null )
			{
				foreach(uTweener tw in tws)
				{
					if(tw==null)continue;
					if(tw.loopStyle != LoopStyle.Count)continue;
					if(tw.enabled)
					{
						return true;
					}
				}
			}
			return false;
		}

		public  void SetEndCB(System.Action<uTweenCtrl> _act)
		{
			chkGN=plyGN;
			act=_act;
		}

		public void SetDuration(int gn, float time)
		{
			if( tws != null )
			{
				foreach(uTweener tw in tws)
				{
					if(tw==null)continue;
					if(tw.group!=gn)continue;
					tw.duration=time;
				}
			}
		}

	}
}
