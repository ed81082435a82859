// Stand-in for the device clipboard plug-in: keeps the copied text.
namespace NativeSystem
{
	public static class UniClipbord
	{
		public static string Text { get; private set; }

		public static void Copy (string text)
		{
			Text = text;
		}
	}
}
