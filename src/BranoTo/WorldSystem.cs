/*
 * Five enums for connection, text playback, text timing, draw order and play mode; all start at
 * zero, so each defaults to its first member.
 */
using UnityEngine;


namespace BranoTo
{
	public enum ConnectionKind {
		WebSocket,
		WebView,	// ライト表示、チャットなど
	}

    public enum TextPlayMode {
        Skip,
        Auto,
        Limit,
        Tap
    }

    public enum TextDurationMode {
        Default,
        Voice,
        Word,
        DurationFrame,
    }

	public enum DrawOrder{
		Background  = 0,
		Overray     = 1,
		Middle      = 2
	}

	public enum CurrentPlayMode
	{
		Default = 0,
		AutoOn,
		AutoOff,
	}


}
