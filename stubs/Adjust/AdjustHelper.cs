// Stand-in for the Adjust analytics SDK helper: records the events it is given, sends nothing.
using System.Collections.Generic;

public class AdjustHelper
{
	public static readonly AdjustHelper Instance = new AdjustHelper ();

	public readonly List<string> Events = new List<string> ();

	public void PurchaseEvent (int amount, string signature)
	{
		Events.Add ("purchase " + amount);
	}
}
