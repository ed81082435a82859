/*
 * Puts a downloaded picture into an Image as a sprite covering the whole texture, with a centred
 * pivot. The caller supplies the download function. While it runs, the executor's LoadingWait is
 * true so the scenario holds. The completion callback sets the sprite, shows the Image, clears
 * LoadingWait and then runs onComplete. The executor may be null, in which case nothing is held.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace BranoTo
{
	/// <summary>
	/// Loads a background (or still) picture into an Image; the script waits (LoadingWait) until
	/// the picture is set.
	/// </summary>
	public class SetBackgroundCommand
	{
		/// <summary>
		/// Records the last requested file name. It is set before the load finishes and even when
		/// the picture turns out to be missing.
		/// </summary>
		string backgroundName = string.Empty;

		public string GetBackgroundName()
		{
			return backgroundName;
		}

		public void Act(ScenarioExecutor executor, Image image, string fileName, Action<string, Action<UnityEngine.Object>> download, bool isStill)
		{
			Act(executor, image, fileName, download, null, isStill);
		}

		public void Act(ScenarioExecutor executor, Image image, string fileName, Action<string, Action<UnityEngine.Object>> download, Action onComplete = null, bool isStill = false)
		{
			backgroundName = fileName;
			if (executor != null)
			{
				executor.LoadingWait = true;
			}
			// The file name is appended to a fixed folder, so "abc" loads
			// "BundleResources/Individual/BackGround/abc".
			download(string.Format("BundleResources/Individual/BackGround/{0}", fileName), obj =>
			{
				Texture2D tex = obj as Texture2D;
				if (tex != null)
				{
					image.sprite = Sprite.Create(tex, new Rect(0f, 0f, tex.width, tex.height), new Vector2(0.5f, 0.5f));
				}
				else
				{
					Debuglogger.LogError("background not found " + fileName);
				}
				// The Image is shown and LoadingWait cleared even when the object was not a
				// Texture2D. The script therefore never stalls on a missing picture, and the Image
				// keeps its previous sprite.
				image.gameObject.SetActive(true);
				if (executor != null)
				{
					executor.LoadingWait = false;
				}
				if (onComplete != null)
				{
					onComplete();
				}
			});
		}
	}
}
