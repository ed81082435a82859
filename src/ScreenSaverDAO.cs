/// <summary>
/// The idle settings of the saved options (Entity.Option) that the home screen reads.
/// </summary>
public static class ScreenSaverDAO
{
	static Entity.Option option { get { return MyApplication.Instance.GetOptionData (); } }

	public static bool EnableScreenSaver { get { return option.EnableScreenSaver; } }
	public static float ScreenSaverTimeSec { get { return option.ScreenSaverTimeSec; } }
	public static bool EnableSleep { get { return option.EnableSleep; } }
	public static float SleepTimeSec { get { return option.SleepTimeSec; } }

	public static void setFps ()
	{
		option.setFps ();
	}
}
