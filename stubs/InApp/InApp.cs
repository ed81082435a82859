// Stand-in for the in-app billing plug-in (namespace InApp, which the game names but calls nothing from): no store here, so nothing is ever paid; only a test's own call can mark a product paid.
using System;
using System.Collections.Generic;

namespace InApp
{
	public static class Billing
	{
		static readonly HashSet<string> paidForTests = new HashSet<string> ();

		/// <summary>Whether productId is paid: false, unless a test marked it with TestMarkPaid.</summary>
		public static bool IsPurchased (string productId) => productId != null && paidForTests.Contains (productId);

		/// <summary>A purchase attempt: there is no store, so it fails (onResult(false, reason)) unless a test marked the product paid.</summary>
		public static void Purchase (string productId, Action<bool, string> onResult)
		{
			bool paid = IsPurchased (productId);
			onResult?.Invoke (paid, paid ? null : "billing is not available");
		}

		/// <summary>Test hook: marks productId paid (or unpaid again). Only tests call this.</summary>
		public static void TestMarkPaid (string productId, bool paid = true) { if (paid) paidForTests.Add (productId); else paidForTests.Remove (productId); }
	}
}
