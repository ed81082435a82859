/// <summary>
/// Player values that scripts put into their text, such as the player's name for $handle$.
/// </summary>
public class ParamWatcher
{
	static ParamWatcher instance;

	public static ParamWatcher Instance {
		get {
			if (instance == null) {
				instance = new ParamWatcher ();
			}
			return instance;
		}
	}

	/// <summary>
	/// The player's name as the server last sent it.
	/// </summary>
	public string Nickname ()
	{
		return MyApplication.Instance.GetPlayerObject ().Player.Name;
	}
}
