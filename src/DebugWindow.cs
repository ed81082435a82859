/// <summary>
/// The development settings callers read through the `dgw` alias: the sound volumes and frame
/// rate of the saved options.
/// </summary>
public static class DebugWindow
{
	public static float SeVolume { get { return MyApplication.Instance.GetOptionData ().SeVolume; } }

	public static float VoiceVolume { get { return MyApplication.Instance.GetOptionData ().VoiceVolume; } }

	public static float BgmVolume { get { return MyApplication.Instance.GetOptionData ().BgmVolume; } }

	public static void setFps ()
	{
		MyApplication.Instance.GetOptionData ().setFps ();
	}
}
