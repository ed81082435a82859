/*
 * Builds a reward-collection box for one battle in three rows and returns the percentage of its
 * rewards already obtained. The entry points reset the counters, clear the previous icons and call
 * SetupBattleStage. The top row holds the boss stage's battle-clear rewards, the middle row up to
 * three of its mission rewards with text, and the bottom row the drop-table rewards of all the
 * battle's stages. Each placed icon adds one to totalCount, and one to gottonCount when its status
 * in the hosyu list is not Yet; the entry points turn these two fields into the percentage.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;
using Belririx.Masterdata.Battle;
using Belririx.Masterdata.Scenario;

namespace Belririx
{
public class Panel_BOX : MonoBehaviour {
public Transform Panel_BOX_Upper;
public Transform Panel_BOX_Middle;
public Transform Panel_BOX_Bottom;

	/// <summary>
	/// Both counters are reset by each entry point before SetupBattleStage adds to them.
	/// </summary>
	private int totalCount = 0;	// 総数
	private int gottonCount = 0;	// 取得数
	
	/// <summary>
	/// Prefab cached on first use by SetupBattleStage and reused for every icon after that.
	/// </summary>
	private GameObject Image_Box;

	// Use this for initialization
	void Start () {

	}
	
	// Update is called once per frame
	void Update () {
	
	}

	/// <summary>
	/// Clears all three rows so a second setup does not stack new icons on the old ones; the middle
	/// row's icons sit under each of Item01 to Item03's ImageBox.
	/// </summary>
	private void removeAllChildlen()
	{
		removeAllChildlen( Panel_BOX_Upper );
		for ( int i = 0; i < 3; i++ )
		{
			Transform item = Panel_BOX_Middle.FindChild( "Item0" + ( i + 1 ) );
			Transform image_box = item.FindChild( "ImageBox" );
			removeAllChildlen( image_box );
		}
		removeAllChildlen( Panel_BOX_Bottom );
	}

	private void removeAllChildlen( Transform trans )
	{
		// Destroy takes effect at the end of the frame, so childCount stays fixed during this loop
		// and each child is visited.
		for ( int i = 0; i < trans.childCount; i++ )
		{
			GameObject.Destroy( trans.GetChild( i ).gameObject );
		}
	}

	/// <summary>
	/// キャラ図鑑用のセットアップ
	/// </summary>
	public int SetupAcquired( Battle battle )
	{
		// logStart returns a callback; write(true) closes the log entry once setup completes.
		var write = MyApplication.Instance.LocalUserData.logStart( "SetupAcquired:battleid=" + battle.Id );
		totalCount = 0;
		gottonCount = 0;
		removeAllChildlen();
		var hosyu = new List<HosyuItem>();
		var stages = from st in Stage.All() where st.Battle.Id == battle.Id select st;
		foreach ( var st in stages )
		{
			// Runs before the acquired list is read, so the list reflects any daily reset for this
			// stage.
			MyApplication.Instance.ResetDailyBattleReward( st, battle );
			// Stages with no record get an empty list stored, so the lookup below cannot miss.
			if ( !MyApplication.Instance.AcquiredBattleRewardList.ContainsKey( st.Id.ToString() ) )
			{
				MyApplication.Instance.AcquiredBattleRewardList[st.Id.ToString()] = new List<int>();
			}
			var list = MyApplication.Instance.AcquiredBattleRewardList[st.Id.ToString()];
			// Every acquired id becomes a Gotton entry; kind and id are derived from it so check
			// can match both rewards and drops.
			var items = list.Select( acquireid =>
				{
					var item = new HosyuItem();
					item.type = HosyuItem.Type.Gotton;
					item.kind = HosyuItem.GetKind( acquireid );
					item.id = HosyuItem.AcquireIdToId( acquireid );
					return item;
				} );
			hosyu.AddRange( items );
		}
		SetupBattleStage( battle, hosyu );
		write( true );
		// Percentage in whole units by integer division, e.g. 7 of 9 obtained gives 700 / 9 = 77.
		// Returns 0 when no reward rows were built, since totalCount stays 0.
		return totalCount == 0 ? 0 : gottonCount * 100 / totalCount;
	}

	/// <summary>
	/// バトル図鑑用のセットアップ
	/// </summary>
	public int Setup( Battle battle, List<HosyuItem> hosyu )
	{
		totalCount = 0;
		gottonCount = 0;
		removeAllChildlen();
		SetupBattleStage( battle, hosyu );
		// Same integer percentage as SetupAcquired; a battle with no upper, middle or bottom
		// rewards makes totalCount 0 and this returns 0.
		return totalCount == 0 ? 0 : gottonCount * 100 / totalCount;
	}

	/// <summary>
	/// Matches battle rewards only against non-Drop entries, so a drop with the same numeric id is
	/// not mistaken for a reward; with no list or no match the reward counts as not obtained.
	/// </summary>
	HosyuItem.Type check( BattleReward rew, List<HosyuItem> hosyu )
	{
		if ( hosyu == null )
			return HosyuItem.Type.Yet;
		var reward = hosyu.Find( h => h.kind != HosyuItem.Kind.Drop && h.id == rew.Id.Get() );
		if ( reward != null )
			return reward.type;
		return HosyuItem.Type.Yet;
	}
	/// <summary>
	/// Drop counterpart of the check above: only Drop entries match, and a null list gives Yet.
	/// </summary>
	HosyuItem.Type check( DroptableDetail drop, List<HosyuItem> hosyu )
	{
		if ( hosyu == null )
			return HosyuItem.Type.Yet;
		var reward = hosyu.Find( h => h.kind == HosyuItem.Kind.Drop && h.id == drop.Id.Get() );
		if ( reward != null )
			return reward.type;
		return HosyuItem.Type.Yet;
	}

	void SetupBattleStage( Battle battle, List<HosyuItem> hosyu, bool isboss = true )
	{
		if ( Image_Box == null )
		{
			Image_Box = Resources.Load<GameObject>( "UI/Battle/Image_BOX" );
		}
		if ( battle == null )
		{
			// With no battle given, the first battle in the master data is shown.
			battle = Battle.All()[0];
		}

		var stages = (from s in Stage.All() where s.Battle.Id == battle.Id select s).ToArray();
		// The boss stage is taken to be the stage with the highest id, and the top and middle rows
		// only use its rewards; Max needs the battle to have at least one stage.
		var bossstage = stages.Max( s => s.Id.Get() );
		var sources = from rew in BattleReward.All() where rew.Stage.Id.Get() == bossstage select rew;

		// 上段
		int count = 0;
		foreach ( var rew in sources.Where( rew => rew.PerfectClear == PerfectClearType.Battle ) )
		{
			var image_box = GameObject.Instantiate( Image_Box ) as GameObject;
			var script = image_box.GetComponent<Image_BOX>();
			script.Setup( rew );
			// Upperのパネルをペアレントに設定
			image_box.transform.SetParent( Panel_BOX_Upper );
			image_box.transform.localScale = Image_BOX.Scale;
			var type = check( rew, hosyu );
			totalCount++;
			if ( type != HosyuItem.Type.Yet )
			{
				gottonCount++;
			}
			// Obtained event-point rewards are shown with Normal status instead of Gotton, but
			// they still count toward gottonCount above.
			if ( rew.RewardType == Belririx.Masterdata.Reward.RewardType.EventPoint )
			{
				if ( type == HosyuItem.Type.Gotton )
				{
					script.SetStatus( HosyuItem.Type.Normal );
				}
				else
				{
					script.SetStatus( type );
				}
			}
			else
			{
				script.SetStatus( type );
			}
			count++;
		}
		if ( count == 0 )
		{
			Panel_BOX_Upper.transform.parent.Find( "ItemNoneUpper" ).gameObject.SetActive( true );
		}
		else
		{
			Panel_BOX_Upper.transform.parent.Find( "ItemNoneUpper" ).gameObject.SetActive( false );
		}

		// 中段
		{
			// Lazy query that is run again on each Count and ElementAt call below.
			var lines = sources.Where( r => r.PerfectClear != PerfectClearType.Battle );
			
			if ( lines.Count() == 0 )
			{
				Panel_BOX_Middle.Find( "ItemNone" ).gameObject.SetActive( true );
				Panel_BOX_Middle.Find( "Item01" ).gameObject.SetActive( false );
				Panel_BOX_Middle.Find( "Item02" ).gameObject.SetActive( false );
				Panel_BOX_Middle.Find( "Item03" ).gameObject.SetActive( false );
			}
			else
			{
				Panel_BOX_Middle.Find( "ItemNone" ).gameObject.SetActive( false );
				Panel_BOX_Middle.Find( "Item01" ).gameObject.SetActive( true );
				Panel_BOX_Middle.Find( "Item02" ).gameObject.SetActive( true );
				Panel_BOX_Middle.Find( "Item03" ).gameObject.SetActive( true );
				// 段に報酬
				for ( int i = 0; i < 3; i++ )
				{
					var item = Panel_BOX_Middle.FindChild( "Item0" + ( i + 1 ) );
					var title = item.FindChild( "ContentsTitle" );
					var text_jouken = item.FindChild( "Text_jouken" );
					var cate = item.FindChild( "ContentsCate" );

					// Only three slots exist, so mission rewards past the third are neither shown
					// nor counted; slots beyond the reward count have their texts hidden.
					if ( i >= lines.Count() )
					{
						title.gameObject.SetActive( false );
						text_jouken.gameObject.SetActive( false );
						cate.gameObject.SetActive( false );
						continue;
					}
					title.gameObject.SetActive( true );
					text_jouken.gameObject.SetActive( true );
					cate.gameObject.SetActive( true );

					var rew = lines.ElementAt( i );
					var image_box = GameObject.Instantiate( Image_Box ) as GameObject;
					var script = image_box.GetComponent<Image_BOX>();
					script.Setup( rew );
					var image_box_parent = item.FindChild( "ImageBox" );
					image_box.transform.SetParent( image_box_parent );
					image_box.transform.localScale = Image_BOX.Scale;
					var type = check( rew, hosyu );
					totalCount++;
					if ( type != HosyuItem.Type.Yet )
					{
						gottonCount++;
					}
					script.SetStatus( type );
					// The mission name is a format string that receives RewardParam, for example a
					// required value.
					BaseScene.SetText( text_jouken, string.Format( belririx.BattleLogic3.MissionName( rew.PerfectClear.Value, false ), rew.RewardParam ) );
					image_box.transform.localPosition = Vector3.zero;
					// Scenario rewards have no quantity, so the title stays empty, ItemTitle goes
					// in the number field and the "x" is blanked.
					if ( rew.RewardType == Belririx.Masterdata.Reward.RewardType.Scenario )
					{
						BaseScene.SetText( title.FindChild( "Text_title" ), string.Empty );
						BaseScene.SetText( cate.FindChild( "CateBack/Text_cate" ), script.ItemName );
						BaseScene.SetText( cate.FindChild( "Text_cateNumb" ), script.ItemTitle );
						BaseScene.SetText( cate.FindChild( "Text_cateX" ), string.Empty );
					}
					else
					{
						BaseScene.SetText( title.FindChild( "Text_title" ), script.ItemTitle );
						BaseScene.SetText( cate.FindChild( "CateBack/Text_cate" ), script.ItemName );
						BaseScene.SetText( cate.FindChild( "Text_cateNumb" ), rew.RewardValue != null ? rew.RewardValue.Value.ToString() : string.Empty );
						BaseScene.SetText( cate.FindChild( "Text_cateX" ), "x" );
					}
				}
			}
		}
		// 下段
		count = 0;
		// Takes drop entries from the drop tables of every stage in the battle, not only the boss
		// stage.
		foreach ( var dir in from d in DroptableDetail.All() where stages.Any( stage => d.Droptable.Id == stage.Droptable.Id ) select d )
		{
			if ( dir.RewardId == null ) {
				continue;
			}
		    var image_box = GameObject.Instantiate(Image_Box) as GameObject;
			var script = image_box.GetComponent<Image_BOX>();
			// A missing reward value is shown as a quantity of 1.
			script.Setup( dir.RewardType.Value, dir.RewardId != null ? dir.RewardId.Value : 0, dir.RewardValue != null ? dir.RewardValue.Value : 1, false, false );
			// Bottomのパネルをペアレントに設定
			image_box.transform.SetParent( Panel_BOX_Bottom );
			image_box.transform.localScale = Image_BOX.Scale;
			image_box.transform.localPosition = Vector3.zero;
			var type = check( dir, hosyu );
			totalCount++;
			if ( type != HosyuItem.Type.Yet )
			{
				gottonCount++;
			}
			script.SetStatus( type );
			count++;

		}
		if ( count == 0 )
		{
			Panel_BOX_Bottom.transform.parent.Find( "ItemNoneBottom" ).gameObject.SetActive( true );
		}
		else
		{
			Panel_BOX_Bottom.transform.parent.Find( "ItemNoneBottom" ).gameObject.SetActive( false );
		}
	}
}
}
