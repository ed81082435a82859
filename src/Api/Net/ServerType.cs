namespace Api.Net
{
	/// <summary>
	/// The servers the client can talk to; the number is also the slot of LocalUserOperate.
	/// </summary>
	public enum ServerType
	{
		Production,
		Staging,
		DevelopServer,
		UserServer,
		MasterServer,
		DevelopGustServer2,
	}
}
