/*
 * Drives the top status bar. Make fills in level, player name, the experience gauge and the
 * current character's affection level, then shows the bar. Showing the bar starts the ACT
 * countdown if none is running: it fetches the server time, then a coroutine ticks once a second.
 * Each tick recomputes the remaining time, adds recovered points, and refreshes the gauges and
 * text. It also writes ActPoint and ActPointRemainingSeconds back into MyApplication, and stops
 * once ACT reaches its maximum. topBarChange swaps which character panel is shown.
 */
using System;
using System.Collections;
using System.Linq;
using UnityEngine.UI;
using Belririx.Api.Models.Player;

namespace CommonWindow
{
	
	public class TopBar : UnityEngine.MonoBehaviour
	{
		public UnityEngine.Transform actGauge;
		public Text actText;
		public Text actTime;
		public Text actMax;
		public UnityEngine.Transform expGauge;
		public Text levelText;
		public Text userNameText;
		public Text feelingLevelText;
		public Text NextExp;
		public Text NowExp;
		public UnityEngine.GameObject OSlogo;
		public UnityEngine.Transform topBar;
		[UnityEngine.SerializeField]public UnityEngine.Transform actOverGauge;

		/// <summary> サーバから取得した行動回復時間を保持しておく </summary>
		private int actPoint;
		private static int masterActRemain;
		private DateTime masterActStartTime;
		/// <summary>
		/// Loop condition for the countdown coroutine; it is cleared when ACT reaches its maximum,
		/// which lets the coroutine finish.
		/// </summary>
		private bool countdownActTime;
		/// <summary>
		/// Non-null while a countdown coroutine runs; the coroutine's completion callback resets it
		/// to null so a later SetActive(true) can start a new one.
		/// </summary>
		private UnityEngine.Coroutine DiveCountdownCoroutine  = null;

		/// <summary> 作成処理. </summary>
		public void Make()
		{
			var po = MyApplication.Instance.GetPlayerObject();
			// Experience is shown relative to the current level. prev is the total required for
			// the previous level (0 at level 1). For example, prev 100, requirement 250 and Exp
			// 160 give next 150, a display of 60/150 and a gauge scale of 0.4.
			int prev = 0;
			if ( po.Level != 1 ){
				prev = MyApplication.RequirePlayerExp(po.Level-1);
			}
			int next = MyApplication.RequirePlayerExp(po.Level)-prev;
			float per = (float) ( po.Exp - prev ) / (float)next;
			NextExp.text = next.ToString();
			NowExp.text = ( po.Exp - prev ).ToString();
		
			expGauge.GetComponent<UnityEngine.RectTransform>().localScale = new UnityEngine.Vector3( per, 1.0f, 1.0f );
			
			userNameText.text = po.Player.Name;
			levelText.text = string.Format("{0:00}", po.Level);
			
			this.SetActive(true);
			
			var co = MyApplication.Instance.GetCharacterObjects();
			// Only characters with Id up to 4 are kept, and the current trinary index selects from
			// that filtered array, so the index must be below its length.
			var character = co.Where(c => c.Character.Id.Get() <= 4).ToArray(); // hard coded.

			feelingLevelText.text = string.Format("{0:000}" , character[MyApplication.Instance.GetCurrentTrinaryIndex()].Love2Level);

			topBarChange(MyApplication.Instance.GetCurrentTrinaryIndex());
		}

		public void topBarChange(int trinaryIndex)
		{
			// Hides panels CH_01 to CH_05, then shows the one for trinaryIndex+1; for example,
			// index 0 shows CH_01.
			for(int i=1; i<6; i++)
			{
				topBar.Find(string.Format("CH_{0:00}", i)).gameObject.SetActive (false);
			}
			
			topBar.Find(string.Format("CH_{0:00}", trinaryIndex+1)).gameObject.SetActive (true);
			
			var co = MyApplication.Instance.GetCharacterObjects();
			var character = co.Where(c => c.Character.Id.Get() <= 4).ToArray(); // hard coded.

			feelingLevelText.text = string.Format("{0:000}" , character[MyApplication.Instance.GetCurrentTrinaryIndex()].Love2Level);
		}

		/// <summary> Shows or hides the component. </summary>
		/// <param name='tf'> If set to <c>true</c> then show. </param>
		public void SetActive(bool tf)
		{
			var rt = gameObject.GetComponent<UnityEngine.RectTransform>();

			if(tf)
			{
				// The bar is shown and hidden by moving it between y=640 and y=2000, so the
				// GameObject stays active either way.
				rt.localPosition = new UnityEngine.Vector3( 0.0f, 640.0f, 0.0f );
				
				if(DiveCountdownCoroutine == null) { StartCountdownDiveLockTime(); }
			}
			else
			{
				rt.localPosition = new UnityEngine.Vector3( 0.0f, 2000.0f, 0.0f );
			}
		}
		
		/// <summary> Starts the countdown dive lock time. </summary>
		public void StartCountdownDiveLockTime()
		{
			// Local copy of ACT that the ticks raise as intervals elapse; it starts from the
			// player object's value.
			this.actPoint = MyApplication.Instance.GetPlayerObject().ActPoint;
			this.countdownActTime = true;
			
			Belririx.GameServer.Instance.GetServerTime(
				( baseTime ) => {
				// Real-time clock reading taken when the server time arrives; real seconds elapsed
				// since then are added to baseTime to estimate the current server time on each
				// tick.
				float sttime = UnityEngine.Time.realtimeSinceStartup;
				DateTime endTime = baseTime + TimeSpan.FromSeconds( MyApplication.Instance.GetPlayerObject().ActPointRemainingSeconds ?? 0 );
				Debuglogger.Log( "###ACT_TIME_START : " + baseTime + "||" + endTime + "||" + MyApplication.Instance.GetPlayerObject().ActPointRemainingSeconds );
				// Checked again inside the callback because the server reply arrives later, and a
				// coroutine may have started in the meantime.
				if(DiveCountdownCoroutine != null) return;
				
				DiveCountdownCoroutine = StartCoroutine( DiveCountdown(
					() => this.countdownActTime,
					() => {
						var po = MyApplication.Instance.GetPlayerObject();
						int secondsRemaining = (int)( endTime - ( baseTime + TimeSpan.FromSeconds( UnityEngine.Time.realtimeSinceStartup - sttime ) ) ).TotalSeconds;
						// If the deadline has passed, whole healing intervals are added until time
						// remains, and each one counts as one recovered point. For example, an
						// interval of 300 and -650 remaining give 250 seconds and hoseicnt 3.
						int hoseicnt = 0;
						if ( secondsRemaining <= 0 )
						{
							while(secondsRemaining <= 0)
							{
								secondsRemaining += MyApplication.Instance.ActPointHealingTimeSeconds;
								hoseicnt ++;
							}
							Debuglogger.Log( "ADDACT:" + hoseicnt );
							Debuglogger.Log( "FIXREMAIN:" + MyApplication.Instance.ActPointHealingTimeSeconds );
							Debuglogger.Log( "SECONDS:" + secondsRemaining );
						}
						actTime.text = string.Format("{0:D2}:{1:D2}", secondsRemaining/60, secondsRemaining%60);
						
						MyApplication.Instance.ActPointRemainingSeconds = secondsRemaining;
						
						if ( hoseicnt > 0 && this.actPoint < po.ActPointMax )
						{
							this.actPoint+= hoseicnt; 
							if ( this.actPoint < po.ActPointMax )
							{
								// Moves endTime to the next recovery moment so that the following
								// ticks count down from the new secondsRemaining.
								endTime = baseTime + TimeSpan.FromSeconds( UnityEngine.Time.realtimeSinceStartup - sttime + secondsRemaining );
							}
							else
							{
								// Recovery never raises ACT above ActPointMax, though a value
								// already above it is left as is.
								this.actPoint = po.ActPointMax;
							}
						}
						
						MyApplication.Instance.ActPoint = this.actPoint;
						float per = (float) this.actPoint / (float)po.ActPointMax;
						
						actGauge.localScale = new UnityEngine.Vector3( Math.Min( per, 1.0f ), 1.0f, 1.0f );
						
						// ACT above its maximum is shown in yellow rich text. When actMax is not
						// assigned, value and maximum share the single actText label.
						if( MyApplication.Instance.ActPoint > MyApplication.Instance.ActPointMax )
						{
							if ( actMax == null )
							{
								actText.text = string.Format("<color=#FCED49FF>{0}</color><size=20>/{1}</size>", this.actPoint, po.ActPointMax);	
							}
							else
							{
								actText.text = this.actPoint.ToString();
								actMax.text = po.ActPointMax.ToString();
							}
						}
						else
						{
							if ( actMax == null )
							{
								actText.text = string.Format("<color=white>{0}</color><size=20>/{1}</size>", this.actPoint, po.ActPointMax);	
							}
							else
							{
								actText.text = this.actPoint.ToString();
								actMax.text = po.ActPointMax.ToString();
							}
						}
						
						if(this.actPoint >= po.ActPointMax)
						{
							// Clearing the flag ends the coroutine after the current one-second
							// wait.
							actTime.text = "READY";	countdownActTime = false;
						}
						if ( per >= 1.0f)
						{
							// The overflow gauge shows the part of ACT above the maximum, capped
							// at one full bar; for example, per 1.5 gives 0.5 and per 2.4 gives 1.
							var pera = Math.Min( Math.Min( per, 2.0f ) - 1.0f,1.0f); 
							actOverGauge.gameObject.SetActive(true);
							actOverGauge.localScale = new UnityEngine.Vector3( pera, 1.0f, 1.0f );
						}
						else
						{
							actOverGauge.gameObject.SetActive(false);
						}
					},
					1.0f,
					() => { DiveCountdownCoroutine = null; } ) );
			} );
		}
		
		/// <summary>
		/// Runs action at once and then again every waitTime seconds for as long as condition
		/// holds. Condition is checked after each wait, and completed runs once after it turns
		/// false.
		/// </summary>
		private IEnumerator DiveCountdown( Func<bool> condition, Action action, float waitTime, Action completed)
		{
			while( condition() ) {
				action();
				yield return new UnityEngine.WaitForSeconds( waitTime );
			}
			
			completed();
		}
		
		public void SetOSLogo(string name)
		{
			// Every transform under OSlogo, inactive ones and OSlogo itself included, is
			// deactivated unless it is named "OS". The child called name is then activated.
			var av = OSlogo.transform.GetComponentsInChildren<UnityEngine.Transform>( true );
			foreach( var a in av ) {
				if( a.name != "OS" ) {
					a.gameObject.SetActive( false );
				}
			}
			OSlogo.transform.Find( name ).gameObject.SetActive( true );
		}
	}
}
