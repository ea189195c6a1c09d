/*
 * Builds a static cache of intensify-time assets from Storage and wraps each one in Data. The
 * cache holds two views: Map, keyed by code, and DisplayList, in storage enumeration order. Open
 * must run before GetData, since GetData reads Map directly and Map is null until then. Close
 * clears both views and resets the flags.
 */
using System.Collections.Generic;
using com.quaretra.project.client.model.asset;
using com.quaretra.project.app.util;
using com.quaretra.project.client.storage;
using Ext.Collection.AntiGC;

namespace com.quaretra.project.app.control.contents
{
	public class IntensifyTimeDataControl
	{
		#region default

		const string CLASSNAME = "IntensifyTimeDataControl";

		#endregion


		#region open & close

		public static bool IsOpened {get;private set;}
		public static bool IsLoaded {get;private set;}
		public static void Open () 
		{	
			// Calling Close first discards any earlier cache, so reopening rebuilds both
			// collections from current storage.
			Close ();
			IsOpened = true;

			int len = Storage <short, IntensifyTimeData>.Count;
			Map = new Dictionary<short, Data > (len);
			DisplayList = new FastArray <Data> (len);
			foreach (var pair in Storage <short, IntensifyTimeData>.KeyValues) 
			{
				var data = new Data (pair.Value);
				Map.Add (pair.Key, data);
				DisplayList.Add (data);
			}

			IsLoaded = true;
		}
		public static void Close () 
		{
			if (IsOpened) 
			{
				IsOpened = false;
				IsLoaded = false;
				Map = null;
				DisplayList = null;
			}
		}

		#endregion


		#region data & function 

		public static Dictionary<short, Data> Map {get; private set;}
		public static FastArray<Data> DisplayList {get; private set;}
		public static Data GetData (short code) 
		{
			// Negative codes return null without a lookup, and unknown codes also return null.
			if (0 > code) return null;
			Data data;
			if (Map.TryGetValue (code, out data)) 
				return data; 
			else 
				return null;
		}

		#endregion

		#region Data

		public class Data
		{		
			public Data (IntensifyTimeData asset)
			{
				Asset = asset;
			}
			public IntensifyTimeData Asset {get;private set;}
			/// <summary>
			/// Recomputed from the asset's timing on every read rather than stored.
			/// </summary>
			public Term DisplayTerm { get { return TypeUtility.ToTerm (Asset, 5, -5); } }
		}	
	
		#endregion

	}


}
