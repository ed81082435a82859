// Stand-in for the Partytrack analytics SDK: records the payments it is given, sends nothing.
using System.Collections.Generic;

public static class Partytrack
{
	public static readonly List<string> Payments = new List<string> ();

	public static void sendPayment (string item, int count, string currency, double price)
	{
		Payments.Add (item + " x" + count + " " + price + " " + currency);
	}
}
