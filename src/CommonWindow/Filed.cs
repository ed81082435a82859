/*
 * Plain data holder pairing a float id and float item with a text string.
 */
namespace CommonWindow
{
	public class Filed
	{
		public float id;
		public string text;
		public float item;
	}
}
