using UnityEngine;

/// <summary>
/// The device's battery charge for the system menu.
/// </summary>
public class BatteryInfo
{
	static BatteryInfo instance;

	public static BatteryInfo Instance {
		get {
			if (instance == null) {
				instance = new BatteryInfo ();
			}
			return instance;
		}
	}

	/// <summary>
	/// The charge in percent, 0 to 100.
	/// </summary>
	public int level ()
	{
		return (int)(SystemInfo.batteryLevel * 100);
	}
}
