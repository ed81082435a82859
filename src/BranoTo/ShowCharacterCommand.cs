using System.Collections.Generic;

namespace BranoTo
{
	/// <summary>
	/// Shows or hides a loaded cast member, placing it first when a position is given.
	/// </summary>
	public class ShowCharacterCommand
	{
		public void Act(string cid, bool isShow, string position, PositionCommand positionCommand, Dictionary<string, CharModelInfo> castDic)
		{
			CharModelInfo cast;
			if (!castDic.TryGetValue(cid, out cast) || cast.go == null)
			{
				return;
			}
			if (isShow && !string.IsNullOrEmpty(position) && positionCommand.hasPosition(position))
			{
				positionCommand.SetCharacterPosition(cid, position, castDic);
				cast.positionName = position;
			}
			cast.go.SetActive(isShow);
		}

		public bool IsVisible(string cid, Dictionary<string, CharModelInfo> castDic)
		{
			CharModelInfo cast;
			return castDic.TryGetValue(cid, out cast) && cast.go != null && cast.go.activeSelf;
		}
	}
}
