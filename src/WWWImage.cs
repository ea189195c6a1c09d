/*
 * Loads textures from the web, from PNG files cached under the document image directory, or from
 * StreamingAssets, with an optional RAM cache keyed by URL. Each public Load variant maps to Load
 * with CACHE_FLAG bits and a LOAD_T. Load returns a Result at once and either starts OnLoad
 * directly (Solo) or queues it in LoadList, which a single OnLoadTask coroutine drains. OnLoad
 * tries the cache file, then the URL, writes a fresh download back to the cache file, and finishes
 * through LoadInfo.Complete, which sets the texture and invokes the callback. StopTasks nulls
 * LoadList, which every waiting coroutine treats as a signal to stop.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Encoding = System.Text.Encoding;
using StringBuilder = System.Text.StringBuilder;
using Directory = System.IO.Directory;
using File = System.IO.File;
using Debug = UnityEngine.Debug;
using Exception = System.Exception;


/*
 * Image loader.
 * With LRU, cache.
 * Please do not call this class in awake ( / can call with editor )
 */
public static class WWWImage
{
	/// <summary>
	/// Set by Data finalizers and cleared by Update, so Update skips the lock when nothing is
	/// queued.
	/// </summary>
	public static bool __UnusedTextureSwitch = false;
	/// <summary>
	/// Textures released by finalized Data objects, waiting for Update to destroy them; access is
	/// guarded by locking the queue itself.
	/// </summary>
	public static Queue<Texture2D> __UnusedTextures = new Queue<Texture2D>(128);


	public sealed class Result : PoolDictionaryAutoObj<string,Data>
	{
		public Result() : base()
		{
		}

		/// <summary>
		/// Replaces the handle held in lhs with rhs and cancels the old one, so the holder drops
		/// its interest in the previous load; passing the same instance changes nothing.
		/// </summary>
		public static Result Assign(ref Result lhs, Result rhs)
		{
			if(object.ReferenceEquals(lhs, rhs) == false)
			{
				if(lhs != null)
				{
					lhs.Cancel();
				}
				lhs = rhs;
			}
			return rhs;
		}

		/// <summary>
		/// Sets IsCanceled, which pending OnLoad and OnWaitRamCache coroutines check after each
		/// wait, then removes this key from the dictionary it was attached to; nulling Dictionary
		/// keeps a second Cancel from removing again.
		/// </summary>
		public void Cancel()
		{
			if(null != Value)
			{
				Value.IsCanceled = true;
				if(null != Dictionary)
				{
					Dictionary.Remove(Key);
					Dictionary = null;
				}
			}
		}
	}

	public sealed class Data
	{
		/// <summary>
		/// Null when the load failed; IsSucceed is derived from it.
		/// </summary>
		public Texture2D Texture { get; private set; }
		public bool IsDone { get; private set; }
		public bool IsSucceed
		{
			get
			{
				return ((Texture2D)null != Texture);
			}
		}
		public bool IsCanceled { get; set; }
		public CACHE_FLAG CacheFlags { get; private set; }


		public Data(CACHE_FLAG flags) : base()
		{
			this.CacheFlags = flags;
			this.IsDone = false;
		}

		/// <summary>
		/// Keeps any earlier texture when tex is null, but always marks the load done so waiters
		/// stop polling.
		/// </summary>
		public void __InternalSet(Texture2D tex)
		{
			if(tex)
			{
				this.Texture = tex;
			}
			this.IsDone = true;
		}

		/// <summary>
		/// Finalizers run on the garbage collector's thread, so the texture is only queued here and
		/// destroyed later by Update; Ram and AutoDelete entries hand their texture over, File-only
		/// and None entries do not.
		/// </summary>
		~Data()
		{
			if( 0 != ((int)CACHE_FLAG.Ram & (int)CacheFlags) ||
				0 != ((int)CACHE_FLAG.AutoDelete & (int)CacheFlags)	)
			{
				lock(__UnusedTextures)
				{
					__UnusedTextures.Enqueue( this.Texture );
					__UnusedTextureSwitch = true;
				}
			}
		}
	}

	/**
	* Image load complete callback.
	* @param ret - result object. if loading type of equals save to cache file, result texture is part of image.( resize )
	*/
	public delegate void OnResultCallback(Result ret);
	/// <summary>
	/// Per-request state handed from Load to OnLoad; the cache path fields stay null unless the
	/// File flag and a non-empty cache file name were given.
	/// </summary>
	private sealed class LoadInfo
	{
		public Result ret = null;												// result object.
		public string cacheFilePath = null;										// real disk path.
		public string cacheFileLoadUrl = null;									// url path.
		public string cacheFileName = null;										// filename.
		public string cacheFileVersionPath = null;								// version file path.
		public int cacheFileVersion = 0;										// image file version.
		public OnResultCallback callback = null;								// callback.
		public bool isStreamingAssets = false;									// bundle path.
		/// <summary>
		/// Minimum downloaded byte count for web loads; zero or less disables the check.
		/// </summary>
		public int hurdleByteSize = 0;											// hurdle size.

		public LoadInfo()
		{
		}

		public void Complete(Texture2D texture)
		{
			ret.Value.__InternalSet(texture);
			if(texture)
			{
				// Weight is the RGBA byte size, e.g. a 256x256 texture gives 256*256*4 = 262144;
				// it is passed to ModifyWeight only when a texture was loaded.
				int w = texture.width * texture.height * 4;
				ret.ModifyWeight( w );
			}
			if(null != callback)
			{
				callback( ret );
			}
		}
	}

	// loading time
	private enum LOAD_T
	{
		/// <summary>
		/// Default is placed at the front of LoadList and so runs after everything already queued;
		/// Foremost goes to the back, which OnLoadTask takes next; Solo bypasses the queue.
		/// </summary>
		Default = 0,
		Foremost = 1,														// forced priority. prioritize load immediately.
		Solo = 2,															// individual.
	}

	/* cache storage type. option FileFromStreamingAssets */
	public enum CACHE_FLAG
	{
		None = 0,															// no cache.
		Ram = 1,															// cache to ram.
		/// <summary>
		/// File has effect only together with a non-empty cache file name, and Load checks
		/// FileFromStreamingAssets first, so that flag wins over File.
		/// </summary>
		File = 4,															// if downloading image, save to disk.
		FileFromStreamingAssets = 8,										// load from StreamingAssets directory.
		AutoDelete = 16,													// after loaded, auto delete the cache.(RAM, File both)
	}

	/*
	* OnLoadTask will load images.
	* So with heavy LoadList request once time, and critical frame rate environment, do not update in awake or start function.
	* Please call in later stage.
	*/
	private static PoolDictionary<string,Data> RamCacheMap = null;			// cache map. key is url.
	/// <summary>
	/// Nulled by StopTasks and recreated by the next Load; OnLoad, OnLoadTask and OnWaitRamCache
	/// treat null as a stop signal.
	/// </summary>
	private static LinkedList<LoadInfo> LoadList = null;					// image load list. Last => First order.

	// document path.
	public static readonly string STR_SAVE_DIR_PATH = UnityPath.DocumentPath + "/image/";
	public static readonly string STR_SAVE_DIR_URL = MakeFileUrl.Rebuild(STR_SAVE_DIR_PATH);
	/// <summary>
	/// Shared builders preloaded with a prefix; each use first truncates Length back to the prefix
	/// and then appends the name.
	/// </summary>
	private static StringBuilder SB_PATH = new StringBuilder(STR_SAVE_DIR_PATH, 0, STR_SAVE_DIR_PATH.Length, 256);
	private static StringBuilder SB_URL = new StringBuilder(STR_SAVE_DIR_URL, 0, STR_SAVE_DIR_URL.Length, 256);

	// streaming asset.
	public static readonly string STR_SA = MakeFileUrl.Rebuild(Application.streamingAssetsPath) + '/';
	private static StringBuilder SB_SA_URL = new StringBuilder(STR_SA, 0, STR_SA.Length, 256);

	// cache capacity.
	public static int Capacity = 128;										// image count.
	/// <summary>
	/// 32 &lt;&lt; 20 is 33554432 bytes (32 MiB); it is passed with Capacity only when the RAM
	/// cache map is created, so later changes do not affect an existing map.
	/// </summary>
	public static int MemoryCapacity = (32 << 20);							// memory space.

	// coroutine wait seconds.
	private static WaitForSeconds wfs = new WaitForSeconds(0.05f);
	/// <summary>
	/// Sleep when no drain loop exists, Wait once one is scheduled but not yet running, Run while
	/// OnLoadTask drains; Load starts a new loop only from Sleep.
	/// </summary>
	private static CoroutineTaskManager.STATE CoroutineState = CoroutineTaskManager.STATE.Sleep;


	/// <summary>
	/// Finalized textures are destroyed only when this is called; it empties the whole queue under
	/// the lock and logs destroy failures instead of rethrowing them.
	/// </summary>
	public static void Update()
	{
		if(__UnusedTextureSwitch)
		{
			lock(__UnusedTextures)
			{
				while(0 < __UnusedTextures.Count)
				{
					var tex = __UnusedTextures.Dequeue();
					if(tex)
					{
						try
						{
							GameObject.Destroy(tex);
						}
						catch(Exception e)
						{
							Debug.LogWarning(e);
						}
					}
				}
				__UnusedTextureSwitch = false;
			}
		}
	}

	// foremost : if load multiple image at once time, bump foreword this load order.
	// hurdleByteSize : dislike load, if too slow..
	public static Result LoadOneTime(string url, int hurdleByteSize, bool isAutoDelete, bool foremost, OnResultCallback callback)
	{
		// isAutoDelete adds AutoDelete, otherwise no cache flag is set; no cache file name is
		// passed, so nothing is written to disk.
		return Load(url, (isAutoDelete) ? CACHE_FLAG.AutoDelete : CACHE_FLAG.None, null, 0, hurdleByteSize, (foremost ? LOAD_T.Foremost : LOAD_T.Default), callback );
	}
	public static Result LoadOneTime_Solo(string url, int hurdleByteSize, bool isAutoDelete, OnResultCallback callback)
	{
		return Load(url, (isAutoDelete) ? CACHE_FLAG.AutoDelete : CACHE_FLAG.None, null, 0, hurdleByteSize, LOAD_T.Solo, callback );
	}

	public static Result LoadFrom_RAM_or_WWW(string url, int hurdleByteSize, bool foremost, OnResultCallback callback)
	{
		return Load(url, CACHE_FLAG.Ram, null, 0, hurdleByteSize, (foremost ? LOAD_T.Foremost : LOAD_T.Default), callback );
	}
	public static Result LoadFrom_RAM_or_WWW_Solo(string url, int hurdleByteSize, OnResultCallback callback)
	{
		return Load(url, CACHE_FLAG.Ram, null, 0, hurdleByteSize, LOAD_T.Solo, callback );
	}

	public static Result LoadFrom_FILE_or_WWW(string url, string cacheFileName, int cacheFileVersion, int hurdleByteSize, bool isAutoDelete, bool foremost, OnResultCallback callback)
	{
		return Load(url, (CACHE_FLAG.File | ((isAutoDelete) ? CACHE_FLAG.AutoDelete : CACHE_FLAG.None)), cacheFileName, cacheFileVersion, hurdleByteSize, (foremost ? LOAD_T.Foremost : LOAD_T.Default), callback );
	}
	public static Result LoadFrom_FILE_or_WWW_Solo(string url, string cacheFileName, int cacheFileVersion, int hurdleByteSize, bool isAutoDelete, OnResultCallback callback)
	{
		return Load(url, (CACHE_FLAG.File | ((isAutoDelete) ? CACHE_FLAG.AutoDelete : CACHE_FLAG.None)) , cacheFileName, cacheFileVersion, hurdleByteSize, LOAD_T.Solo, callback );
	}

	public static Result LoadFrom_RAM_or_FILE_or_WWW(string url, string cacheFileName, int cacheFileVersion, int hurdleByteSize, bool foremost, OnResultCallback callback)
	{
		return Load(url, (CACHE_FLAG.Ram | CACHE_FLAG.File) , cacheFileName, cacheFileVersion, hurdleByteSize, (foremost ? LOAD_T.Foremost : LOAD_T.Default), callback );
	}
	public static Result LoadFrom_RAM_or_FILE_or_WWW_Solo(string url, string cacheFileName, int cacheFileVersion, int hurdleByteSize, OnResultCallback callback)
	{
		return Load(url, (CACHE_FLAG.Ram | CACHE_FLAG.File) , cacheFileName, cacheFileVersion, hurdleByteSize, LOAD_T.Solo, callback );
	}

	public static Result LoadFrom_SA(string saPath, bool foremost, bool isAutoDelete, OnResultCallback callback)
	{
		// Truncating to the prefix first means saPath "icons/a.png" yields STR_SA followed by
		// "icons/a.png", which is also the RAM cache key.
		SB_SA_URL.Length = STR_SA.Length;
		SB_SA_URL.Append( saPath );
		return Load(SB_SA_URL.ToString(), (CACHE_FLAG.FileFromStreamingAssets | ((isAutoDelete) ? CACHE_FLAG.AutoDelete : CACHE_FLAG.None)), null, 0, 0, (foremost ? LOAD_T.Foremost : LOAD_T.Default), callback );
	}
	public static Result LoadFrom_SA_Solo(string saPath, bool isAutoDelete, OnResultCallback callback)
	{
		SB_SA_URL.Length = STR_SA.Length;
		SB_SA_URL.Append( saPath );
		return Load(SB_SA_URL.ToString(), (CACHE_FLAG.FileFromStreamingAssets | ((isAutoDelete) ? CACHE_FLAG.AutoDelete : CACHE_FLAG.None)), null, 0, 0, LOAD_T.Solo, callback );
	}

	public static Result LoadFrom_SA_or_RAM(string saPath, bool foremost, OnResultCallback callback)
	{
		SB_SA_URL.Length = STR_SA.Length;
		SB_SA_URL.Append( saPath );
		return Load(SB_SA_URL.ToString(), (CACHE_FLAG.FileFromStreamingAssets | CACHE_FLAG.Ram), null, 0, 0, (foremost ? LOAD_T.Foremost : LOAD_T.Default), callback );
	}
	public static Result LoadFrom_SA_or_RAM_Solo(string saPath, bool foremost, OnResultCallback callback)
	{
		SB_SA_URL.Length = STR_SA.Length;
		SB_SA_URL.Append( saPath );
		return Load(SB_SA_URL.ToString(), (CACHE_FLAG.FileFromStreamingAssets | CACHE_FLAG.Ram), null, 0, 0, LOAD_T.Solo, callback );
	}


	/*
	* Load
	* Backgroud priority.
	* Default priority. it does not care Path sequence.
	*/
	private static Result Load(string url, CACHE_FLAG cacheFlag, string cacheFileName, int cacheFileVersion, int hurdleByteSize, LOAD_T loadType, OnResultCallback callback)
	{
		// Recreated here after StopTasks so new requests work again.
		if(null == LoadList)
		{
			LoadList = new LinkedList<LoadInfo>();
		}

		Result ret = new Result();

		// cache from ram.
		if(CACHE_FLAG.None != ( CACHE_FLAG.Ram & cacheFlag ))
		{
			// On a RAM cache hit of a finished load the callback runs synchronously, before Load
			// returns; otherwise it runs when that load finishes.
			if((null != RamCacheMap) && ret.Commit(url, RamCacheMap))
			{
				if(null != callback)
				{
					if(ret.Value.IsDone)
					{
						callback( ret );
					}
					else
					{
						CoroutineTaskManager.AddTask( OnWaitRamCache(ret, callback) );
					}
				}
				return ret;
			}
		}

		// not cache from ram. just load.
		if(CACHE_FLAG.None != ( CACHE_FLAG.Ram & cacheFlag ))
		{
			if(null == RamCacheMap)
			{
				RamCacheMap = new PoolDictionary<string,Data>(Capacity, MemoryCapacity);
			}

			// A miss registers a new, not yet done Data under the URL with weight 0; Complete
			// later sets the real weight.
			ret.Add(url, new Data(cacheFlag), 0, RamCacheMap);
		}
		else
		{
			// Without Ram the Data is attached to this Result only and is not put in RamCacheMap.
			ret.ForceSet(url, new Data(cacheFlag));
		}

		LoadInfo loadInfo = new LoadInfo();
		loadInfo.ret = ret;

		if(CACHE_FLAG.None != ( CACHE_FLAG.FileFromStreamingAssets & cacheFlag ))															// StreamingAssets path.
		{
			loadInfo.isStreamingAssets = true;
		}
		else if((CACHE_FLAG.None != (CACHE_FLAG.File & cacheFlag)) && (false == string.IsNullOrEmpty(cacheFileName)))							// document path.
		{
			SB_PATH.Length = STR_SAVE_DIR_PATH.Length;
			loadInfo.cacheFilePath = SB_PATH.Append( cacheFileName ).ToString();

			SB_URL.Length = STR_SAVE_DIR_URL.Length;
			loadInfo.cacheFileLoadUrl = SB_URL.Append( cacheFileName ).ToString();

			loadInfo.cacheFileName = cacheFileName;
			// SB_PATH still holds the cache file path here, so a name "a/b.png" gives the version
			// path .../image/a/b.png.ver.
			loadInfo.cacheFileVersionPath = SB_PATH.Append( ".ver" ).ToString();
			loadInfo.cacheFileVersion = cacheFileVersion;
		}

		loadInfo.hurdleByteSize = hurdleByteSize;
		loadInfo.callback = callback;

		// Solo loads start their own coroutine right away, alongside the queue.
		if(LOAD_T.Solo == loadType)
		{
			CoroutineTaskManager.AddTask( OnLoad(loadInfo) );
		}
		else
		{
			if(LOAD_T.Foremost == loadType)
			{
				// Example: queue Default A, Default B, then Foremost C; the list is B, A, C and
				// OnLoadTask takes C, then A, then B.
				LoadList.AddLast( loadInfo );
			}
			else if(LOAD_T.Default == loadType)
			{
				LoadList.AddFirst( loadInfo );
			}

			if(CoroutineTaskManager.STATE.Sleep == WWWImage.CoroutineState)
			{
				WWWImage.CoroutineState = CoroutineTaskManager.STATE.Wait;
				CoroutineTaskManager.AddTask( OnLoadTask() );
			}
		}

		return ret;
	}
	private static IEnumerator OnLoadTask()
	{
		CoroutineState = CoroutineTaskManager.STATE.Run;

		while((null != LoadList) && (0 < LoadList.Count))
		{
			LoadInfo loadInfo = null;
			try
			{
				// Takes from the back, matching the Foremost and Default placement in Load.
				loadInfo = LoadList.Last.Value;
				LoadList.RemoveLast();
			}
			catch(System.Exception e)
			{
				Debug.LogWarning(e);
				break;
			}

			// Yields what AddTask returns for this OnLoad, then pauses 0.05 s; StopTasks ends the
			// loop by nulling LoadList.
			yield return CoroutineTaskManager.AddTask( OnLoad(loadInfo) );

			if(null == LoadList)
			{
				break;
			}
			yield return wfs;
		}

		CoroutineState = CoroutineTaskManager.STATE.Sleep;
	}
	/// <summary>
	/// Polls a RAM cache entry whose load was started by an earlier request; returns without
	/// calling callback if that load is canceled or tasks are stopped.
	/// </summary>
	private static IEnumerator OnWaitRamCache(Result ret, OnResultCallback callback)
	{
		while(false == ret.Value.IsDone)
		{
			if(null == LoadList || ret.Value.IsCanceled)
			{
				yield break;
			}
			yield return wfs;
		}
		callback( ret );
	}
	private static IEnumerator OnLoad(LoadInfo loadInfo)
	{
		// A request canceled or stopped while queued ends here without calling Complete, so its
		// callback never runs.
		if(null == LoadList || loadInfo.ret.Value.IsCanceled)
		{
			yield break;
		}

		WWW www = null;
		Texture2D texture = null;

		if(loadInfo.isStreamingAssets)
		{
			try
			{
				// For StreamingAssets the Result key is already the full file URL built by the
				// LoadFrom_SA variants.
				www = new WWW( loadInfo.ret.Key );
			}
			catch(System.Exception e)
			{
				Except(e, ref www);
			}

			if(null != www)
			{
				while(false == www.isDone)
				{
					yield return wfs;
				}

				// Checked again after the wait because cancellation or StopTasks may have happened
				// meanwhile; the callback is skipped in that case too.
				if(null == LoadList || loadInfo.ret.Value.IsCanceled)
				{
					www.Dispose();
					www = null;
					yield break;
				}

				try
				{
					if(false == string.IsNullOrEmpty(www.error))
					{
						Error(ref www);
					}
					else
					{
						texture = www.texture;
					}
				}
				catch(System.Exception e)
				{
					Except(e, ref www);
				}
			}
		}
		else
		{
			// try from cache file.
			if(false == string.IsNullOrEmpty(loadInfo.cacheFilePath))
			{
				bool existsDirectory = false;
				bool existsCacheFile = false;
				bool existsCacheFileVersion = false;
				try
				{
					// Creating the directory first also covers cache file names that contain
					// subfolders, such as a group made by CreateFileCacheGroup.
					string dirPath = System.IO.Path.GetDirectoryName(loadInfo.cacheFilePath);
					if(false == Directory.Exists(dirPath) )
					{
						Directory.CreateDirectory(dirPath);
					}
					existsDirectory = true;
					existsCacheFile = File.Exists( loadInfo.cacheFilePath );
					existsCacheFileVersion = File.Exists( loadInfo.cacheFileVersionPath );
				}
				catch(System.Exception e)
				{
					Except(e, ref www);
				}

				// The cached image is used only when the image file and its version file both
				// exist.
				if( (existsDirectory) && (existsCacheFile) & (existsCacheFileVersion) )
				{
					bool isValidVersion = false;
					try
					{
						// Version file layout, as written after a download: an Int32 version, then
						// the source URL as a length-prefixed string; both must match this
						// request.
						System.IO.BinaryReader reader = new System.IO.BinaryReader( File.OpenRead(loadInfo.cacheFileVersionPath) );

						int version = reader.ReadInt32();
						if(version == loadInfo.cacheFileVersion)
						{
							string oldUrl = reader.ReadString();
							if( 0 == oldUrl.CompareTo( loadInfo.ret.Key ) )
							{
								isValidVersion = true;
							}
						}

						reader.Close();
					}
					catch(System.Exception e)
					{
						Except(e, ref www);
					}

					if(isValidVersion)
					{
						try
						{
							www = new WWW( loadInfo.cacheFileLoadUrl );
						}
						catch(System.Exception e)
						{
							Except(e, ref www);
						}

						if(null != www)
						{
							while(false == www.isDone)
							{
								yield return wfs;
							}

							if(null == LoadList || loadInfo.ret.Value.IsCanceled)
							{
								www.Dispose();
								www = null;
								yield break;
							}

							try
							{
								if(false == string.IsNullOrEmpty(www.error))
								{
									Error(ref www);
								}
								else
								{
									texture = www.texture;
								}
							}
							catch(System.Exception e)
							{
								Except(e, ref www);
							}
						}
					}
				}

				// A mismatched or unreadable cache is deleted so the download below can write
				// fresh files.
				if(null == (Object)texture)
				{
					if((existsCacheFile) || (existsCacheFileVersion))
					{
						WWWImage.RemoveFileCache( loadInfo.cacheFileName );
					}
				}
			}

			// failure cache file, try from web.
			if(null == (Object)texture)
			{
				try
				{
					www = new WWW( loadInfo.ret.Key );
				}
				catch(System.Exception e)
				{
					Except(e, ref www);
				}

				if(null != www)
				{
					while(false == www.isDone)
					{
						yield return wfs;
					}

					if(null == LoadList || loadInfo.ret.Value.IsCanceled)
					{
						www.Dispose();
						www = null;
						yield break;
					}

					try
					{
						if(false == string.IsNullOrEmpty(www.error))
						{
							Error(ref www);
						}
						else if((0 < loadInfo.hurdleByteSize) && (loadInfo.hurdleByteSize > www.size))
						{
							Except(new System.Exception("WWWImage error: bad Wi-Fi. img size = " + www.size + ", hurdle size = " + loadInfo.hurdleByteSize), ref www);
						}
						else
						{
							texture = www.texture;

							// save as cache file.
							if( (null != (Object)texture) && (false == string.IsNullOrEmpty(loadInfo.cacheFilePath)) )
							{
								string bakPath = null;

								// save image file.
								bakPath = loadInfo.cacheFilePath + ".bak";
								File.WriteAllBytes(bakPath, texture.EncodeToPNG());
								File.Move(bakPath, loadInfo.cacheFilePath);

								// version file.
								bakPath = loadInfo.cacheFileVersionPath + ".bak";
								System.IO.BinaryWriter writer = new System.IO.BinaryWriter( File.Create(bakPath) );
								writer.Write( loadInfo.cacheFileVersion );
								writer.Write( loadInfo.ret.Key );
								writer.Close();

								File.Move(bakPath, loadInfo.cacheFileVersionPath);
							}
						}
					}
					catch(System.Exception e)
					{
						Except(e, ref www);
					}
				}
			}
		}

		// Reached on success and on every failure that was not a cancel or stop; a failed load
		// completes with a null texture.
		loadInfo.Complete( texture );
	}

	private static void Except(System.Exception e, ref WWW www)
	{
		Debug.LogWarning( e );

		if(null != www)
		{
			Debug.LogWarning( www.url );
			www.Dispose();
			www = null;
		}
	}

	/// <summary>
	/// Same cleanup as Except for a WWW that finished with an error string.
	/// </summary>
	private static void Error(ref WWW www)
	{
		if(null != www)
		{
			if(false == string.IsNullOrEmpty( www.error ))
			{
				Debug.LogWarning( www.error );
			}
			Debug.LogWarning( www.url );
			www.Dispose();
			www = null;
		}
	}


	/**
	* Remove RAM cache all.
	* Please call RemoveUnusedRamCacheAll() as occasion calls.
	*/
	public static void RemoveRamCacheAll()
	{
		// Purges the whole map and drops it; the next Ram load creates a new one with the current
		// Capacity and MemoryCapacity.
		if(null != RamCacheMap)
		{
			RamCacheMap.Purge();
			RamCacheMap = null;
		}
	}
	public static void RemoveUnusedRamCacheAll()
	{
		if(null != RamCacheMap)
		{
			RamCacheMap.RemoveUnusedAll();
		}
	}

	/*
	* Stop load tasks.
	*/
	public static void StopTasks()
	{
		if(null != LoadList)
		{
			// Cancels every still-queued request; Solo and already started loads see the null
			// LoadList at their next check.
			for(LinkedListNode<LoadInfo> n = LoadList.First ; null != n ; n = n.Next)
			{
				if( (null != n.Value) && (null != n.Value.ret) )
				{
					n.Value.ret.Cancel();
				}
			}

			LoadList.Clear();
			LoadList = null;
		}
	}
	/// <summary>
	/// Clear only calls RemoveUnusedAll on the RAM cache, whereas Terminate purges and drops it.
	/// </summary>
	public static void Clear()
	{
		WWWImage.StopTasks();
		WWWImage.RemoveUnusedRamCacheAll();
	}
	public static void Terminate()
	{
		WWWImage.StopTasks();
		WWWImage.RemoveRamCacheAll();
	}

	/*
	* Remove cache file.
	* In the case of no option "cacheFileName", not remove file.
	*/
	public static bool RemoveFileCache(string cacheFileName)
	{
		if(string.IsNullOrEmpty( cacheFileName ))
		{
			return false;
		}

		bool success = false;

		SB_PATH.Length = STR_SAVE_DIR_PATH.Length;
		string filePath = SB_PATH.Append( cacheFileName ).ToString();

		string fileVersionPath = SB_PATH.Append( ".ver" ).ToString();

		try
		{
			if(File.Exists( filePath ))
			{
				File.Delete(filePath);
				success = true;
			}
		}
		catch(Exception e)
		{
			Debug.LogWarning( e );
		}

		try
		{
			if(File.Exists( fileVersionPath ))
			{
				File.Delete(fileVersionPath);
				success = true;
			}
		}
		catch(Exception e)
		{
			Debug.LogWarning( e );
		}

		return success;
	}

	// remove all cache file.
	public static void RemoveFileCacheAll()
	{
		try
		{
			if(Directory.Exists( STR_SAVE_DIR_PATH ))
			{
				// Deletes recursively, removing every cache file, version files and group folders
				// included.
				Directory.Delete( STR_SAVE_DIR_PATH, true );
			}
		}
		catch(Exception e)
		{
			Debug.LogWarning( e );
		}
	}

	/// <summary>
	/// group is a subdirectory under the image directory; deleting it removes every cache file
	/// stored under that folder, version files included.
	/// </summary>
	public static void RemoveFileCacheGroup( string group )
	{
		try
		{
			SB_PATH.Length = STR_SAVE_DIR_PATH.Length;
			string dirPath = SB_PATH.Append( group ).ToString();
			if(Directory.Exists( dirPath ))
			{
				Directory.Delete( dirPath, true );
			}
		}
		catch(Exception e)
		{
			Debug.LogWarning( e );
		}
	}

	public static void CreateFileCacheGroup( string group )
	{
		try
		{
			SB_PATH.Length = STR_SAVE_DIR_PATH.Length;
			string dirPath = SB_PATH.Append( group ).ToString();
			if(false == Directory.Exists( dirPath ))
			{
				Directory.CreateDirectory( dirPath );
			}
		}
		catch(Exception e)
		{
			Debug.LogWarning( e );
		}
	}
	
}
