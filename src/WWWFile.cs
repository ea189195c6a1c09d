/*
 * Loads byte arrays, textures and asset bundles for a Unity app, trying sources in a fixed order:
 * an in-memory cache, a file cache under the document or temp directory, StreamingAssets and then
 * the network. Data fetched from StreamingAssets or the network is written back to the file cache,
 * next to a .ver file that holds the URL it came from. Each public LoadFrom_ method only builds a
 * FLAG set and calls Load, which either answers from the RAM cache or builds a LoadInfo and
 * schedules the OnLoad coroutine. That coroutine runs either at once (solo) or through round-robin
 * LoadWorker queues drained by OnLoadTask. OnLoad ends in LoadInfo.Complete, which fills the
 * shared Data and fires the callback, while Update delivers late RAM-cache hits, prunes finished
 * solo loads and destroys Unity objects queued by Data's finalizer.
 */
using UnityEngine;
using System;
using System.IO;
using System.Text;
using System.Collections;
using System.Collections.Generic;

public static class WWWFile
{
	/// <summary>
	/// Created lazily by the first load carrying FLAG.RamCache, using the values of Capacity and
	/// MemoryCapacity at that moment. RemoveRamCacheAll sets it back to null, so the next RAM load
	/// builds a fresh map with the current limits.
	/// </summary>
	private static PoolDictionary<string, Data> RamCacheMap = null;
	/// <summary>
	/// One LoadWorker per slot, created on the first non-solo load with LoadSlotCapacity entries.
	/// StopTasks nulls this array, and the running OnLoadTask coroutines use that as their signal
	/// to stop.
	/// </summary>
	public static LoadWorker[] LoadList = null;
	/// <summary>
	/// Tracks solo loads that were started directly, so GetLoadWaitCount and StopTasks can see
	/// them. Entries stay here until Update finds them done or without a Value.
	/// </summary>
	private static LinkedList<LoadInfo> SoloList = null;
    /// <summary>
    /// Set together with enqueueing under the queue lock, but Update reads it without the lock as a
    /// cheap check before taking the lock.
    /// </summary>
    public static bool __UnusedUnityObjectSwitch = false;
    /// <summary>
    /// Filled from Data's finalizer, which runs outside the normal frame loop. Update drains the
    /// queue and calls UnityEngine.Object.Destroy on each live object.
    /// </summary>
    public static Queue<UnityEngine.Object> __UnusedUnityObjects = new Queue<UnityEngine.Object>(128);
    /// <summary>
    /// Holds RAM-cache hits whose Data is not done yet. Update fires each callback once IsDone
    /// turns true.
    /// </summary>
    private static LinkedList<WaitInfo> Waits = new LinkedList<WaitInfo>();

    /// <summary>
    /// Read only when LoadList is created. Changing it later has no effect until StopTasks clears
    /// LoadList.
    /// </summary>
    public static int LoadSlotCapacity = 4;
	/// <summary>
	/// Index of the slot that received the last non-solo load. Load advances it before each use,
	/// except on the call that creates LoadList.
	/// </summary>
	private static int LoadSlotCounter = 0;

    public static readonly string STR_SAVE_DIR_PATH = UnityPath.DocumentPath + '/';
	public static readonly string STR_SAVE_DIR_URL = MakeFileUrl.Rebuild( STR_SAVE_DIR_PATH );
    public static readonly string STR_TEMP_DIR_PATH = UnityPath.TempPath + '/';
	public static readonly string STR_TEMP_DIR_URL = MakeFileUrl.Rebuild( STR_TEMP_DIR_PATH );
	public static readonly string STR_SA = MakeFileUrl.Rebuild(Application.streamingAssetsPath) + '/';
	/// <summary>
	/// Reusable builders, each pre-filled with its directory prefix. Every user first sets Length
	/// back to the prefix length and then appends, so text left over from the previous call is
	/// dropped. Example: with name "g/a.png", SB_PATH becomes save dir + "g/a.png", and appending
	/// ".ver" gives the version path.
	/// </summary>
	private static StringBuilder SB_PATH = new StringBuilder( STR_SAVE_DIR_PATH, 0, STR_SAVE_DIR_PATH.Length, 256 );
	private static StringBuilder SB_URL = new StringBuilder( STR_SAVE_DIR_URL, 0, STR_SAVE_DIR_URL.Length, 256 );
	private static StringBuilder SB_TMP_PATH = new StringBuilder( STR_TEMP_DIR_PATH, 0, STR_TEMP_DIR_PATH.Length, 256 );
	private static StringBuilder SB_TMP_URL = new StringBuilder( STR_TEMP_DIR_URL, 0, STR_TEMP_DIR_URL.Length, 256 );
	private static StringBuilder SB_SA_URL = new StringBuilder( STR_SA, 0, STR_SA.Length, 256 );

	public static int Capacity = 512;   // RAMキャッシュ内の要素数
	public static int MemoryCapacity = 50331648;   // RAMキャッシュのメモリ容量（48MB）

	public static bool IsAutoCreateCacheGroup = true;
	public static bool IsUsingGetFileSize = false;
	public static ClientRedirectionCallback ClientRedirection = null;

    /// <summary>
    /// A handle to one Data entry, keyed by the URL (or the StreamingAssets URL) in the dictionary
    /// it was committed to. Callers get it back from every load and receive the same object in
    /// their callback.
    /// </summary>
    public sealed class Result : PoolDictionaryAutoObj<string, Data>
	{
		public Result() {}
		/// <summary>
		/// Marks Data as finished but failed (null raw), unless it already succeeded, and sets
		/// IsCanceled, which OnLoad checks after every yield. It then removes the key from the
		/// owning dictionary and clears Dictionary, so a second Cancel does not remove it again.
		/// </summary>
		public void Cancel()
		{
			if( Value != null ){
				if( !Value.IsDone || !Value.IsSucceed ){
					Value.__InternalSet( null, false, 0 );
				}
				Value.IsCanceled = true;
				if( Dictionary != null ){
					Dictionary.Remove( Key );
					Dictionary = null;
				}
			}
		}
	}

	/// <summary>
	/// Shared state of one load. Type, Flags, Url and CacheFilePath are fixed at construction; Raw,
	/// IsDone and IsSucceed are set only through __InternalSet. The typed accessors below cast Raw,
	/// so reading one that does not match Type throws an InvalidCastException.
	/// </summary>
	public sealed class Data
	{
		public TYPE Type{get; private set;}
		public bool IsDone{get; private set;}
		public bool IsSucceed{get; private set;}
		/// <summary>
		/// Raw stays null on failure and also for save-only loads, which succeed without decoding
		/// anything.
		/// </summary>
		public bool IsLoaded{get{return !(null==Raw);}}
		public bool IsCanceled{get; set;}
		public bool IsUsingProgress{get; private set;}
		/// <summary>
		/// Updated by OnLoad from the active request's progress, but only when IsUsingProgress is
		/// set; each new request resets it to 0.
		/// </summary>
		public float Progress;
		public object Raw{get; private set;}	// null==Raw==IsNoData

		public byte[] Bytes{get{return IsLoaded ? (byte[])Raw : null;}}
		public Texture2D Texture{get{return IsLoaded ? (Texture2D)Raw : null;}}
		public AssetBundle AssetBundle{get{return IsLoaded ? (AssetBundle)Raw : null;}}
		public UnityEngine.Object UnityObject{get{return IsLoaded ? (UnityEngine.Object)Raw : null;}}
		public string Ascii{get{return IsLoaded ? Encoding.ASCII.GetString( Bytes ) : null;}}
		public string Utf8{get{return IsLoaded ? Encoding.UTF8.GetString( Bytes ) : null;}}
		/// <summary>
		/// Skips the first 3 bytes as a UTF-8 byte order mark without checking them;
		/// Utf16WithoutBom below skips 2 bytes the same way.
		/// </summary>
		public string Utf8WithoutBom{get{return IsLoaded ? Encoding.UTF8.GetString( Bytes, 3, Bytes.Length-3 ) : null;}}
		public string Utf16{get{return IsLoaded ? Encoding.Unicode.GetString( Bytes ) : null;}}
		public string Utf16WithoutBom{get{return IsLoaded ? Encoding.Unicode.GetString( Bytes, 2, Bytes.Length-2 ) : null;}}
		// テクスチャは幅×高さ×4バイトで見積もる
		public int MemorySize{get{
			// Weight reported to the RAM cache through ModifyWeight when a load completes. A
			// texture counts width × height × 4, so 1024×512 gives 2,097,152. Bytes count their
			// length, an asset bundle a flat 1,048,576, and unloaded data counts 0.
			if( !IsLoaded ){
				return 0;
			}
			if( Type == TYPE.Texture ){
				Texture2D t = Texture;
				return t.width*t.height*4 + 0;
			}else if( Type == TYPE.Bytes ){
				return Bytes.Length;
			}else if( Type == TYPE.AssetBundle ){
				return 1048576;	// 1MB
			}else{
				return 0;
			}
		}}

        public FLAG Flags { get; private set; }
		public string Url{get; private set;}
		public string CacheFilePath{get; private set;}

		/// <summary>
		/// Size of the cache file on disk, filled only when IsUsingGetFileSize was on at load time.
		/// It stays 0 for loads served from StreamingAssets.
		/// </summary>
		public int CacheFileSize;

		/// <summary>
		/// IsSucceed and Raw keep their defaults (false, null) until __InternalSet runs.
		/// </summary>
		public Data( TYPE type, FLAG flags, string url, string cacheFilePath, bool isUsingProgress )
		{
			Type = type;
			Flags = flags;
			Url = url;
			CacheFilePath = cacheFilePath;
			IsUsingProgress = isUsingProgress;
            Progress = 0;
			CacheFileSize = 0;
			IsDone = false;
		}

		/// <summary>
		/// The single point where a load is finished. It is called by LoadInfo.Complete on success
		/// or failure, and by Result.Cancel to mark a canceled load as failed.
		/// </summary>
		public void __InternalSet( object raw, bool isSucceed, int optionalCacheFileSize )
		{
			Raw = raw;
			IsDone = true;
			IsSucceed = isSucceed;
			CacheFileSize = optionalCacheFileSize;
		}

		/// <summary>
		/// Textures and asset bundles loaded with RamCache or AutoDelete are handed to the
		/// __UnusedUnityObjects queue rather than destroyed here. Update destroys them later. If
		/// Raw is null, a null reference is queued and Update skips it.
		/// </summary>
		~Data()
		{
			if( 0!=(Flags & FLAG.RamCache) || 0!=(Flags & FLAG.AutoDelete) ){
				if( Type == TYPE.Texture || Type == TYPE.AssetBundle ){
					lock( WWWFile.__UnusedUnityObjects ){
						WWWFile.__UnusedUnityObjects.Enqueue( UnityObject );
						WWWFile.__UnusedUnityObjectSwitch = true;
					}
				}
			}
		}
	}

    /// <summary>
    /// Bit flags that select the sources and cache behaviour for a load. Load and OnLoad test each
    /// bit on its own, so any combination is allowed. When both FileCache and FileTemporaryCache
    /// are set, FileCache wins.
    /// </summary>
    public enum FLAG
    {
		None = 0,

		Network = 1 << 0,

		RamCache = 1 << 4,

		FileCache = 1 << 8,
		FileCacheSaveOnly = 1 << 9,
        FileTemporaryCache = 1 << 10,

        StreamingAssets = 1 << 16,

        AutoDelete = 1 << 28,
    }

	public enum TYPE
	{
        Bytes,
        Texture,
        AssetBundle,
	}

	/// <summary>
	/// Receives the same Result object that the load call returned.
	/// </summary>
	public delegate void OnResultCallback( Result ret );

	/// <summary>
	/// Optional hook that Load calls before anything else. It may rewrite the network URL, the
	/// cache file name and the StreamingAssets URL, and the rewritten values decide both the cache
	/// key and the paths.
	/// </summary>
	public delegate void ClientRedirectionCallback( ref string url, ref string cacheFileName, ref string saUrl );

	/// <summary>
	/// Per-request work order built by Load and consumed by OnLoad. The path fields are set only
	/// when a cache file name was given together with FileCache or FileTemporaryCache, and the
	/// StreamingAssets fields only when StreamingAssets is flagged.
	/// </summary>
	public sealed class LoadInfo
	{
		public Result ret;

		public string cacheFilePath;
		public string cacheFileLoadUrl;
		public string cacheFileName;
		public string cacheFileVersionPath;

        public OnResultCallback callback;
		public bool isSaveOnly;

		public string saUrl;
		public string saVerUrl;
		public bool isStreamingAssets;

		public bool isNetwork;
		public bool isDisableWebRedirection;
		public bool isUsingAutoCreateCacheGroup;
		public bool isUsingGetFileSize;

		/// <summary>
		/// Finishes the shared Data, reweights the RAM cache entry by its MemorySize, and then
		/// calls the callback on the same frame.
		/// </summary>
		public void Complete( object raw, bool isSucceed, int optionalCacheFileSize )
		{
            ret.Value.__InternalSet(raw, isSucceed, optionalCacheFileSize);
            ret.ModifyWeight(ret.Value.MemorySize);
            if (callback != null) {
				callback( ret );
			}
		}
	}

    /// <summary>
    /// A pending callback for a RAM-cache hit whose Data is still loading, created by Load and
    /// released by Update.
    /// </summary>
    public class WaitInfo
    {
        public Result ret;
        public OnResultCallback callback;
        public WaitInfo(Result ret, OnResultCallback callback)
        {
            this.ret = ret;
            this.callback = callback;
        }
    }

	// wait, run, sleep
	public class LoadWorker
	{
		/// <summary>
		/// Moves from Empty to Wait when Load schedules OnLoadTask, to Run while the coroutine
		/// drains the list, and back to Empty at the end. Load starts a new coroutine only from
		/// Empty, so each slot has at most one running.
		/// </summary>
		public CoroutineTaskManager.STATE state;
		public LinkedList<LoadInfo> list;
		/// <summary>
		/// Slot position in LoadList.
		/// </summary>
		public int index;
		
		public LoadWorker(int n)
		{
			state = CoroutineTaskManager.STATE.Empty;
			index = n;
			list = new LinkedList<LoadInfo>();
		}
	}

	/// <summary>
	/// Is expected to be called regularly. Late RAM-hit callbacks fire only from here, solo entries
	/// are pruned here, and queued Unity objects are destroyed here. Removal takes the next node
	/// before removing the current one, so the walk stays valid.
	/// </summary>
	public static void Update()
	{
        LinkedListNode<WaitInfo> wait = Waits.First;
        LinkedListNode<WaitInfo> remove = null;
        while( wait != null ){
            WaitInfo w = wait.Value;
            // A Result with no Value can no longer finish, so its wait is dropped without calling
            // back.
            if( null == w.ret.Value ){
                remove = wait;
                wait = wait.Next;
                Waits.Remove( remove );
            }else if( w.ret.Value.IsDone ){
                w.callback( w.ret );
                remove = wait;
                wait = wait.Next;
                Waits.Remove( remove );
            }else{
                wait = wait.Next;
            }
        }
		if( SoloList != null ){
			LinkedListNode<LoadInfo> node = SoloList.First;
			while( node != null ){
				LoadInfo i = node.Value;
				if( null == i || null == i.ret || null == i.ret.Value || i.ret.Value.IsDone ){
					LinkedListNode<LoadInfo> nowNode = node;
					node = node.Next;
					SoloList.Remove( nowNode );
				}else{
					node = node.Next;
				}
			}
		}
        // Destroy runs here rather than in the finalizer. Each Destroy is wrapped in its own try,
        // so one failure does not stop the rest of the queue from draining.
        if (__UnusedUnityObjectSwitch)
        {
            lock ( __UnusedUnityObjects )
            {
                while( 0 < __UnusedUnityObjects.Count ){
                    UnityEngine.Object now = __UnusedUnityObjects.Dequeue();
                    if( now ){
                        try{
                            UnityEngine.Object.Destroy( now );
                        }catch( Exception e ){
                            Debug.LogWarning( e );
                        }
                    }
                }
                __UnusedUnityObjectSwitch = false;
            }
        }
    }

	/// <summary>
	/// Counts slot entries not yet started, because OnLoadTask removes an item before running it.
	/// Solo entries count until Update prunes them, so a solo load in progress is included.
	/// </summary>
	public static int GetLoadWaitCount()
	{
		int count = 0;
		if( LoadList != null ){
			for( int i=0; i<LoadList.Length; ++i ){
				if( LoadList[i] != null && LoadList[i].list != null ){
					count += LoadList[i].list.Count;
				}
			}
		}
		if( SoloList != null ){
			count += SoloList.Count;
		}
		return count;
	}

	// Web; Network
	public static Result LoadFrom_Network( TYPE type, string url, bool isDisableWebRedirection, bool isAutoDelete, bool foremost, bool isUsingProgress, OnResultCallback callback )
	{
		// Network only, with no cache file. The foremost flag chooses between Foremost and Default
		// queue placement, and isAutoDelete adds FLAG.AutoDelete so the finalizer queues textures
		// and bundles for destruction.
		return Load( type, url, FLAG.Network | (isAutoDelete ?FLAG.AutoDelete : 0), null, null, isDisableWebRedirection, foremost ? LOAD_T.Foremost : 0, isUsingProgress, callback );
	}

	public static Result LoadFrom_Network_Solo( TYPE type, string url, bool isDisableWebRedirection, bool isAutoDelete, bool isUsingProgress, OnResultCallback callback )
	{
		// Same as LoadFrom_Network, but started at once as a solo coroutine instead of through a
		// LoadWorker slot.
		return Load( type, url, FLAG.Network | (isAutoDelete ?FLAG.AutoDelete : 0), null, null, isDisableWebRedirection, LOAD_T.Solo, isUsingProgress, callback );
	}

	// FileCache
	public static Result LoadFrom_FileCache( TYPE type, string url, string cacheFileName, bool isAutoDelete, bool foremost, bool isUsingProgress, OnResultCallback callback )
	{
        // File cache only. If the cache file or its matching .ver file is missing, OnLoad has no
        // other source to try, so the result completes as failed.
        return Load(type, url, FLAG.FileCache | (isAutoDelete ? FLAG.AutoDelete : 0), cacheFileName, null, false, foremost ? LOAD_T.Foremost : 0, isUsingProgress, callback);
    }

	public static Result LoadFrom_FileCache_Solo( TYPE type, string url, string cacheFileName, bool isAutoDelete, bool isUsingProgress, OnResultCallback callback )
	{
        return Load(type, url, FLAG.FileCache | (isAutoDelete ? FLAG.AutoDelete : 0), cacheFileName, null, false, LOAD_T.Solo, isUsingProgress, callback);
    }

    // FileTemporaryCache
    public static Result LoadFrom_FileTempCache(TYPE type, string url, string cacheFileName, bool isAutoDelete, bool foremost, bool isUsingProgress, OnResultCallback callback)
    {
        // Like LoadFrom_FileCache, but the path is built under the temp directory.
        return Load(type, url, FLAG.FileTemporaryCache | (isAutoDelete ? FLAG.AutoDelete : 0), cacheFileName, null, false, foremost ? LOAD_T.Foremost : 0, isUsingProgress, callback);
    }

    public static Result LoadFrom_FileTempCache_Solo(TYPE type, string url, string cacheFileName, bool isAutoDelete, bool isUsingProgress, OnResultCallback callback)
    {
        return Load(type, url, FLAG.FileTemporaryCache | (isAutoDelete ? FLAG.AutoDelete : 0), cacheFileName, null, false, LOAD_T.Solo, isUsingProgress, callback);
    }

    // FileCache | Network
    public static Result LoadFrom_FileCache_or_Network( TYPE type, string url, string cacheFileName, bool isDisableWebRedirection, bool isSaveOnly, bool isAutoDelete, bool foremost, bool isUsingProgress, OnResultCallback callback )
	{
        // The file cache is tried first, then the network. isSaveOnly adds FileCacheSaveOnly:
        // success then means the file is on disk, and Raw stays null.
        return Load(type, url, FLAG.FileCache | FLAG.Network | (isSaveOnly ? FLAG.FileCacheSaveOnly : 0) | (isAutoDelete ? FLAG.AutoDelete : 0), cacheFileName, null, isDisableWebRedirection, foremost ? LOAD_T.Foremost : 0, isUsingProgress, callback);
	}

	public static Result LoadFrom_FileCache_or_Network_Solo( TYPE type, string url, string cacheFileName, bool isDisableWebRedirection, bool isSaveOnly, bool isAutoDelete, bool isUsingProgress, OnResultCallback callback )
	{
        return Load(type, url, FLAG.FileCache | FLAG.Network | (isSaveOnly ? FLAG.FileCacheSaveOnly : 0) | (isAutoDelete ? FLAG.AutoDelete : 0), cacheFileName, null, isDisableWebRedirection, LOAD_T.Solo, isUsingProgress, callback);
	}

    // FileTempCache | Network
    public static Result LoadFrom_FileTempCache_or_Network( TYPE type, string url, string cacheFileName, bool isDisableWebRedirection, bool isSaveOnly, bool isAutoDelete, bool foremost, bool isUsingProgress, OnResultCallback callback )
	{
        return Load(type, url, FLAG.FileTemporaryCache | FLAG.Network | (isSaveOnly ? FLAG.FileCacheSaveOnly : 0) | (isAutoDelete ? FLAG.AutoDelete : 0), cacheFileName, null, isDisableWebRedirection, foremost ? LOAD_T.Foremost : 0, isUsingProgress, callback);
	}

	public static Result LoadFrom_FileTempCache_or_Network_Solo( TYPE type, string url, string cacheFileName, bool isDisableWebRedirection, bool isSaveOnly, bool isAutoDelete, bool isUsingProgress, OnResultCallback callback )
	{
        return Load(type, url, FLAG.FileTemporaryCache | FLAG.Network | (isSaveOnly ? FLAG.FileCacheSaveOnly : 0) | (isAutoDelete ? FLAG.AutoDelete : 0), cacheFileName, null, isDisableWebRedirection, LOAD_T.Solo, isUsingProgress, callback);
    }

	// Ram Cache
	public static Result LoadFrom_RamCache( TYPE type, string url, bool isDisableWebRedirection, bool foremost, bool isUsingProgress, OnResultCallback callback )
	{
        // The RAM cache alone names no loading source. On a miss, OnLoad finds no flag to act on
        // and completes with IsSucceed false.
        return Load(type, url, FLAG.RamCache, null, null, isDisableWebRedirection, foremost ? LOAD_T.Foremost : 0, isUsingProgress, callback);
    }

	public static Result LoadFrom_RamCache_Solo( TYPE type, string url, bool isDisableWebRedirection, bool isUsingProgress, OnResultCallback callback )
	{
        return Load(type, url, FLAG.RamCache, null, null, isDisableWebRedirection, LOAD_T.Solo, isUsingProgress, callback);
    }

	// Ram Cache | FileCache
	public static Result LoadFrom_RamCache_or_FileCache( TYPE type, string url, string cacheFileName, bool foremost, bool isUsingProgress, OnResultCallback callback )
	{
        // No AutoDelete is passed here, but RamCache on its own already makes the finalizer queue
        // textures and bundles for destruction.
        return Load(type, url, FLAG.RamCache | FLAG.FileCache, cacheFileName, null, false, foremost ? LOAD_T.Foremost : 0, isUsingProgress, callback);
    }

	public static Result LoadFrom_RamCache_or_FileCache_Solo( TYPE type, string url, string cacheFileName, bool isUsingProgress, OnResultCallback callback )
	{
        return Load(type, url, FLAG.RamCache | FLAG.FileCache, cacheFileName, null, false, LOAD_T.Solo, isUsingProgress, callback);
    }

    // Ram Cache | FileTempCache
    public static Result LoadFrom_RamCache_or_FileTempCache(TYPE type, string url, string cacheFileName, bool foremost, bool isUsingProgress, OnResultCallback callback)
    {
        return Load(type, url, FLAG.RamCache | FLAG.FileTemporaryCache, cacheFileName, null, false, foremost ? LOAD_T.Foremost : 0, isUsingProgress, callback);
    }

    public static Result LoadFrom_RamCache_or_FileTempCache_Solo(TYPE type, string url, string cacheFileName, bool isUsingProgress, OnResultCallback callback)
    {
        return Load(type, url, FLAG.RamCache | FLAG.FileTemporaryCache, cacheFileName, null, false, LOAD_T.Solo, isUsingProgress, callback);
    }

    // Ram Cache | Network
    public static Result LoadFrom_RamCache_or_Network( TYPE type, string url, bool isDisableWebRedirection, bool foremost, bool isUsingProgress, OnResultCallback callback )
	{
        // The cache key is the URL. A later RAM load of the same URL reuses this Data, even if it
        // was first loaded with other flags.
        return Load(type, url, FLAG.RamCache | FLAG.Network, null, null, isDisableWebRedirection, foremost ? LOAD_T.Foremost : 0, isUsingProgress, callback);
    }

	public static Result LoadFrom_RamCache_or_Network_Solo( TYPE type, string url, bool isDisableWebRedirection, bool isUsingProgress, OnResultCallback callback )
	{
        return Load(type, url, FLAG.RamCache | FLAG.Network, null, null, isDisableWebRedirection, LOAD_T.Solo, isUsingProgress, callback);
    }

	// Ram Cache | FileCache | Network
	public static Result LoadFrom_RamCache_or_FileCache_or_Network( TYPE type, string url, string cacheFileName, bool isDisableWebRedirection, bool foremost, bool isUsingProgress, OnResultCallback callback )
	{
        // The full chain without StreamingAssets: RAM hit, then a valid cache file, then a
        // download that is also saved to the cache file.
        return Load(type, url, FLAG.RamCache | FLAG.FileCache | FLAG.Network, cacheFileName, null, isDisableWebRedirection, foremost ? LOAD_T.Foremost : 0, isUsingProgress, callback);
    }

	public static Result LoadFrom_RamCache_or_FileCache_or_Network_Solo( TYPE type, string url, string cacheFileName, bool isDisableWebRedirection, bool isUsingProgress, OnResultCallback callback )
	{
        return Load(type, url, FLAG.RamCache | FLAG.FileCache | FLAG.Network, cacheFileName, null, isDisableWebRedirection, LOAD_T.Solo, isUsingProgress, callback);
    }

    // Ram Cache | FileTempCache | Newtork
    public static Result LoadFrom_RamCache_or_FileTempCache_or_Network(TYPE type, string url, string cacheFileName, bool isDisableWebRedirection, bool foremost, bool isUsingProgress, OnResultCallback callback)
    {
        return Load(type, url, FLAG.RamCache | FLAG.FileTemporaryCache | FLAG.Network, cacheFileName, null, isDisableWebRedirection, foremost ? LOAD_T.Foremost : 0, isUsingProgress, callback);
    }

    public static Result LoadFrom_RamCache_or_FileTempCache_or_Network_Solo(TYPE type, string url, string cacheFileName, bool isDisableWebRedirection, bool isUsingProgress, OnResultCallback callback)
    {
        return Load(type, url, FLAG.RamCache | FLAG.FileTemporaryCache | FLAG.Network, cacheFileName, null, isDisableWebRedirection, LOAD_T.Solo, isUsingProgress, callback);
    }

    // StreamingAssets only
    public static Result LoadFrom_SA( TYPE type, string saPath, bool foremost, bool isAutoDelete, bool isUsingProgress, OnResultCallback callback )
	{
		// Builds the StreamingAssets URL as STR_SA + saPath. Example: saPath "a/b.bin" gives
		// STR_SA + "a/b.bin". The url passed on is null, so the key becomes this StreamingAssets
		// URL.
		SB_SA_URL.Length = STR_SA.Length;
		SB_SA_URL.Append( saPath );
        return Load(type, null, FLAG.StreamingAssets | (isAutoDelete ? FLAG.AutoDelete : 0), null, SB_SA_URL.ToString(), false, foremost ? LOAD_T.Foremost : 0, isUsingProgress, callback);
    }

	public static Result LoadFrom_SA_Solo( TYPE type, string saPath, bool isAutoDelete, bool isUsingProgress, OnResultCallback callback )
	{
		SB_SA_URL.Length = STR_SA.Length;
		SB_SA_URL.Append( saPath );
        return Load(type, null, FLAG.StreamingAssets | (isAutoDelete ? FLAG.AutoDelete : 0), null, SB_SA_URL.ToString(), false, LOAD_T.Solo, isUsingProgress, callback);
    }

	// StreamingAssets | RamCache
	public static Result LoadFrom_SA_or_RamCache( TYPE type, string saPath, bool foremost, bool isUsingProgress, OnResultCallback callback )
	{
		SB_SA_URL.Length = STR_SA.Length;
		SB_SA_URL.Append( saPath );
        // The key is the StreamingAssets URL because url is null. With no cache file name, OnLoad
        // skips the .ver check and loads the asset directly.
        return Load(type, null, FLAG.StreamingAssets | FLAG.RamCache, null, SB_SA_URL.ToString(), false, foremost ? LOAD_T.Foremost : 0, isUsingProgress, callback);
    }

	public static Result LoadFrom_SA_or_RamCache_Solo( TYPE type, string saPath, bool foremost, bool isUsingProgress, OnResultCallback callback )
	{
		SB_SA_URL.Length = STR_SA.Length;
		SB_SA_URL.Append( saPath );
        return Load(type, null, FLAG.StreamingAssets | FLAG.RamCache, null, SB_SA_URL.ToString(), false, LOAD_T.Solo, isUsingProgress, callback);
    }

	// StreamingAssets | FileCache
	public static Result LoadFrom_SA_or_FileCache( TYPE type, string saPath, string url, string cacheFileName, bool foremost, bool isSaveOnly, bool isAutoDelete, bool isUsingProgress, OnResultCallback callback )
	{
		SB_SA_URL.Length = STR_SA.Length;
		SB_SA_URL.Append( saPath );
        // Here a url is passed, so it becomes the cache key. It is also the text that the
        // StreamingAssets .ver file must hold before that copy is used and saved to the cache.
        return Load(type, url, FLAG.StreamingAssets | FLAG.FileCache | (isSaveOnly ? FLAG.FileCacheSaveOnly : 0) | (isAutoDelete ? FLAG.AutoDelete : 0), cacheFileName, SB_SA_URL.ToString(), false, foremost ? LOAD_T.Foremost : 0, isUsingProgress, callback);
    }

	public static Result LoadFrom_SA_or_FileCache_Solo( TYPE type, string saPath, string url, string cacheFileName, bool isSaveOnly, bool isAutoDelete, bool isUsingProgress, OnResultCallback callback )
	{
		SB_SA_URL.Length = STR_SA.Length;
		SB_SA_URL.Append( saPath );
        return Load(type, url, FLAG.StreamingAssets | FLAG.FileCache | (isSaveOnly ? FLAG.FileCacheSaveOnly : 0) | (isAutoDelete ? FLAG.AutoDelete : 0), cacheFileName, SB_SA_URL.ToString(), false, LOAD_T.Solo, isUsingProgress, callback);
    }

    // StreamingAssets | FileTemporaryCache
    public static Result LoadFrom_SA_or_FileTempCache(TYPE type, string saPath, string url, string cacheFileName, bool foremost, bool isSaveOnly, bool isAutoDelete, bool isUsingProgress, OnResultCallback callback)
    {
        SB_SA_URL.Length = STR_SA.Length;
        SB_SA_URL.Append(saPath);
        return Load(type, url, FLAG.StreamingAssets | FLAG.FileTemporaryCache | (isSaveOnly ? FLAG.FileCacheSaveOnly : 0) | (isAutoDelete ? FLAG.AutoDelete : 0), cacheFileName, SB_SA_URL.ToString(), false, foremost ? LOAD_T.Foremost : 0, isUsingProgress, callback);
    }

    public static Result LoadFrom_SA_or_FileTempCache_Solo(TYPE type, string saPath, string url, string cacheFileName, bool isSaveOnly, bool isAutoDelete, bool isUsingProgress, OnResultCallback callback)
    {
        SB_SA_URL.Length = STR_SA.Length;
        SB_SA_URL.Append(saPath);
        return Load(type, url, FLAG.StreamingAssets | FLAG.FileTemporaryCache | (isSaveOnly ? FLAG.FileCacheSaveOnly : 0) | (isAutoDelete ? FLAG.AutoDelete : 0), cacheFileName, SB_SA_URL.ToString(), false, LOAD_T.Solo, isUsingProgress, callback);
    }

    // StreamingAssets | FileCache | Network
    public static Result LoadFrom_SA_or_FileCache_or_Network( TYPE type, string saPath, string url, string cacheFileName, bool isDisableWebRedirection, bool foremost, bool isSaveOnly, bool isAutoDelete, bool isUsingProgress, OnResultCallback callback )
	{
		SB_SA_URL.Length = STR_SA.Length;
		SB_SA_URL.Append( saPath );
        // Tries the file cache, then StreamingAssets if its .ver file matches url, then the
        // network. Whatever loads from StreamingAssets or the network is written to the file
        // cache.
        return Load(type, url, FLAG.StreamingAssets | FLAG.FileCache | FLAG.Network | (isSaveOnly ? FLAG.FileCacheSaveOnly : 0) | (isAutoDelete ? FLAG.AutoDelete : 0), cacheFileName, SB_SA_URL.ToString(), isDisableWebRedirection, foremost ? LOAD_T.Foremost : 0, isUsingProgress, callback);
    }

	public static Result LoadFrom_SA_or_FileCache_or_Network_Solo( TYPE type, string saPath, string url, string cacheFileName, bool isDisableWebRedirection, bool isSaveOnly, bool isAutoDelete, bool isUsingProgress, OnResultCallback callback )
	{
		SB_SA_URL.Length = STR_SA.Length;
		SB_SA_URL.Append( saPath );
        return Load(type, url, FLAG.StreamingAssets | FLAG.FileCache | FLAG.Network | (isSaveOnly ? FLAG.FileCacheSaveOnly : 0) | (isAutoDelete ? FLAG.AutoDelete : 0), cacheFileName, SB_SA_URL.ToString(), isDisableWebRedirection, LOAD_T.Solo, isUsingProgress, callback);
	}

    // StreamingAssets | FileTemporaryCache | Network
    public static Result LoadFrom_SA_or_FileTempCache_or_Network(TYPE type, string saPath, string url, string cacheFileName, bool isDisableWebRedirection, bool foremost, bool isSaveOnly, bool isAutoDelete, bool isUsingProgress, OnResultCallback callback)
    {
        SB_SA_URL.Length = STR_SA.Length;
        SB_SA_URL.Append(saPath);
        return Load(type, url, FLAG.StreamingAssets | FLAG.FileTemporaryCache | FLAG.Network | (isSaveOnly ? FLAG.FileCacheSaveOnly : 0) | (isAutoDelete ? FLAG.AutoDelete : 0), cacheFileName, SB_SA_URL.ToString(), isDisableWebRedirection, foremost ? LOAD_T.Foremost : 0, isUsingProgress, callback);
    }

    public static Result LoadFrom_SA_or_FileTempCache_or_Network_Solo(TYPE type, string saPath, string url, string cacheFileName, bool isDisableWebRedirection, bool isSaveOnly, bool isAutoDelete, bool isUsingProgress, OnResultCallback callback)
    {
        SB_SA_URL.Length = STR_SA.Length;
        SB_SA_URL.Append(saPath);
        return Load(type, url, FLAG.StreamingAssets | FLAG.FileTemporaryCache | FLAG.Network | (isSaveOnly ? FLAG.FileCacheSaveOnly : 0) | (isAutoDelete ? FLAG.AutoDelete : 0), cacheFileName, SB_SA_URL.ToString(), isDisableWebRedirection, LOAD_T.Solo, isUsingProgress, callback);
    }

    // StreamingAssets | RamCache | FileCache
    public static Result LoadFrom_SA_or_RamCache_or_FileCache( TYPE type, string saPath, string url, string cacheFileName, bool foremost, bool isUsingProgress, OnResultCallback callback )
	{
		SB_SA_URL.Length = STR_SA.Length;
		SB_SA_URL.Append( saPath );
        // RAM hit first; on a miss, a matching cache file, then a StreamingAssets copy whose .ver
        // file matches url. That copy is then saved to the cache file.
        return Load(type, url, FLAG.StreamingAssets | FLAG.RamCache | FLAG.FileCache, cacheFileName, SB_SA_URL.ToString(), false, foremost ? LOAD_T.Foremost : 0, isUsingProgress, callback);
    }

	public static Result LoadFrom_SA_or_RamCache_or_FileCache_Solo( TYPE type, string saPath, string url, string cacheFileName, bool foremost, bool isUsingProgress, OnResultCallback callback )
	{
		SB_SA_URL.Length = STR_SA.Length;
		SB_SA_URL.Append( saPath );
        return Load(type, url, FLAG.StreamingAssets | FLAG.RamCache | FLAG.FileCache, cacheFileName, SB_SA_URL.ToString(), false, LOAD_T.Solo, isUsingProgress, callback);
    }

    // StreamingAssets | RamCache | FileTempCache
    public static Result LoadFrom_SA_or_RamCache_or_FileTempCache(TYPE type, string saPath, string url, string cacheFileName, bool foremost, bool isUsingProgress, OnResultCallback callback)
    {
        SB_SA_URL.Length = STR_SA.Length;
        SB_SA_URL.Append(saPath);
        return Load(type, url, FLAG.StreamingAssets | FLAG.RamCache | FLAG.FileTemporaryCache, cacheFileName, SB_SA_URL.ToString(), false, foremost ? LOAD_T.Foremost : 0, isUsingProgress, callback);
    }

    public static Result LoadFrom_SA_or_RamCache_or_FileTempCache_Solo(TYPE type, string saPath, string url, string cacheFileName, bool foremost, bool isUsingProgress, OnResultCallback callback)
    {
        SB_SA_URL.Length = STR_SA.Length;
        SB_SA_URL.Append(saPath);
        return Load(type, url, FLAG.StreamingAssets | FLAG.RamCache | FLAG.FileTemporaryCache, cacheFileName, SB_SA_URL.ToString(), false, LOAD_T.Solo, isUsingProgress, callback);
    }

    // StreamingAssets | RamCache | FileCache | Network
    public static Result LoadFrom_SA_or_RamCache_or_FileCache_or_Network( TYPE type, string saPath, string url, string cacheFileName, bool isDisableWebRedirection, bool foremost, bool isUsingProgress, OnResultCallback callback )
	{
		SB_SA_URL.Length = STR_SA.Length;
		SB_SA_URL.Append( saPath );
        // Tries all four sources in order: RAM, file cache, StreamingAssets (only when its version
        // matches url), then the network.
        return Load(type, url, FLAG.StreamingAssets | FLAG.RamCache | FLAG.FileCache | FLAG.Network, cacheFileName, SB_SA_URL.ToString(), isDisableWebRedirection, foremost ? LOAD_T.Foremost : 0, isUsingProgress, callback);
    }

	public static Result LoadFrom_SA_or_RamCache_or_FileCache_or_Network_Solo( TYPE type, string saPath, string url, string cacheFileName, bool isDisableWebRedirection, bool foremost, bool isUsingProgress, OnResultCallback callback )
	{
		SB_SA_URL.Length = STR_SA.Length;
		SB_SA_URL.Append( saPath );
        return Load(type, url, FLAG.StreamingAssets | FLAG.RamCache | FLAG.FileCache | FLAG.Network, cacheFileName, SB_SA_URL.ToString(), isDisableWebRedirection, LOAD_T.Solo, isUsingProgress, callback);
    }

    // StreamingAssets | RamCache | FileTempCache | Network
    public static Result LoadFrom_SA_or_RamCache_or_FileTempCache_or_Network(TYPE type, string saPath, string url, string cacheFileName, bool isDisableWebRedirection, bool foremost, bool isUsingProgress, OnResultCallback callback)
    {
        SB_SA_URL.Length = STR_SA.Length;
        SB_SA_URL.Append(saPath);
        return Load(type, url, FLAG.StreamingAssets | FLAG.RamCache | FLAG.FileTemporaryCache | FLAG.Network, cacheFileName, SB_SA_URL.ToString(), isDisableWebRedirection, foremost ? LOAD_T.Foremost : 0, isUsingProgress, callback);
    }

    public static Result LoadFrom_SA_or_RamCache_or_FileTempCache_or_Network_Solo(TYPE type, string saPath, string url, string cacheFileName, bool isDisableWebRedirection, bool foremost, bool isUsingProgress, OnResultCallback callback)
    {
        SB_SA_URL.Length = STR_SA.Length;
        SB_SA_URL.Append(saPath);
        return Load(type, url, FLAG.StreamingAssets | FLAG.RamCache | FLAG.FileTemporaryCache | FLAG.Network, cacheFileName, SB_SA_URL.ToString(), isDisableWebRedirection, LOAD_T.Solo, isUsingProgress, callback);
    }

    /// <summary>
    /// Foremost items are appended to the tail that OnLoadTask takes next. Default items go to the
    /// head and run after everything already queued. Solo skips the slots and starts at once.
    /// </summary>
    private enum LOAD_T
	{
		Default,
		Foremost,
		Solo,
	}

	/// <summary>
	/// Single entry point behind every LoadFrom_ method. It applies ClientRedirection, picks the
	/// key, and either answers from the RAM cache or registers a new Data and schedules OnLoad. It
	/// throws when both url and saUrl are null after redirection, because there is no key.
	/// </summary>
	private static Result Load( TYPE type, string url, FLAG cacheFlag, string cacheFileName, string saUrl, bool isDisableWebRedirection, LOAD_T loadType, bool isUsingProgress, OnResultCallback callback )
	{
		if( ClientRedirection != null ){
			ClientRedirection( ref url, ref cacheFileName, ref saUrl );
		}

		Result ret = new Result();

		string key = url == null ? saUrl : url;  // keyはurlを優先させる
        if (key == null)
        {
            throw new Exception("WWWFile: BAD KEY! = " + cacheFileName);
        }

		// When Commit returns true, the key is treated as a RAM hit and no new load starts. The
		// callback runs now if the data is done, or later from Update through Waits. With no
		// callback nothing is queued.
		if( (cacheFlag & FLAG.RamCache) != 0 && RamCacheMap != null && ret.Commit( key, RamCacheMap ) ){
			if( !(null == callback) ){
                if (ret.Value.IsDone)
                {
                    callback(ret);
                }
                else
                {
                    Waits.AddLast(new WaitInfo(ret, callback));
                }
			}
		}else{
			string cacheFilePath = null;
			// A cache path exists only when a name is given and a file-cache flag is set.
			// Otherwise OnLoad skips the file-cache step and never writes to disk.
			if( !string.IsNullOrEmpty( cacheFileName ) ){
				if( (cacheFlag & FLAG.FileCache) != 0 ){
					SB_PATH.Length = STR_SAVE_DIR_PATH.Length;
					cacheFilePath = SB_PATH.Append( cacheFileName ).ToString();
                }else if ((cacheFlag & FLAG.FileTemporaryCache) != 0) {
                    SB_TMP_PATH.Length = STR_TEMP_DIR_PATH.Length;
                    cacheFilePath = SB_TMP_PATH.Append(cacheFileName).ToString();
                }
			}

			if( (cacheFlag & FLAG.RamCache) != 0 ){
				if( null == RamCacheMap ){
					RamCacheMap = new PoolDictionary<string, Data>( Capacity, MemoryCapacity );
				}
				// New RAM entries start with weight 0. LoadInfo.Complete sets the real weight from
				// MemorySize once the data has arrived.
				ret.Add( key, new Data( type, cacheFlag, url, cacheFilePath, isUsingProgress ), 0, RamCacheMap );
			}else{
				ret.ForceSet( key, new Data( type, cacheFlag, url, cacheFilePath, isUsingProgress ) );
			}

			// LoadInfoの割り当て
			LoadInfo info = new LoadInfo();
			// The LoadInfo copies the needed flags into booleans and fixes the paths now, so later
			// changes to the static builders cannot affect this request.
			info.ret = ret;
			if( (cacheFlag & FLAG.Network) != 0 ){
				info.isNetwork = true;
			}
			if( (cacheFlag & FLAG.StreamingAssets) != 0 ){
				info.isStreamingAssets = true;
				info.saUrl = saUrl;
				// The StreamingAssets version file sits beside the asset: "x.bin" pairs with
				// "x.bin.ver".
				info.saVerUrl = saUrl + ".ver";
			}
			if( cacheFilePath != null ){
				info.cacheFilePath = cacheFilePath;
				if( (cacheFlag & FLAG.FileCache) != 0 ){
					SB_URL.Length = STR_SAVE_DIR_URL.Length;
					info.cacheFileLoadUrl = SB_URL.Append( cacheFileName ).ToString();
					// SB_PATH still holds the cache path built above, because only SB_URL was
					// touched in between, so appending ".ver" yields the cache path plus ".ver".
					// The temp branch below relies on SB_TMP_PATH in the same way.
					info.cacheFileVersionPath = SB_PATH.Append( ".ver" ).ToString();
                }else if ((cacheFlag & FLAG.FileTemporaryCache) != 0) {
                    SB_TMP_URL.Length = STR_TEMP_DIR_URL.Length;
                    info.cacheFileLoadUrl = SB_TMP_URL.Append(cacheFileName).ToString();
                    info.cacheFileVersionPath = SB_TMP_PATH.Append(".ver").ToString();
                }
				info.cacheFileName = cacheFileName;
				// Copies the current static settings into the request. OnLoad reads
				// isUsingGetFileSize from here, but it checks the static IsAutoCreateCacheGroup
				// again when it runs.
				info.isUsingAutoCreateCacheGroup = IsAutoCreateCacheGroup;
				if( (cacheFlag & FLAG.FileCacheSaveOnly) != 0 ){
					info.isSaveOnly = true;
				}
			}
			info.isDisableWebRedirection = isDisableWebRedirection;
			info.isUsingGetFileSize = IsUsingGetFileSize;
			info.callback = callback;

			// LoadInfoの配置
			if( loadType == LOAD_T.Solo ){
				// A solo load is listed for bookkeeping and started right away, so it does not
				// wait behind queued slot work.
				if( SoloList == null ){
					SoloList	= new LinkedList<LoadInfo>();
				}
				SoloList.AddLast( info );
				CoroutineTaskManager.AddTask( OnLoad( info ) );
			}else{
				if( LoadList == null ){
					LoadList = new LoadWorker[LoadSlotCapacity];
					for( int i=0; i<LoadSlotCapacity; ++i ){
						LoadList[i] = new LoadWorker( i );
					}
					LoadSlotCounter	= 0;
				}else{
					// ロード要求を各スロットへ順番に振り分ける
					++LoadSlotCounter;
					// Round-robin over the slots. With 4 slots the first load, which creates
					// LoadList, uses slot 0, and later loads use 1, 2, 3, 0, 1, and so on.
					if( LoadList.Length <= LoadSlotCounter ){
						LoadSlotCounter	= 0;
					}
				}
				LoadWorker w = LoadList[LoadSlotCounter];
				if( loadType == LOAD_T.Foremost ){
					w.list.AddLast( info );
				}else{
					w.list.AddFirst( info );
				}
				// キューが待機中なら実行しておく
				if( w.state == CoroutineTaskManager.STATE.Empty ){
					// Set to Wait before the coroutine starts, so another Load in the same frame
					// does not start a second coroutine for this slot.
					w.state	= CoroutineTaskManager.STATE.Wait;
					CoroutineTaskManager.AddTask( OnLoadTask( w ) );
				}
			}
		}
		return ret;
	}

	// 頻繁にLoadを使用するのに対応システム
	private static IEnumerator OnLoadTask( LoadWorker worker )
	{
		// Drains one slot. Each pass takes the tail item, hands OnLoad to CoroutineTaskManager,
		// yields on what that returns, and then waits one end of frame before the next item.
		// StopTasks sets worker.list to null, which ends the loop after the current item.
		WaitForEndOfFrame wfef = new WaitForEndOfFrame();
		if( worker.list == null ){
			yield break;
		}
		// Wait処理は外部で既に行っているのでここでは行わない
		worker.state = CoroutineTaskManager.STATE.Run;
		while( worker != null && 0 < worker.list.Count ){
			LoadInfo info = null;
			try{
				info = worker.list.Last.Value;
				worker.list.RemoveLast();
			}catch( Exception e ){
				Debug.LogWarning( e );
				break;
			}
			yield return CoroutineTaskManager.AddTask( OnLoad( info ) );
			// 外部からの終了処理が発生した場合は抜ける
			if( worker.list == null ){
				break;
			}
			yield return wfef;
		}
		// Back to Empty, so the next load queued on this slot starts the worker again.
		worker.state = CoroutineTaskManager.STATE.Empty;
	}

	/// <summary>
	/// Checks the permanent cache: true only when the file and its .ver file both exist and the
	/// .ver text equals url.
	/// </summary>
	public static bool FileCacheExists( string cacheFileName, string url )
	{
		SB_PATH.Length = STR_SAVE_DIR_PATH.Length;
		string cacheFilePath = SB_PATH.Append( cacheFileName ).ToString();
		string cacheFileVersionPath = SB_PATH.Append( ".ver" ).ToString();
		return FileExistsAndVerCheck( cacheFilePath, cacheFileVersionPath, url );
	}

    public static bool FileTempCacheExists(string cacheFileName, string url)
    {
        SB_TMP_PATH.Length = STR_TEMP_DIR_PATH.Length;
        string cacheFilePath = SB_TMP_PATH.Append(cacheFileName).ToString();
        string cacheFileVersionPath = SB_TMP_PATH.Append(".ver").ToString();
        return FileExistsAndVerCheck(cacheFilePath, cacheFileVersionPath, url);
    }

    /// <summary>
    /// The version file stores the URL the cache was filled from. A cache file whose .ver text
    /// differs from url, for example after the URL changed, counts as missing.
    /// </summary>
    public static bool FileExistsAndVerCheck( string cacheFilePath, string cacheFileVersionPath, string url )
	{
		string groupDirPath = System.IO.Path.GetDirectoryName( cacheFilePath );
		if( System.IO.File.Exists( cacheFilePath ) && System.IO.File.Exists( cacheFileVersionPath ) ){
			string tmp = System.IO.File.ReadAllText( cacheFileVersionPath );
			return 0==tmp.CompareTo( url );
		}
		return false;
	}

	/// <summary>
	/// Tries the file cache, then StreamingAssets, then the network, each only if nothing succeeded
	/// before it. Successful fetches are written to disk, and Complete is called once at the end.
	/// After every yield it checks IsCanceled and quits without calling Complete, so a canceled
	/// load never fires its callback.
	/// </summary>
	private static IEnumerator OnLoad( LoadInfo loadInfo )
	{
		WaitForEndOfFrame wfef = new WaitForEndOfFrame();
		if( loadInfo.ret.Value.IsCanceled ){
			yield break;
		}

		WWW www = null;
		object raw = null;
		bool isSucceed = false;
		// Set when the result came from StreamingAssets. The file-size step then reports 0 instead
		// of reading the cache file.
		bool isSucceedFromSA = false;   // StreamingAssetsでの最新情報のダウンロードに成功したか
		int optionalCacheFileSize = 0;  // IsUsingGetFileSizeが有効時に正常なFileCache読み込みに成功した場合、キャッシュファイル保存サイズが格納される

		TYPE type = loadInfo.ret.Value.Type;

        // cacheが有効化されている時は、最初にcacheファイルからロードを試みる
        if (!string.IsNullOrEmpty(loadInfo.cacheFilePath)){
			// Creating the group directory up front lets the writes below succeed for names with
			// subdirectories, such as "group/file". A failure is only logged.
			if (IsAutoCreateCacheGroup) {
				try{
                    string dirPath = Path.GetDirectoryName(loadInfo.cacheFilePath);
                    if (!Directory.Exists(dirPath))
                    {
                        Directory.CreateDirectory(dirPath);
                    }
				}catch( Exception e ){
					Except( e, ref www );
				}
			}

			if (FileExistsAndVerCheck(loadInfo.cacheFilePath, loadInfo.cacheFileVersionPath, loadInfo.ret.Value.Url)) {
				// Save-only needs just the file to be present. Nothing is read, so Raw stays null.
				if (loadInfo.isSaveOnly) {
					isSucceed = true;
				} else {
					try {
						// Reads through the file URL built from STR_SAVE_DIR_URL or
						// STR_TEMP_DIR_URL, so the same WWW code path handles disk and network.
						www = new WWW(loadInfo.cacheFileLoadUrl);
					} catch (Exception e) {
						Except( e, ref www );
					}
					if (www != null) {
						loadInfo.ret.Value.Progress = 0;
						if (loadInfo.ret.Value.IsUsingProgress) {
							do {
								yield return wfef;
								if( loadInfo.ret.Value.IsCanceled ){
									www.Dispose();
									www = null;
									yield break;
								}
								loadInfo.ret.Value.Progress = www.progress;
							} while (!www.isDone);
						} else {
							yield return www;
						}
						// 外部からの終了処理が発生した場合は抜ける
						if( loadInfo.ret.Value.IsCanceled ){
							if( www != null ){
								www.Dispose();
								www = null;
							}
							yield break;
						}
						try {
							if (!string.IsNullOrEmpty(www.error)) {
								Error( ref www );
							}else{
                                raw = LoadObject(www, type);
								if( null != raw ){
                                    isSucceed = true;
                                }
							}
						} catch (Exception e) {
							Except( e, ref www );
						}
					}
				}
			}else{
				// バージョンファイルと一致しないキャッシュは使用できない為、削除しておく
				RemoveFile( loadInfo.cacheFilePath, loadInfo.cacheFileVersionPath );
			}
		}	// キャッシュ用保存ルートが指定されている時は、内部から外部に限らずキャッシュ優先

		// StreamingAssetsが有効であり、且つ、URLが存在する場合はその存在チェックを行う
		if( !isSucceed && loadInfo.isStreamingAssets ){
			// When a cache path exists, the StreamingAssets copy is used only if its .ver text
			// matches the request Url, or if Url is null. That text is kept in cacheVerUrl and
			// later written as the cache's version file. Without a cache path the check is
			// skipped.
			bool validSaVersion = false;
			string cacheVerUrl = null;

			// StreamingAssets上の最新のバージョンのチェック
			if (!string.IsNullOrEmpty(loadInfo.cacheFilePath))
			{
				WWW wwwSaVer = null;
				try
				{
					wwwSaVer = new WWW(loadInfo.saVerUrl);
				}
				catch (Exception e)
				{
					Except(e, ref wwwSaVer);
				}
				if (wwwSaVer != null)
				{
					loadInfo.ret.Value.Progress = 0;
					if (loadInfo.ret.Value.IsUsingProgress)
					{
						do
						{
							yield return wfef;
							if (loadInfo.ret.Value.IsCanceled)
							{
								wwwSaVer.Dispose();
								wwwSaVer = null;
								yield break;
							}
							loadInfo.ret.Value.Progress = wwwSaVer.progress;
						} while (!wwwSaVer.isDone);
					}
					else
					{
						yield return wwwSaVer;
					}
					// 外部からの終了処理が発生した場合は抜ける
					if (loadInfo.ret.Value.IsCanceled)
					{
						wwwSaVer.Dispose();
						wwwSaVer = null;
						yield break;
					}
					if (!string.IsNullOrEmpty(wwwSaVer.error))
					{
						Error(ref wwwSaVer);
					}
					else
					{
						cacheVerUrl = wwwSaVer.text;
						if (loadInfo.ret.Value.Url == null || 0 == cacheVerUrl.CompareTo(loadInfo.ret.Value.Url))
						{
							validSaVersion = true;
						}
					}
				}
			}
			else
			{
				validSaVersion = true;
			}

			if (validSaVersion)
			{
				// 最新のバージョンの場合のみ
				try
				{
					www = new WWW(loadInfo.saUrl);
				}
				catch (Exception e)
				{
					Except(e, ref www);
				}
				if (www != null)
				{
					loadInfo.ret.Value.Progress = 0;
					if (loadInfo.ret.Value.IsUsingProgress)
					{
						do
						{
							yield return wfef;
							if (loadInfo.ret.Value.IsCanceled)
							{
								www.Dispose();
								www = null;
								yield break;
							}
							loadInfo.ret.Value.Progress = www.progress;
						} while (!www.isDone);
					}
					else
					{
						yield return www;
					}
					// 外部からの終了処理が発生した場合は抜ける
					if (loadInfo.ret.Value.IsCanceled)
					{
						www.Dispose();
						www = null;
						yield break;
					}
					try
					{
						if (!string.IsNullOrEmpty(www.error))
						{
							Error(ref www);
						}
						else if (loadInfo.isSaveOnly)
						{
							isSucceed = true;
							isSucceedFromSA = true;
						}
						else
						{
							raw = LoadObject(www, type);
							if (raw != null)
							{
								isSucceed = true;
								isSucceedFromSA = true;
							}
						}
					}
					catch (Exception e)
					{
						Except(e, ref www);
					}

					// 最新のバージョンのロードに成功している時のみ保存が行える
					if (isSucceed)
					{
						// Copies the StreamingAssets data into the file cache with the same
						// .bak-then-move steps as the network path. The version file gets the text
						// read from the StreamingAssets .ver file. Write failures turn the result
						// into a failure only for save-only loads.
						if (!string.IsNullOrEmpty(loadInfo.cacheFilePath))
						{
							string bakPath = loadInfo.cacheFilePath + ".bak";
							try
							{
								if (File.Exists(bakPath))
								{
									File.Delete(bakPath);
								}
							}
							catch (Exception e)
							{
								Debug.LogWarning("WWWFile(write): backup file remove failed = " + bakPath);
								Except(e, ref www);
								// Saveのみの場合は最新に失敗
								if (loadInfo.isSaveOnly)
								{
									isSucceed = false;
									isSucceedFromSA = false;
								}
							}
							try
							{
								Debug.Log("!!1 = " + bakPath);
								File.WriteAllBytes(bakPath, www.bytes);
							}
							catch (Exception e)
							{
								Debug.LogWarning("WWWFile(write): backup file write failed = " + bakPath);
								Except(e, ref www);
								// Saveのみの場合は最新に失敗
								if (loadInfo.isSaveOnly)
								{
									isSucceed = false;
									isSucceedFromSA = false;
								}
							}
							yield return wfef;
							if (loadInfo.ret.Value.IsCanceled)
							{
								www.Dispose();
								www = null;
								yield break;
							}
							try
							{
								if (File.Exists(loadInfo.cacheFilePath))
								{
									File.Delete(loadInfo.cacheFilePath);
								}
								File.Move(bakPath, loadInfo.cacheFilePath);
							}
							catch (Exception e)
							{
								Debug.LogWarning("WWWFile(write): move failed = " + bakPath + ", " + loadInfo.cacheFilePath);
								Except(e, ref www);
								if (loadInfo.isSaveOnly)
								{
									isSucceed = false;
									isSucceedFromSA = false;
								}
							}
							try
							{
								bakPath = loadInfo.cacheFileVersionPath + ".bak";
								File.WriteAllText(bakPath, cacheVerUrl);
								if (File.Exists(loadInfo.cacheFileVersionPath))
								{
									File.Delete(loadInfo.cacheFileVersionPath);
								}
								File.Move(bakPath, loadInfo.cacheFileVersionPath);
							}
							catch (Exception e)
							{
								Debug.LogWarning("WWWFile(write): create ver file failed = " + bakPath + ", " + loadInfo.cacheFileVersionPath);
								Except(e, ref www);
								if (loadInfo.isSaveOnly)
								{
									isSucceed = false;
									isSucceedFromSA = false;
								}
							}
							yield return wfef;
							if (loadInfo.ret.Value.IsCanceled)
							{
								www.Dispose();
								www = null;
								yield break;
							}
						}
					}
				}
			}
		}

		// LOAD from Network
		if( !isSucceed && loadInfo.isNetwork ){
			// Downloads from the request Url. An error response, or a LOCATION header different
			// from the Url while redirection is disabled, leaves isSucceed false.
			try{
				www = new WWW( loadInfo.ret.Value.Url );
			}catch( Exception e ){
				Except( e, ref www );
			}
			if( www != null ){
				loadInfo.ret.Value.Progress = 0;
				if (loadInfo.ret.Value.IsUsingProgress) {
					do{
						yield return wfef;
						// 外部からの終了処理が発生した場合は抜ける
						if( loadInfo.ret.Value.IsCanceled ){
							www.Dispose();
							www = null;
							yield break;
						}
						loadInfo.ret.Value.Progress = www.progress;
					}while( !www.isDone );
				}else{
					yield return www;
				}
				// 外部からの終了処理が発生した場合は抜ける
				if( loadInfo.ret.Value.IsCanceled ){
					if( www != null ){
						www.Dispose();
						www = null;
					}
					yield break;
				}
				try{
					if( !string.IsNullOrEmpty( www.error ) ){
						Error( ref www );
					}else if( loadInfo.isDisableWebRedirection && www.responseHeaders.ContainsKey( "LOCATION" ) && www.responseHeaders["LOCATION"] != loadInfo.ret.Value.Url ){
						Except( new Exception("WWWFile error: bad Wi-Fi"), ref www );
					}else{
						if( loadInfo.isSaveOnly ){
							isSucceed = true;
						}else{
							raw = LoadObject( www, type );
							if( null != raw ){
								isSucceed = true;
							}
						}
					}
				}catch( Exception e ){
					Except( e, ref www );
				}

				// キャッシュ用保存ルートが指定されていて、ロードが成功している場合は保存処理に移行
				if( isSucceed && !string.IsNullOrEmpty( loadInfo.cacheFilePath ) ){
					// 保存中のデータに外部からのキャンセルが行われる可能性がある為、テンポラリパスにまずはwwwを出力しておく。成功時のみ、本パスにwwwを出力することで、ファイルの整合性を取っている
					string bakPath = loadInfo.cacheFilePath + ".bak";
					try{
						if( File.Exists( bakPath ) ){
							File.Delete( bakPath );
						}
					}catch( Exception e ){
						Debug.LogWarning( "WWWFile(write): backup file remove failed = " + bakPath );
						Except( e, ref www );
						// NOTE: Saveのみの場合は必須なので、失敗してしまう場合は（単なるキャンセルの時も含めて）失敗として処理する
						if( loadInfo.isSaveOnly ){
							isSucceed = false;
						}
					}
					try{
						File.WriteAllBytes( bakPath, www.bytes );
					}catch( Exception e ){
						Debug.LogWarning( "WWWFile(write): backup file write failed = " + bakPath );
						Except( e, ref www );
						// NOTE: Saveのみの場合は必須なので、失敗してしまう場合は（単なるキャンセルの時も含めて）失敗として処理する
						if( loadInfo.isSaveOnly ){
							isSucceed = false;
						}
					}
					yield return wfef;
					// 外部からの終了処理が発生した場合は抜ける
					if( loadInfo.ret.Value.IsCanceled ){
						www.Dispose();
						www = null;
						yield break;
					}
					try{
						if( File.Exists( loadInfo.cacheFilePath ) ){
							File.Delete( loadInfo.cacheFilePath );
						}
						File.Move( bakPath, loadInfo.cacheFilePath );
					}catch( Exception e ){
						Debug.LogWarning( "WWWFile(write): move failed = " + bakPath +", " + loadInfo.cacheFilePath );
						Except( e, ref www );
						if( loadInfo.isSaveOnly ){
							isSucceed = false;
						}
					}
					try{
						bakPath = loadInfo.cacheFileVersionPath + ".bak";
						// The version file records the Url, which FileExistsAndVerCheck compares
						// against on later loads.
						File.WriteAllText( bakPath, loadInfo.ret.Value.Url );
						if( File.Exists( loadInfo.cacheFileVersionPath ) ){
							File.Delete( loadInfo.cacheFileVersionPath );
						}
						File.Move( bakPath, loadInfo.cacheFileVersionPath );
					}catch( Exception e ){
						Debug.LogWarning( "WWWFile(write): create ver file failed = " + bakPath +", " + loadInfo.cacheFileVersionPath );
						Except( e, ref www );
						if( loadInfo.isSaveOnly ){
							isSucceed = false;
						}
					}
					yield return wfef;
					// 外部からの終了処理が発生した場合は抜ける
					if( loadInfo.ret.Value.IsCanceled ){
						www.Dispose();
						www = null;
						yield break;
					}
				}
			}
		}

		// LOAD from Network
		if( !isSucceed && loadInfo.isNetwork ){
			// If the first network attempt did not succeed, this block makes one more identical
			// attempt, including the save to the cache file.
			try{
				www = new WWW( loadInfo.ret.Value.Url );
			}catch( Exception e ){
				Except( e, ref www );
			}
			if( www != null ){
				loadInfo.ret.Value.Progress = 0;
				if (loadInfo.ret.Value.IsUsingProgress) {
					do{
						yield return wfef;
						// 外部からの終了処理が発生した場合は抜ける
						if( loadInfo.ret.Value.IsCanceled ){
							www.Dispose();
							www = null;
							yield break;
						}
						loadInfo.ret.Value.Progress = www.progress;
					}while( !www.isDone );
				}else{
					yield return www;
				}
				// 外部からの終了処理が発生した場合は抜ける
				if( loadInfo.ret.Value.IsCanceled ){
					if( www != null ){
						www.Dispose();
						www = null;
					}
					yield break;
				}
				try{
					if( !string.IsNullOrEmpty( www.error ) ){
						Error( ref www );
					}else if( loadInfo.isDisableWebRedirection && www.responseHeaders.ContainsKey( "LOCATION" ) && www.responseHeaders["LOCATION"] != loadInfo.ret.Value.Url ){
						Except( new Exception("WWWFile error: bad Wi-Fi"), ref www );
					}else{
						if( loadInfo.isSaveOnly ){
							isSucceed = true;
						}else{
							raw = LoadObject( www, type );
							if( null != raw ){
								isSucceed = true;
							}
						}
					}
				}catch( Exception e ){
					Except( e, ref www );
				}

				// キャッシュ用保存ルートが指定されていて、ロードが成功している場合は保存処理に移行
				if( isSucceed && !string.IsNullOrEmpty( loadInfo.cacheFilePath ) ){
					// 保存中のデータに外部からのキャンセルが行われる可能性がある為、テンポラリパスにまずはwwwを出力しておく。成功時のみ、本パスにwwwを出力することで、ファイルの整合性を取っている
					string bakPath = loadInfo.cacheFilePath + ".bak";
					try{
						if( File.Exists( bakPath ) ){
							File.Delete( bakPath );
						}
					}catch( Exception e ){
						Debug.LogWarning( "WWWFile(write): backup file remove failed = " + bakPath );
						Except( e, ref www );
						// NOTE: Saveのみの場合は必須なので、失敗してしまう場合は（単なるキャンセルの時も含めて）失敗として処理する
						if( loadInfo.isSaveOnly ){
							isSucceed = false;
						}
					}
					try{
						File.WriteAllBytes( bakPath, www.bytes );
					}catch( Exception e ){
						Debug.LogWarning( "WWWFile(write): backup file write failed = " + bakPath );
						Except( e, ref www );
						// NOTE: Saveのみの場合は必須なので、失敗してしまう場合は（単なるキャンセルの時も含めて）失敗として処理する
						if( loadInfo.isSaveOnly ){
							isSucceed = false;
						}
					}
					yield return wfef;
					// 外部からの終了処理が発生した場合は抜ける
					if( loadInfo.ret.Value.IsCanceled ){
						www.Dispose();
						www = null;
						yield break;
					}
					try{
						if( File.Exists( loadInfo.cacheFilePath ) ){
							File.Delete( loadInfo.cacheFilePath );
						}
						File.Move( bakPath, loadInfo.cacheFilePath );
					}catch( Exception e ){
						Debug.LogWarning( "WWWFile(write): move failed = " + bakPath +", " + loadInfo.cacheFilePath );
						Except( e, ref www );
						if( loadInfo.isSaveOnly ){
							isSucceed = false;
						}
					}
					try{
						bakPath = loadInfo.cacheFileVersionPath + ".bak";
						File.WriteAllText( bakPath, loadInfo.ret.Value.Url );
						if( File.Exists( loadInfo.cacheFileVersionPath ) ){
							File.Delete( loadInfo.cacheFileVersionPath );
						}
						File.Move( bakPath, loadInfo.cacheFileVersionPath );
					}catch( Exception e ){
						Debug.LogWarning( "WWWFile(write): create ver file failed = " + bakPath +", " + loadInfo.cacheFileVersionPath );
						Except( e, ref www );
						if( loadInfo.isSaveOnly ){
							isSucceed = false;
						}
					}
					yield return wfef;
					// 外部からの終了処理が発生した場合は抜ける
					if( loadInfo.ret.Value.IsCanceled ){
						www.Dispose();
						www = null;
						yield break;
					}
				}	// キャッシュ用保存ルートが指定されている時は、内部から外部に限らずキャッシュ優先
			}
		}

		// ファイルサイズが使用されて且つ、SA以外でのロード成功時のみ
		if( isSucceed && !string.IsNullOrEmpty( loadInfo.cacheFilePath ) && loadInfo.isUsingGetFileSize ){
			// Runs only when a cache path exists and the size option was on. It reads the cache
			// file's length after the writes above, and uses 0 when the data came from
			// StreamingAssets.
			if( isSucceedFromSA ){
				optionalCacheFileSize = 0;
			}else{
				System.IO.FileInfo fileInfo = new System.IO.FileInfo( loadInfo.cacheFilePath );
				optionalCacheFileSize = (int)fileInfo.Length;
			}
		}

		// Complete runs before the WWW is disposed, because the callback may still need the
		// decoded object.
		loadInfo.Complete( raw, isSucceed, optionalCacheFileSize );
		if( www != null ){
			www.Dispose();
		}
	}

	/// <summary>
	/// Returns the decoded form matching the requested type. Any TYPE value outside the three
	/// handled ones returns null, which callers treat as a failed load.
	/// </summary>
	private static object LoadObject( WWW www, TYPE type )
	{
        if (type == TYPE.Bytes)
        {
            return www.bytes;
        }
        else if (type == TYPE.Texture)
        {
            return www.texture;
        }
        else if (type == TYPE.AssetBundle)
        {
            return www.assetBundle;
        }
        else
        {
            return null;    // NOTE: ほぼありえないが、ロードできないようにはしておく
        }
	}

	/// <summary>
	/// Logs the exception and the request URL. It then disposes the WWW and, through ref, sets the
	/// caller's variable to null, so later checks such as www != null see the request as gone.
	/// </summary>
	private static void Except( Exception e, ref WWW www )
	{
		Debug.LogWarning( e );
		if( www != null ){
			Debug.LogWarning( www.url );
			www.Dispose();
			www = null;
		}
	}

	/// <summary>
	/// Same cleanup as Except, but it logs the WWW's own error text instead of an exception.
	/// </summary>
	private static void Error( ref WWW www )
	{
		if( www != null ){
			if( !string.IsNullOrEmpty( www.error ) ){
				Debug.LogWarning( www.error );
			}
			Debug.LogWarning( www.url );
			www.Dispose();
			www = null;
		}
	}

	// ramキャッシュから特定情報を取得したい場合（主にデバッグ用）
	public static int GetRamCacheRefCount( string url )
	{
		// Returns -1 when no RAM cache has been created yet, which is distinct from any count the
		// map returns.
		if( RamCacheMap != null ){
			return RamCacheMap.GetReferenceCount( url );
		}
		return -1;
	}

	// 指定URLのramキャッシュを削除する
	public static bool RemoveRamCache( string url )
	{
		// Returns false without creating the map when no RAM load has happened yet.
		if( null == RamCacheMap ){
			return false;
		}
		return RamCacheMap.Remove( url );
	}

	// ramキャッシュの全削除
	public static void RemoveRamCacheAll()
	{
		// Purges every entry and drops the map. The next RAM load creates a new one with the
		// current Capacity and MemoryCapacity.
		if( RamCacheMap != null ){
			RamCacheMap.Purge();
			RamCacheMap = null;
		}
	}

	// 使用されていないramキャッシュの全削除
	public static void RemoveUnusedRamCacheAll()
	{
		// Delegates to the map's RemoveUnusedAll, leaving the map itself in place.
		if( RamCacheMap != null ){
			RamCacheMap.RemoveUnusedAll();
		}
	}

	/// <summary>
	/// Cancels every queued slot item and every solo item and removes their RAM entries. It then
	/// nulls the slot lists and LoadList, so running OnLoadTask loops stop and the next load
	/// rebuilds the slots from LoadSlotCapacity. A slot item already inside OnLoad is no longer in
	/// any list; it keeps going and only stops if its own Data is canceled.
	/// </summary>
	public static void StopTasks()
	{
		if( LoadList != null ){
			for( int i=0; i<LoadList.Length; ++i ){
				for( LinkedListNode<LoadInfo> node = LoadList[i].list.First; node != null; node = node.Next ){
					LoadInfo info = node.Value;
					if( info != null && info.ret != null ){
						info.ret.Cancel();
						if( RamCacheMap != null && 0!=(info.ret.Value.Flags & FLAG.RamCache) ){
							RamCacheMap.Remove( info.ret.Key );
						}
					}
				}
				LoadList[i].list.Clear();
				LoadList[i].list = null;
			}
			LoadList = null;
		}

		if( SoloList != null ){
			LinkedListNode<LoadInfo> node = SoloList.First;
			while( node != null ){
				LoadInfo info = node.Value;
				if( info != null && info.ret != null ){
					info.ret.Cancel();
					if( RamCacheMap != null && 0!=(info.ret.Value.Flags & FLAG.RamCache) ){
						RamCacheMap.Remove( info.ret.Key );
					}
				}
				node = node.Next;
			}
			SoloList.Clear();
			SoloList = null;
		}
	}

	// シーン切り替え時に呼び出す用として作った
	public static void Clear()
	{
		// Stops pending work but keeps RAM entries that are still referenced.
		StopTasks();
		RemoveUnusedRamCacheAll();
	}

	// アプリ終了の時に呼び出す以外では、通常は使用禁止
	public static void Terminate()
	{
		// Also drops the whole RAM cache, including entries still in use.
		StopTasks();
        RemoveRamCacheAll();
    }

    /// <summary>
    /// Returns false for a null or empty name. Otherwise it deletes the cache file and its .ver
    /// file under the save directory and returns true if either one existed and was deleted.
    /// </summary>
    public static bool RemoveFileCache( string cacheFileName )
	{
        if (string.IsNullOrEmpty(cacheFileName)) {
            return false;
        }
		SB_PATH.Length = STR_SAVE_DIR_PATH.Length;
		string cacheFilePath = SB_PATH.Append( cacheFileName ).ToString();
		string cacheFileVersionPath = SB_PATH.Append( ".ver" ).ToString();
        return RemoveFile(cacheFilePath, cacheFileVersionPath);
    }

    public static bool RemoveFileTempCache(string cacheFileName)
    {
        if (string.IsNullOrEmpty(cacheFileName))
        {
            return false;
        }
        SB_TMP_PATH.Length = STR_TEMP_DIR_PATH.Length;
        string cacheFilePath = SB_TMP_PATH.Append(cacheFileName).ToString();
        string cacheFileVersionPath = SB_TMP_PATH.Append(".ver").ToString();
        return RemoveFile(cacheFilePath, cacheFileVersionPath);
    }

    /// <summary>
    /// Each delete has its own try, so a failure on the data file does not stop the .ver file from
    /// being removed. Exceptions are logged, not thrown.
    /// </summary>
    private static bool RemoveFile( string cacheFilePath, string cacheFileVersionPath )
	{
        bool isSucceed = false;
        try
        {
            if (File.Exists(cacheFilePath))
            {
                File.Delete(cacheFilePath);
                isSucceed = true;
            }
        }
        catch ( Exception e )
        {
            Debug.LogWarning( e );
        }
		try
		{
			if( File.Exists( cacheFileVersionPath ) )
			{
				File.Delete( cacheFileVersionPath );
				isSucceed = true;
			}
		}
		catch ( Exception e )
		{
			Debug.LogWarning( e );
        }
        return isSucceed;
    }

	/// <summary>
	/// Deletes the whole save directory recursively, including every group and version file under
	/// it. Later loads recreate group folders only when IsAutoCreateCacheGroup is on.
	/// </summary>
	public static void RemoveFileCacheAll()
	{
		try
		{
			if( Directory.Exists( STR_SAVE_DIR_PATH ) )
			{
				Directory.Delete( STR_SAVE_DIR_PATH, true );
			}
		}
		catch ( Exception e )
		{
			Debug.LogWarning( e );
        }
    }

    public static void RemoveFileTempCacheAll()
    {
        try
        {
            if (Directory.Exists(STR_TEMP_DIR_PATH))
            {
                Directory.Delete(STR_TEMP_DIR_PATH, true);
            }
        }
        catch (Exception e)
        {
            Debug.LogWarning(e);
        }
    }

    /// <summary>
    /// Group is a subdirectory path relative to the save directory. Deleting it removes every cache
    /// file and .ver file inside.
    /// </summary>
    public static void RemoveFileCacheGroup( string group )
	{
		try
		{
			SB_PATH.Length = STR_SAVE_DIR_PATH.Length;
			string dirPath = SB_PATH.Append( group ).ToString();
			if( Directory.Exists( dirPath ) )
			{
				Directory.Delete( dirPath, true );
			}
		}
		catch ( Exception e )
		{
			Debug.LogWarning( e );
        }
    }

    public static void RemoveFileTempCacheGroup(string group)
    {
        try
        {
            SB_TMP_PATH.Length = STR_TEMP_DIR_PATH.Length;
            string dirPath = SB_TMP_PATH.Append(group).ToString();
            if (Directory.Exists(dirPath))
            {
                Directory.Delete(dirPath, true);
            }
        }
        catch (Exception e)
        {
            Debug.LogWarning(e);
        }
    }

    /// <summary>
    /// Creates the group directory under the save directory if it is missing. Errors are logged, so
    /// a failure only shows up later when cache writes into it fail.
    /// </summary>
    public static void CreateFileCacheGroup( string group )
	{
		try
		{
			SB_PATH.Length = STR_SAVE_DIR_PATH.Length;
			string dirPath = SB_PATH.Append( group ).ToString();
			if( !Directory.Exists( dirPath ) )
			{
				Directory.CreateDirectory( dirPath );
			}
		}
		catch ( Exception e )
		{
			Debug.LogWarning( e );
        }
    }

    public static void CreateFileTempCacheGroup(string group)
    {
        try
        {
            SB_TMP_PATH.Length = STR_TEMP_DIR_PATH.Length;
            string dirPath = SB_TMP_PATH.Append(group).ToString();
            if (!Directory.Exists(dirPath))
            {
                Directory.CreateDirectory(dirPath);
            }
        }
        catch (Exception e)
        {
            Debug.LogWarning(e);
        }
    }

}
