using System;
using Shand;

namespace BranoTo
{
	public static class CommandUtility
	{
		/// <summary>
		/// Maps a script's animation name ("SineInOut", "Linear", ...) to its easing pattern; an
		/// empty or unknown name gives Linear.
		/// </summary>
		public static EasingPattern stringToAnimationPattern(string animationKind)
		{
			EasingPattern pattern;
			if (string.IsNullOrEmpty(animationKind) || !Enum.TryParse(animationKind, out pattern))
			{
				return EasingPattern.Linear;
			}
			return pattern;
		}
	}
}
