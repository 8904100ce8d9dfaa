// Stand-in for the billing plug-in (ZenmeNix.StorePlugin): no store is reachable, so it answers unpaid, one frame after each request.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace ZenmeNix
{
	public class StoreProduct
	{
		public string ProductId { get; set; }
		public float Price { get; set; }
		public string FormattedPrice { get; set; }
	}

	public class StorePlugin : MonoBehaviour
	{
		public static event Action<List<StoreProduct>> ProductListRecievedEvent;
		public static event Action<string> PurchaseSuccessfulEvent;
		public static event Action PurchaseCanceledEvent;
		public static event Action PurchaseFailedEvent;
		public static event Action<string> PurchaseRestoredEvent;
		public static event Action RestoreSuccessfulEvent;
		public static event Action RestoreFailedEvent;

		static StorePlugin instance;

		// What the store returned: nothing, as no store answers here.
		readonly List<StoreProduct> products = new List<StoreProduct>();
		// Answers due on the next frame, with the product they concern (null for none).
		readonly List<KeyValuePair<string, Action>> pending = new List<KeyValuePair<string, Action>>();

		// Lives on its own kept GameObject; made again after the host destroyed everything.
		public static StorePlugin Instance
		{
			get
			{
				if(instance == null)
				{
					GameObject go = new GameObject("StorePlugin");
					DontDestroyOnLoad(go);
					instance = go.AddComponent<StorePlugin>();
				}
				return instance;
			}
		}

		public void StartService(IEnumerable<string> productIds, string publicKey)
		{
			Debug.Log("StorePlugin: service started with keys " + string.Join(", ", productIds) + " (public key " + publicKey + ")");
			pending.Add(new KeyValuePair<string, Action>(null, () =>
			{
				Debug.Log("StorePlugin: product list received with " + products.Count + " products");
				if(ProductListRecievedEvent != null)
					ProductListRecievedEvent(new List<StoreProduct>(products));
			}));
		}

		public StoreProduct GetProduct(string productId)
		{
			return products.Find(p => p.ProductId == productId);
		}

		public void PurchaseProduct(string productId)
		{
			Debug.Log("StorePlugin: purchase of " + productId + " requested; no store here, it fails");
			pending.Add(new KeyValuePair<string, Action>(productId, () =>
			{
				if(PurchaseFailedEvent != null)
					PurchaseFailedEvent();
			}));
		}

		public void RestoreTransactions()
		{
			Debug.Log("StorePlugin: restore requested; no purchases to restore");
			pending.Add(new KeyValuePair<string, Action>(null, () =>
			{
				if(RestoreFailedEvent != null)
					RestoreFailedEvent();
			}));
		}

		// For tests only: the store answers that productId was paid (replacing a pending failure for it).
		public void AnswerPaidForTest(string productId)
		{
			pending.RemoveAll(p => p.Key == productId);
			Debug.Log("StorePlugin: test answers purchase of " + productId + " paid");
			if(PurchaseSuccessfulEvent != null)
				PurchaseSuccessfulEvent(productId);
		}

		void Update()
		{
			if(pending.Count == 0)
				return;
			var due = pending.ToArray();
			pending.Clear();
			foreach(var answer in due)
				answer.Value();
		}
	}
}
