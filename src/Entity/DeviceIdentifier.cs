/*
 * Holds a single string identifier for the device.
 */
namespace Entity
{
	/// <summary>
	/// 端末識別子です。
	/// </summary>
	public class DeviceIdentifier
	{
		public DeviceIdentifier()
		{
		}

		public string Id { get; set; }
	}
}
