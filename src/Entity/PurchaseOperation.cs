/*
 * Keeps a small stored list of purchase records (receipt, signature, sku id) in one storage file.
 * Save appends a record and rewrites the list, Load reads the list, and Remove deletes one record
 * by its saved timestamp.
 */
using System;
using System.Collections.Generic;
namespace Entity
{
	public class PurchaseOperation {
		public class Purchase
		{
            public string receipt;

            public string signature;

            public int skuId;

            // 保存した日付.
            public string date;
		}

		public static string GetFilename()
		{
		    return "purchase.temp";
		}

		/// <summary>
		/// The returned timestamp, to the second in yyyyMMddHHmmss form, is the key Remove expects.
		/// Two saves in the same second share a key, and Remove then drops only the first.
		/// </summary>
		public static string Save(string receipt, string signature, int skuId)
		{
		    List<Purchase> purchases = Load();
		    var purchase = new Purchase() {
		        receipt=receipt,
		        signature=signature,
		        skuId=skuId,
                date = DateTime.Now.ToString("yyyyMMddHHmmss"),
            };

            purchases.Add(purchase);

            Storage.Save(GetFilename(), purchases);
            return purchase.date;
		}

		public static List<Purchase> Load()
		{
		    List<Purchase> purchases = new List<Purchase>();
            Storage.Load(GetFilename(), out purchases);

		    if (purchases == null)
		    {
		        return new List<Purchase>();
		    }

		    return purchases;
		}

		public static void Remove(string date)
		{
		    List<Purchase> purchases = Load();
            Purchase purchase = purchases.Find(d => d.date == date);
            if (purchase != null)
            {
                purchases.Remove(purchase);
                Storage.Save(GetFilename(), purchases);
            }
		}
	}
}
