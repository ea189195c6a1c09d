// Stand-in for the FiveRocks analytics SDK: records the events in memory, sends nothing.
using System.Collections.Generic;

namespace FiveRocksUnity
{
	public static class FiveRocks
	{
		/// <summary>Every event tracked, as "category/name/..." text, oldest first.</summary>
		public static readonly List<string> Events = new List<string>();

		public static void TrackEvent(string category, string name, params object[] values)
		{
			Events.Add(category + "/" + name + (values.Length > 0 ? "/" + string.Join("/", values) : ""));
		}

		public static void TrackPurchase(string productId, string currency, double price, string campaignId)
		{
			Events.Add("Purchase/" + productId + "/" + currency + "/" + price);
		}

		public static void SetUserCohortVariable(int index, string value)
		{
			Events.Add("Cohort/" + index + "/" + value);
		}

		public static void SetAppDataVersion(string version)
		{
			Events.Add("AppDataVersion/" + version);
		}
	}
}
