using UnityEngine;

namespace CommonWindow
{
	/// <summary>
	/// Style of one speech balloon: kind, font and text colour.
	/// </summary>
	public class BalloonParameter
	{
		public BalloonKind Kind { get; set; }
		public string FontName { get; set; }
		public float FontSize { get; set; }
		public Color Color { get; set; }
		public float LineSpacing { get; set; }
	}
}
