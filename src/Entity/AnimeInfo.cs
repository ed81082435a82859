/*
 * Keeps a process-wide JSON table that is loaded once and looked up by tag. Load fills the static
 * mvData, first from a bundled resource when Constants.Instance.loadAnimeFromRes is set, and
 * otherwise through AssetLoader, then reports success through onEnd. Get and IsReady only read the
 * table, so Get returns null until Load has finished.
 */
using UnityEngine;
using System.Collections;

namespace Entity
{
	using LitJson;
	using System.Collections.Generic;

	public class AnimeInfo
	{
		public static JsonData mvData = null;

		//--------------------------------------------------------------------------------------------------------
		public static bool IsReady()
		{
			return (mvData != null);
		}

		public static JsonData Get(string streamTag)
		{
			if (mvData == null)
			{
				Debug.LogError("AnimeInfo.mvData is null");
				return null;
			}

			// A tag not in the table gives null, just as an unloaded table does.
			return mvData.ContainsKey(streamTag) ? mvData[streamTag] : null;
		}

		//--------------------------------------------------------------------------------------------------------
		public static IEnumerator Load(System.Action<bool> onEnd)
		{
			if (mvData == null)
			{
				// If the resource is missing or parses to null, the code falls through to the
				// download.
				if( Constants.Instance.loadAnimeFromRes ){
					var titles =  Resources.Load<TextAsset> ("WatchAnime/anime_titles");
					if (titles != null) {
						mvData = JsonMapper.ToObject (titles.text);
						if (mvData != null) {
							onEnd(true);
							yield break;
						}
					}
				}
				yield return AssetLoader.DownloadOperation<TextAsset>("Characters/Common/anime_titles", (TextAsset asset)=>
					{
						mvData = (asset != null) ? LitJson.JsonMapper.ToObject(asset.text) : null;
						if (mvData == null)
						{
							Debug.LogError("AnimeInfo.mvData load failed.");
							onEnd(false);
						}
						else
						{
							onEnd(true);
						}
					}
				);
			}
			else
			{
				// Data that is already loaded is reported as ready without being read again.
				onEnd(true);
			}
		}
	}
}
