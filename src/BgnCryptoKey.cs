using LitJson;

/// <summary>
/// What the video player is handed to play one stream: the stream's tag and its entry in the anime
/// titles (Entity.AnimeInfo). It holds what it finds and decodes nothing.
/// </summary>
public class BgnCryptoKey
{
	public string Tag { get; private set; }
	public JsonData Stream { get; private set; }

	/// <summary>
	/// False when the anime titles are not loaded or have no entry for the tag.
	/// </summary>
	public bool Setup (string tag)
	{
		Tag = tag;
		Stream = (Entity.AnimeInfo.IsReady () && Entity.AnimeInfo.mvData.ContainsKey (tag)) ? Entity.AnimeInfo.Get (tag) : null;
		return Stream != null;
	}
}
