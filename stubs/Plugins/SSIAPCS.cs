// Stand-in for the in-app purchase plug-in (SSIAPCS). There is no store here: a purchase flow
// always ends unpaid (the player cancelled), and a recovery flow finds only a purchase that was
// paid but never finished (the program stopped before its receipt was answered).
// Only a test's own call to ApproveNextPurchaseForTest makes the next flow pay; its receipt names
// the store auth token (the server's transaction) it pays for.
namespace Global
{
	public static class SSIAPCS
	{
		// Flow states the callers read: 11 purchasing, 12 failed with LastError, 13 paid (receipt
		// ready), 21 store failure, 22 cancelled; 101 recovering, 102 nothing to recover, 103 an
		// unfinished purchase was found.
		public const int STATE_NONE = 0;

		public static bool IsOpened { get; private set; }
		public static bool IsAvaliable { get { return IsOpened; } }
		public static bool IsLoaded { get { return IsOpened; } }
		public static bool IsDone { get { return State == STATE_NONE; } }
		public static int State { get; private set; }
		public static int LastError { get; private set; }
		public static byte[] Receipt { get; private set; }
		public static string SkuFromIncompletePurchase { get; private set; }
		public static string StoreAuthToken { get; set; }

		private static bool approved;
		// a paid purchase whose FinishPurchase has not come yet; it outlives a restart
		private static string pendingSku;
		private static byte[] pendingReceipt;

		/// <summary>A new run of the program: no flow is under way (a paid, unfinished purchase stays
		/// for the recovery flow).</summary>
		public static void Open()
		{
			IsOpened = true;
			State = STATE_NONE;
			Receipt = null;
			approved = false;
		}

		public static void Close() { IsOpened = false; }

		public static void ApproveNextPurchaseForTest()
		{
			approved = true;
		}

		public static void StartPurchaseFlow(string sku)
		{
			if (approved)
			{
				approved = false;
				Receipt = System.Text.Encoding.UTF8.GetBytes(StoreAuthToken ?? "");
				pendingSku = sku;
				pendingReceipt = Receipt;
				State = 13;
			}
			else
			{
				State = 22;
			}
		}

		public static void StartIncompletePurchaseFlow()
		{
			if (pendingSku != null)
			{
				SkuFromIncompletePurchase = pendingSku;
				Receipt = pendingReceipt;
				State = 103;
			}
			else
			{
				State = 102;
			}
		}

		public static void FinishPurchase()
		{
			State = STATE_NONE;
			Receipt = null;
			pendingSku = null;
			pendingReceipt = null;
		}

		public static void ForceClearPurchase()
		{
			FinishPurchase();
		}

		public static void ClearLastError()
		{
			LastError = 0;
		}
	}
}
