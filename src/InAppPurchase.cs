using UnityEngine;
using System;
using System.Collections.Generic;
using HTTP = ZaldeTia.HTTP;

#if UNITY_ANDROID
using MiniJSON;
#endif

public class InAppPurchase
{
	public string productId;
	public string transactionId;

	public InAppPurchase(GooglePurchase purchase)
	{
		productId = purchase.productId;
		transactionId = purchase.orderId;
	}

	public static string basePath = "/in_app_purchase";

	public static void Initialize(Action<InAppPurchase, int, int> onRestoreSuccess)
	{
		#if UNITY_ANDROID
			GooglePlay.Initialize(onRestoreSuccess);
			Debug.Log("Initialized InAppPurchase for Android");
		#endif
	}

	public static void ProductList(Action<List<InAppProduct>> onSuccess = null, Action<string> onError = null)
	{
		#if UNITY_ANDROID
			GooglePlay.ProductList(onSuccess, onError);
		#endif
	}

	public static void Purchase(InAppProduct product, Action<InAppPurchase, int, int> onSuccess = null, Action<HTTP> onError = null, Action onCancel = null)
	{
		#if UNITY_ANDROID
			GooglePlay.PurchaseProduct(product, onSuccess, onError, onCancel);
		#endif
	}
	
	public class GooglePlay
	{
		private static Action<List<InAppProduct>> productListSuccessCallback;
		private static Action<string> productListFailureCallback;
		public static Action<InAppPurchase, int> productPurchaseSuccessCallback;		
		public static Action<string> productPurchaseFailureCallback;
		
		static bool eventInitialized = false;
		static Queue<GooglePlayJob> jobs = new Queue<GooglePlayJob>();
		static Action<InAppPurchase, int, int> onRestoreSuccess;
		
		static GooglePlayJob currentJob;
		
		public static void Initialize(Action<InAppPurchase, int, int> onRestoreSuccess)
		{
			if (!eventInitialized) {
				// Listens to all the billing events.
				GoogleIABManager.billingSupportedEvent += billingSupportedEvent;
				GoogleIABManager.billingNotSupportedEvent += billingNotSupportedEvent;
				GoogleIABManager.queryInventorySucceededEvent += queryInventorySucceededEvent;
				GoogleIABManager.queryInventoryFailedEvent += queryInventoryFailedEvent;
				GoogleIABManager.purchaseSucceededEvent += purchaseSucceededEvent;
				GoogleIABManager.purchaseFailedEvent += purchaseFailedEvent;
				GoogleIABManager.consumePurchaseSucceededEvent += consumePurchaseSucceededEvent;
				GoogleIABManager.consumePurchaseFailedEvent += consumePurchaseFailedEvent;
				
				GoogleIAB.init(NativeConfig.GooglePlay.publicKey);
				eventInitialized = true;
			}
			
			GooglePlay.onRestoreSuccess = onRestoreSuccess;
		}

        static void billingSupportedEvent()
        {
            Debug.Log("billingSupportedEvent");
        }

        static void billingNotSupportedEvent(string error)
        {
            Debug.Log("billingNotSupportedEvent: " + error);
        }

        public static void ProductList(Action<List<InAppProduct>> onSuccess= null, Action<string> onError = null)
        {
            Debug.Log("Product List");
            productListSuccessCallback = onSuccess;
            productListFailureCallback = onError;

            WWWForm form = new WWWForm();
            form.AddField("unity", "1");
            form.AddField("platform", "google_play");
            Net.HTTP.Get(InAppPurchase.basePath, form, (HTTP http) => {
                Debug.Log("List of Products: " + http.response.DataAsText);
                List<string> skus = Prime31.JsonExtensions.listFromJson(http.response.DataAsText).ConvertAll((object s) => (string)s);
                GoogleIAB.queryInventory(skus.ToArray());
            });
        }

        static void queryInventorySucceededEvent(List<GooglePurchase> purchases, List<GoogleSkuInfo> skus)
        {
            Debug.Log(string.Format("queryInventorySucceededEvent. total purchases: {0}, total skus: {1}", purchases.Count, skus.Count));
            List<InAppProduct> products = new List<InAppProduct>();
            foreach (GoogleSkuInfo gki in skus)
            {
                products.Add(new InAppProduct(gki));
            }

			// Consume all owned products
			if (purchases.Count > 0) {
				foreach (GooglePurchase purchase in purchases) {
                    sendPurchaseToServer(purchase, onRestoreSuccess);
                }
			}
			
			if (GooglePlay.productListSuccessCallback != null)
			{
				GooglePlay.productListSuccessCallback(products);
			}

            ClearProductListCallbacks();
        }

        static void queryInventoryFailedEvent(string error)
        {
            Debug.Log("queryInventoryFailedEvent: " + error);
            if (GooglePlay.productListFailureCallback != null)
			{
				GooglePlay.productListFailureCallback(error);
			}

            ClearProductListCallbacks();
        }
		
		static void ClearProductListCallbacks() {
			productListSuccessCallback = null;
			productListFailureCallback = null;
		}

        public static void PurchaseProduct(InAppProduct product, Action<InAppPurchase, int, int> onSuccess = null, Action<HTTP> onError = null, Action onCancel = null)
        {
            Debug.Log(string.Format("Enqeue Purchase: {0}", product.productId));
			EnqueueJob(new GooglePlayJob(product, onSuccess, onError, onCancel));
        }
        
		static void purchaseSucceededEvent(GooglePurchase purchase)
		{
			Debug.Log(string.Format("purchaseSucceededEvent: {0}", purchase));
			sendPurchaseToServer(purchase, currentJob.onSuccess, currentJob.onError, currentJob.onCancel);
		}
		
		static void sendPurchaseToServer(GooglePurchase purchase, Action<InAppPurchase, int, int> onSuccess = null, Action<HTTP> onError = null, Action onCancel = null)
		{
			WWWForm form = new WWWForm();
			form.AddField("platform", "google_play");
			form.AddField("receipt", purchase.originalJson);
			form.AddField("signature", purchase.signature);
			
			Func<HTTP, bool> onFail = (HTTP http) => {
				// Successful response is usually empty
				if (http == null)
					return true;
				
				Debug.Log("IAP Error: " + http.response.StatusCode + " " + http.response.Message);
				if (onError != null)
					onError(http);
				
				// Continue on parsing response
				return false;
			};
			
			Net.HTTP.PostAndParse<ServerReceipt>(basePath + "/dispense.json", form, (ServerReceipt receipt) => {
				Debug.Log(string.Format("Enqueue purchase: {0}", purchase.productId));
				EnqueueJob(new GooglePlayJob(new InAppPurchase(purchase), receipt, onSuccess, onError, onCancel));
			}, null, onFail);
		}
		
		static void EnqueueJob(GooglePlayJob job)
		{
			jobs.Enqueue(job);
			Debug.Log(string.Format("Queue: {0} purchases and consumptions left", jobs.Count));
			if (jobs.Count <= 1)
				DequeueJob();
		}
		
		static void DequeueJob()
		{
			currentJob = null;
			if (jobs.Count > 0) {
				currentJob = jobs.Dequeue();
				switch (currentJob.jobType) {
					case GooglePlayJob.JobType.Purchase:
						Debug.Log(string.Format("Dequeue Purchase: {0}", currentJob.product.productId));
						GoogleIAB.purchaseProduct(currentJob.product.productId);
						break;
					case GooglePlayJob.JobType.Consume:
						Debug.Log(string.Format("Dequeue Consumption: {0}", currentJob.purchase.productId));
						GoogleIAB.consumeProduct(currentJob.purchase.productId);
						break;
					default:
						Debug.Log("Undefined job... moving to next job");
						DequeueJob();
						break;
				}
			} else {
				Debug.Log("No jobs left in queue");
			}
		}

        static void purchaseFailedEvent(string error)
        {
            Debug.Log("purchaseFailedEvent: " + error);
			
			// User cancelled
			if (error.Contains("-1005:"))
				if (currentJob.onCancel != null)
					currentJob.onCancel();

			if (currentJob.onError != null)    
				currentJob.onError(null);
            
			DequeueJob();
        }

        static void consumePurchaseSucceededEvent(GooglePurchase purchase)
        {
			Debug.Log("consumePurchaseSucceededEvent: " + purchase);
			if (currentJob.onSuccess != null)
				currentJob.onSuccess(new InAppPurchase(purchase), currentJob.receipt.amount, currentJob.receipt.bonusAmount);
			
			DequeueJob();
        }

        static void consumePurchaseFailedEvent(string error)
        {
            Debug.Log("consumePurchaseFailedEvent: " + error);
			if (currentJob.onError != null)
				currentJob.onError(null);

			DequeueJob();
        }
	}
		
	public class GooglePlayJob
	{
		public enum JobType { Purchase, Consume }
		public JobType jobType;
		public InAppProduct product;
		public InAppPurchase purchase;
		public ServerReceipt receipt;
		public Action<InAppPurchase, int, int> onSuccess;
		public Action<HTTP> onError;
		public Action onCancel;

		public GooglePlayJob(InAppProduct product, Action<InAppPurchase, int, int> onSuccess, Action<HTTP> onError, Action onCancel)
		{
			jobType = JobType.Purchase;
	
			this.product = product;
			this.onSuccess = onSuccess;
			this.onError = onError;
			this.onCancel = onCancel;
		}
		
		public GooglePlayJob(InAppPurchase purchase, ServerReceipt receipt, Action<InAppPurchase, int, int> onSuccess, Action<HTTP> onError, Action onCancel)
		{
			jobType = JobType.Consume;

			this.purchase = purchase;
			this.receipt = receipt;

			this.onSuccess = onSuccess;
			this.onError = onError;
			this.onCancel = onCancel;
		}
	}

	public class ServerReceipt
	{
		public string productId;
		public int amount;
		public int bonusAmount;
		public int price;
	}
}
