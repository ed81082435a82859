using UnityEngine;

namespace CommonWindow
{
	/// <summary>
	/// Layout of one balloon kind: text scale, offsets, tail, and the quad mesh the balloon and its
	/// tail are drawn on.
	/// </summary>
	public abstract class SerifBalloonTraits
	{
		Texture2D leftTail;
		Texture2D rightTail;

		public virtual float Scale() { return 1.0f; }

		/// <summary>
		/// x is a fraction of the balloon width, y an offset in view units.
		/// </summary>
		public virtual Vector2 Position(int lineCount, int widthType) { return new Vector2(0, 0.3f); }

		public virtual Vector2 GetNamePlateDiffPosition(int lineCount, int widthType) { return Vector2.zero; }

		public virtual float GetBalloonShadowHeight() { return 0.01f; }

		public virtual float GetTailMarginY() { return 0.0f; }

		public virtual Vector2 GetTailSize() { return new Vector2(0.05f, 0.05f); }

		public void SetLeftTailTexture(Texture2D tex) { leftTail = tex; }
		public void SetRightTailTexture(Texture2D tex) { rightTail = tex; }
		public Texture2D GetLeftTailTexture() { return leftTail; }
		public Texture2D GetRightTailTexture() { return rightTail; }

		public int[] GetTriangles()
		{
			return new[] { 0, 1, 2, 2, 1, 3 };
		}

		/// <summary>
		/// A quad from pos (lower left) to pos + size at depth zpos.
		/// </summary>
		public Vector3[] GetVertices(Vector2 pos, float zpos, Vector2 size)
		{
			return new[] {
				new Vector3(pos.x, pos.y, zpos),
				new Vector3(pos.x, pos.y + size.y, zpos),
				new Vector3(pos.x + size.x, pos.y, zpos),
				new Vector3(pos.x + size.x, pos.y + size.y, zpos),
			};
		}

		public Vector2[] GetUv()
		{
			return new[] { new Vector2(0, 0), new Vector2(0, 1), new Vector2(1, 0), new Vector2(1, 1) };
		}

		/// <summary>
		/// The camera the balloons are drawn with.
		/// </summary>
		public virtual GameObject GetCameraObject(bool isScenarioScene)
		{
			return isScenarioScene ? GameObject.Find("Camera(DispClear)") : Camera.main.gameObject;
		}
	}

	public class TalkSerifBalloonTraits : SerifBalloonTraits
	{
		public override Vector2 GetNamePlateDiffPosition(int lineCount, int widthType) { return new Vector2(0, 0.01f); }
	}

	public class ThinkSerifBalloonTraits : SerifBalloonTraits
	{
		public override float GetTailMarginY() { return 0.01f; }
		public override Vector2 GetTailSize() { return new Vector2(0.06f, 0.06f); }
	}

	public class HomeSerifBalloonTraits : SerifBalloonTraits
	{
		public override Vector2 Position(int lineCount, int widthType) { return new Vector2(0, 0.25f); }
	}

	public class SpiritualSerifBalloonTraits : HomeSerifBalloonTraits
	{
	}
}
