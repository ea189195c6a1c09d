/*
 * Downloads the missing files for the first entries of MusicItem.OrderList as a batch of
 * coroutines. Open builds InstallList from the first FORCE_DOWNLOAD_RANGE items that lack some
 * file, then starts one OnInstallTask per item plus an OnInstallUpdate monitor. Every coroutine
 * stops once Close runs or a later Open bumps Generation. Each task yields on OnInstallData for
 * the image, three charts and sound, skipping files already installed, and OnInstallData writes
 * per-file progress into ProgressList and adds byte counts to DownloadBytes. The monitor tallies
 * finished items each frame and, when all are done, calls Complete, which closes the installer and
 * reports success only if every item succeeded.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public static class SSMusicFirstInstaller
{
	public const int BUILTIN_RANGE = 0;	// 기본 번들 포함 파일이 아닌 경우 인스톨
	public const int FORCE_DOWNLOAD_RANGE = 0;	// 무조건 리스트의 몇 번째까지 받아놔야 되는지
	/// <summary>
	/// Open sets this flag and Close clears it. Open throws while the flag is true, and every
	/// coroutine exits once it turns false.
	/// </summary>
	public static bool IsOpened = false;
	public const int DOWNLOAD_FILE_COUNT = 5;// 오디오 이미지 SEQ:3
	/// <summary>
	/// A negative Index marks a built-in item. For built-in items, OnInstallData tries streaming
	/// assets before the cache and network, but only for the image and the sound.
	/// </summary>
	public static bool IsBuiltIn(MusicItem mi)	{ return 0 > mi.Index; }

	// 준비
	public static void Open(OnCompleted callback)
	{
		if (IsOpened)					throw new System.Exception("SSMusicFirstInstaller already opened !!");
			
		int FirstInstallIdx = 0;
		int ForceDownLoadIdx = FORCE_DOWNLOAD_RANGE;	// 무조건 리스트의 몇 번째까지 받아놔야 되는지
			
		// The list is created once with capacity MusicItem.Map.Count and is cleared on later Opens
		// rather than replaced.
		if (InstallList == null)		InstallList = new FastArray<InstallData>(MusicItem.Map.Count);
		else							InstallList.Clear();
		// There is one progress slot per file of each candidate item. With FORCE_DOWNLOAD_RANGE at
		// 0 the array is empty and the loop adds nothing, so Count is 0 and Open completes at once
		// with success.
		ProgressList = new float[ForceDownLoadIdx * DOWNLOAD_FILE_COUNT];
		for (int i = 0; i < ProgressList.Length; i++)
			ProgressList[i] = 0;
		for (int i = FirstInstallIdx; i < ForceDownLoadIdx; i++)
		{
			if(i < MusicItem.OrderList.Count)
			{
				var mi = MusicItem.OrderList[i];
				// Null entries and items whose Exists is EXISTS.All are skipped, so an item is
				// queued only when at least one of its files is missing. Running past the end of
				// OrderList stops the loop.
				if (null != mi && mi.Exists != MusicItem.EXISTS.All)
					InstallList.Add(new InstallData(mi));
			}
			else
				break;
		}
		Callback = callback;
		// Bumping Generation makes coroutines left over from an earlier run exit at their next
		// check. The state below is reset before any task starts.
		++Generation;
		IsOpened = true;
		IsSucceed = false;
		DoneCount = 0;
		DownloadBytes = 0;
		if (0 < Count)
		{
			for (int i = 0; i < InstallList.Count; i++)
				CoroutineTaskManager.AddTask(OnInstallTask(i * DOWNLOAD_FILE_COUNT, InstallList[i], Generation));
			CoroutineTaskManager.AddTask(OnInstallUpdate(Generation));
		}
		else
		{
			IsSucceed = true;
			Complete();
		}
	}

	// 정보
	public static	int		Count		{ get { return InstallList.Count; } }
	/// <summary>
	/// For example, 2 items give a denominator of 10, so a ProgressSum of 5 yields 0.5. With no
	/// items the property reports 1.
	/// </summary>
	public static	float	Progress	{ get { return 0 < Count ? ProgressSum / (Count * DOWNLOAD_FILE_COUNT) : 1; } }
	/// <summary>
	/// DoneCount is recomputed by OnInstallUpdate once per frame, so IsDone reflects the tasks as
	/// of the monitor's last pass.
	/// </summary>
	public static	bool	IsDone		{ get { return Count == DoneCount; } }
	public static	int		DownloadBytes;

	// 콜백
	public delegate void OnCompleted(bool isSucceed, FastArray<InstallData> installList);
	private static OnCompleted Callback;

	// 처리
	public static FastArray<InstallData> InstallList;
	public static int DoneCount;
	public static float	ProgressSum;
	// 파일을 각 DOWNLOAD_FILE_COUNT 마다 나눠서 받음
	public static float[] ProgressList;
	/// <summary>
	/// The callback, result and list are copied before Close clears Callback. Because Close also
	/// clears IsOpened first, the callback may call Open again without hitting the already-opened
	/// exception.
	/// </summary>
	private static void Complete()	// 안에서만 사용 가능
	{
		OnCompleted callback = Callback;
		bool isSucceed = IsSucceed;
		FastArray<InstallData> installList = InstallList;
		Close();
		if (null != callback)
			callback(isSucceed, installList);
	}
	public static void Abort()
	{
		Close();
	}
	public static void Close()
	{
		if (IsOpened)
		{
			Callback = null;
			IsOpened = false;
		}
	}

	// 다운로드 세대
	public static int Generation;
	public static bool IsSucceed;

	private static IEnumerator OnInstallUpdate(int generation)
	{
		while (true)
		{
			if (!IsOpened || generation != Generation)
				yield break;
			// DoneCount is rebuilt from zero on every pass rather than incremented, so each item
			// is counted once per frame.
			var succeedCount = DoneCount = 0;
			for (int i = 0; i < InstallList.Count; i++)
			{
				if (InstallList[i].IsDone)
				{
					++DoneCount;
					if (InstallList[i].IsSucceed)
						++succeedCount;
				}
			}

			float sum;
			sum = 0;
			for (int i = 0; i < ProgressList.Length; i++)
			{
				sum += ProgressList[i];
			}
			ProgressSum = sum;

			if (IsDone)
			{
				// Success requires every queued item to have succeeded, so a single failed file
				// fails the whole batch.
				IsSucceed = (succeedCount == Count);
				Complete();
				yield break;
			}
			yield return wfef;
		}
	}
	private static IEnumerator OnInstallTask(int idx, InstallData instData, int generation)
	{
		if(!IsOpened || generation != Generation)
		    yield break;
		var mi = instData.MusicItem;
		var isBuiltIn = IsBuiltIn(mi);

		if (!instData.MusicItem.IsInstalled_Image)
		{
			// The task yields on OnInstallData, then reads the IsInstallChecker flag that task set
			// from the load result. On success it records the file on the MusicItem; otherwise it
			// marks the item failed and carries on with the next file.
			yield return CoroutineTaskManager.AddTask(OnInstallData(idx, instData, generation, isBuiltIn, WWWFile.TYPE.Texture, mi.ImageUrl, mi.ImageFile));
			if(!IsOpened || generation != Generation)
				yield break;
			if (instData.IsInstallChecker) // 정상 설치 됨.
				instData.MusicItem.AddFileExists(MusicItem.EXISTS.Image);
			else
				instData.IsFailed = true;
		}

		if (!instData.MusicItem.IsInstalled_SeqEasy)
		{
			// Charts are always fetched from the cache or the network, because isBuiltIn is passed
			// as false here.
			yield return CoroutineTaskManager.AddTask(OnInstallData(idx + 1, instData, generation, false, WWWFile.TYPE.Bytes, mi.SeqUrl_Easy, mi.SeqFile_Easy));
			if(!IsOpened || generation != Generation)
				yield break;
			if (instData.IsInstallChecker) // 정상 설치 됨.
				instData.MusicItem.AddFileExists(MusicItem.EXISTS.SeqEasy);
			else
				instData.IsFailed = true;
		}

		if (!instData.MusicItem.IsInstalled_SeqNormal)
		{
			yield return CoroutineTaskManager.AddTask(OnInstallData(idx + 2, instData, generation, false, WWWFile.TYPE.Bytes, mi.SeqUrl_Normal, mi.SeqFile_Normal));
			if(!IsOpened || generation != Generation)
				yield break;
			if (instData.IsInstallChecker) // 정상 설치 됨.
				instData.MusicItem.AddFileExists(MusicItem.EXISTS.SeqNormal);
			else
				instData.IsFailed = true;
		}

		if (!instData.MusicItem.IsInstalled_SeqHard)
		{
			yield return CoroutineTaskManager.AddTask(OnInstallData(idx + 3, instData, generation, false, WWWFile.TYPE.Bytes, mi.SeqUrl_Hard, mi.SeqFile_Hard));
			if(!IsOpened || generation != Generation)
				yield break;
			if (instData.IsInstallChecker) // 정상 설치 됨.
				instData.MusicItem.AddFileExists(MusicItem.EXISTS.SeqHard);
			else
				instData.IsFailed = true;
		}

		if (!instData.MusicItem.IsInstalled_Sound)
		{
			yield return CoroutineTaskManager.AddTask(OnInstallData(idx + 4, instData, generation, isBuiltIn, WWWFile.TYPE.Bytes, mi.SoundUrl, mi.SoundFile));
			if(!IsOpened || generation != Generation)
				yield break;
			if (instData.IsInstallChecker) // 정상 설치 됨.
				instData.MusicItem.AddFileExists(MusicItem.EXISTS.Sound);
			else
				instData.IsFailed = true;
		}
		
		// IsDone is set even when some files failed, so the monitor still counts the item as
		// finished. An early exit on a stale generation leaves IsDone unset.
		instData.IsDone = true;
		instData.IsSucceed = !instData.IsFailed;
	}
	private static IEnumerator OnInstallData(int idx, InstallData instData, int generation, bool isBuiltIn, WWWFile.TYPE type, string url, string filePath)
	{
		WWWFile.Result ret;
		if (isBuiltIn)
		{
			// For sound files, the streaming-assets name gets a .v suffix, matching the built-in
			// sound constants in SSD. The cache path and url stay unchanged.
			if(filePath.Contains(".ogg"))
				ret = WWWFile.LoadFrom_SA_or_FileCache_or_Network(type, filePath + ".v", url, filePath, true, true, true, false, true, null);
			else
				ret = WWWFile.LoadFrom_SA_or_FileCache_or_Network(type, filePath, url, filePath, true, true, true, false, true, null);
		}
		else
			ret = WWWFile.LoadFrom_FileCache_or_Network(type, url, filePath, true, true, true, false, true, null);
		do
		{
			// The slot tracks the load's progress once per frame until the load reports done. A
			// stale generation exits without touching instData.
			ProgressList[idx] = ret.Value.Progress;
			yield return wfef;
			if (!IsOpened || generation != Generation)
				yield break;
		} while (!ret.Value.IsDone);
		instData.IsInstallChecker = ret.Value.IsSucceed;
		// CacheFileSize from each file is added to one running total across all files and items in
		// the batch.
		DownloadBytes += ret.Value.CacheFileSize;
		ret.Close();
	}
	private static WaitForEndOfFrame wfef = new WaitForEndOfFrame();

	public class InstallData
	{
		public MusicItem MusicItem;
		public bool IsDone;
		public bool IsSucceed;
		public bool IsFailed;
		public bool IsInstallChecker;

		public InstallData(MusicItem mi)
		{
			MusicItem = mi;
		}
	}
}
