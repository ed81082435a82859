/*
 * Holds a device's authentication credentials; Clear resets both to null.
 */
namespace Entity
{
	/// <summary>
	/// 認証情報です。
	/// </summary>
	public class Auth
	{
		public Auth()
		{
		}

		public string DeviceId { get; set; }

		public string SecretKey { get; set; }

		public void Clear()
		{
			DeviceId = null;
			SecretKey = null;
		}
	}
}
