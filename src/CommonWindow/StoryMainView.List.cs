/*
 * Fills the story view's scroll lists. OpenedIds collects the ids of the player's opened (or
 * cleared) stories of one type from the game server. setupRootStory makes one StoryCell per
 * chapter. setupSubStoryList makes one StoryPlate per episode and compares with eventEnable, the
 * open state remembered per tag from the last build, to find newly opened plates. Both coroutines
 * clear storyListReady and storyListStandby first, set Ready once the cells exist, and set Standby
 * when scrollPosSet calls back.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Belririx.Masterdata.Story;

namespace CommonWindow
{
	/// <summary>
	/// Builds the chapter (root) list and the episode (plate) lists of the story view.
	/// </summary>
	public partial class StoryMainView
	{
		/// <summary>
		/// With clearedOnly, only stories whose Cleared value is nonzero count. Any story type
		/// other than the three named ones reads the SpecialStory id.
		/// </summary>
		int[] OpenedIds(StoryType storyType, bool clearedOnly = false)
		{
			var opened = Belririx.GameServer.Instance.OpendStories.Where(s => s.StoryType == storyType && (!clearedOnly || s.Cleared.Value != 0));
			switch (storyType)
			{
				case StoryType.StoryType: return opened.Select(s => s.MainStory.Id.Get()).ToArray();
				case StoryType.QuestType: return opened.Select(s => s.EventStory.Id.Get()).ToArray();
				case StoryType.EpisodeType: return opened.Select(s => s.EpisodeStory.Id.Get()).ToArray();
				default: return opened.Select(s => s.SpecialStory.Id.Get()).ToArray();
			}
		}

		/// <summary>
		/// One cell per chapter, showing cleared/total episodes; a main chapter with nothing
		/// opened is shown disabled.
		/// </summary>
		private IEnumerator setupRootStory(IEnumerable<StoryRoot> rootlist, Mode rootMode, Mode mainMode)
		{
			storyListReady = false;
			storyListStandby = false;
			ScrollRect scrollview = Prefab[rootMode].FindChild("ScrollView").GetComponent<ScrollRect>();
			Transform content = Prefab[rootMode].FindChild("ScrollView/Viewport/ScrollContent");
			BaseScene.DestroyAllChildlen(content);
			nowScrollview = scrollview;

			// Both id sets use the story type mapped from mainMode, not from rootMode.
			int[] openIds = OpenedIds(toStoryType[mainMode]);
			int[] clearedIds = OpenedIds(toStoryType[mainMode], true);
			// StoryMain counts chapters against all main stories, and every other mode counts them
			// against the event quests.
			MainStory[] subA = mainMode == Mode.StoryMain ? MainStory.All() : MainStory.AllEventQuest();
			int firstEnable = -1;
			int index = 0;
			foreach (var st in rootlist)
			{
				var subs = subA.Where(s => s.RootTag == st.TagName).ToArray();
				// Counts are per chapter. For example, 5 episodes with 3 opened and 2 cleared give
				// the cell {2, 5}.
				int opened = subs.Count(s => openIds.Contains(s.Id.Get()));
				// Only main-story chapters can be disabled. Event chapters stay enabled even when
				// nothing is opened.
				bool disable = mainMode == Mode.StoryMain && opened == 0;
				bool anime = subs.Any(s => s.TagName.Contains("anime_") && openIds.Contains(s.Id.Get()));

				GameObject cell = Instantiate(Resources.Load<GameObject>("UI/story/StoryCell"));
				cell.transform.SetParent(content, false);
				cellButtonMake(cell, rootMode, st, new[] { subs.Count(s => clearedIds.Contains(s.Id.Get())), subs.Length }, anime, disable);
				// firstEnable is the index of the first enabled cell, or -1 when none is, and
				// scrollPosSet receives it.
				if (!disable && firstEnable < 0)
				{
					firstEnable = index;
				}
				index++;
			}
			storyListReady = true;
			yield return scrollPosSet(rootMode, firstEnable, scrollview, () => { storyListStandby = true; });
		}

		/// <summary>
		/// One plate per episode of the chapter rootTag (all of them when rootTag is empty) for the
		/// current heroine; plates opened since the list was last shown go to PerformList.
		/// </summary>
		private IEnumerator setupSubStoryList(MainStory[] subA, string rootTag, Mode target, int[] openIds)
		{
			storyListReady = false;
			storyListStandby = false;
			PerformList.Clear();
			ScrollRect scrollview = Prefab[target].FindChild("ScrollView").GetComponent<ScrollRect>();
			Transform content = Prefab[target].FindChild("ScrollView/Viewport/ScrollContent");
			BaseScene.DestroyAllChildlen(content);
			nowScrollview = scrollview;

			// The enum name of currentTrinary, lowercased, is matched against each episode's Cid.
			// Episodes with Cid "all" show for every heroine.
			string cid = System.Enum.GetName(typeof(Trinaries), currentTrinary).ToLower();
			var subs = subA.Where(s => (string.IsNullOrEmpty(rootTag) || s.RootTag == rootTag)
				&& (s.Cid == "all" || s.Cid == cid) && inSchedule(s.StartDate, s.EndDate)).OrderBy(s => s.Order);
			int firstEnable = -1;
			int index = 0;
			foreach (var sub in subs)
			{
				bool enable = openIds.Contains(sub.Id.Get());
				GameObject plate = Instantiate(Resources.Load<GameObject>("UI/story/StoryPlate"));
				plate.transform.SetParent(content, false);
				GameObject panel = plate.transform.FindChild("StoryPanel").gameObject;

				bool seen;
				// A plate counts as newly opened only when its tag was recorded as closed on an
				// earlier build. A tag seen for the first time is not counted, so the first
				// showing plays no unlock effect.
				bool newlyOpened = enable && eventEnable.TryGetValue(sub.TagName, out seen) && !seen;
				// The state is stored on every build, so each plate's unlock effect plays only
				// once.
				eventEnable[sub.TagName] = enable;
				if (newlyOpened)
				{
					// Drawn locked here; PlatePerformer unlocks it with the effect.
					PerformList.Add(plate, sub);
					setPlateParameter(toStoryType[target], sub, panel, openIds, target, scrollview, false);
				}
				else
				{
					setPlateParameter(toStoryType[target], sub, panel, openIds, target, scrollview, enable);
				}
				// The index follows the sorted order and includes newly opened plates, even though
				// they are drawn locked.
				if (enable && firstEnable < 0)
				{
					firstEnable = index;
				}
				index++;
			}
			// getNextMainStoryStatus runs only for the main story, and only when something was
			// newly opened.
			if (target == Mode.StoryMain && PerformList.Count > 0)
			{
				getNextMainStoryStatus(rootTag);
			}
			storyListReady = true;
			yield return scrollPosSet(target, firstEnable, scrollview, () => { storyListStandby = true; });
		}
	}
}
