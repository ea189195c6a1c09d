/*
 * Downloads whatever files a single MusicItem still lacks, with at most one run open at a time.
 * Open queues one OnInstallData task per missing file with CoroutineTaskManager, without waiting
 * between them, and sets each installed file's ProgressUnit slot to 1. OnInstallUpdate polls each
 * frame until every slot reaches 1, then Complete closes the run and reports whether any file
 * failed. Abort, Close or a new Open that bumps Generation makes the running tasks cancel their
 * loads and stop.
 */
using System.Collections;
using UnityEngine;

// 한번에 하나만 진행 가능
public static class SSMusicSingleDownloader
{
	public static bool IsOpened {get; private set;}

	// 준비
	public static void Open(MusicItem musicItem, OnCompleted callback)
	{
		if (IsOpened)															throw new System.Exception("SSMusicSingleDownloader already opened !!");

		Callback = callback;
		++Generation;
		IsOpened = true;
		IsSucceed = false;
		IsFailed = false;

		int idx = 0;
		// idx advances for every file, fetched or not, so the slots always run image, easy,
		// normal, hard and sound, in that order.
		if (!musicItem.IsInstalled_Image)	CoroutineTaskManager.AddTask(OnInstallData(musicItem, MusicItem.EXISTS.Image, idx++, Generation, WWWFile.TYPE.Texture, musicItem.ImageUrl, musicItem.ImageFile));
		else								{	ProgressUnit[idx++] = 1; }
		if (!musicItem.IsInstalled_SeqEasy)	CoroutineTaskManager.AddTask(OnInstallData(musicItem, MusicItem.EXISTS.SeqEasy, idx++, Generation, WWWFile.TYPE.Bytes, musicItem.SeqUrl_Easy, musicItem.SeqFile_Easy));
		else								{	ProgressUnit[idx++] = 1; }
		if (!musicItem.IsInstalled_SeqNormal)	CoroutineTaskManager.AddTask(OnInstallData(musicItem, MusicItem.EXISTS.SeqNormal, idx++, Generation, WWWFile.TYPE.Bytes, musicItem.SeqUrl_Normal, musicItem.SeqFile_Normal));
		else								{	ProgressUnit[idx++] = 1; }
		if (!musicItem.IsInstalled_SeqHard)	CoroutineTaskManager.AddTask(OnInstallData(musicItem, MusicItem.EXISTS.SeqHard, idx++, Generation, WWWFile.TYPE.Bytes, musicItem.SeqUrl_Hard, musicItem.SeqFile_Hard));
		else								{	ProgressUnit[idx++] = 1; }
		if (!musicItem.IsInstalled_Sound)	CoroutineTaskManager.AddTask(OnInstallData(musicItem, MusicItem.EXISTS.Sound, idx++, Generation, WWWFile.TYPE.Bytes, musicItem.SoundUrl, musicItem.SoundFile));
		else								{	ProgressUnit[idx++] = 1; }
		CoroutineTaskManager.AddTask(OnInstallUpdate(Generation));
	}

	// 정보
	private static float ProgressTotal
	{
		get
		{
			float p = 0;
			for (int i = 0; i < ProgressUnit.Length; i++)
				p += ProgressUnit[i];
			return p;
		}
	}
	/// <summary>
	/// For example, slots 1, 1, 0.5, 0 and 1 sum to 3.5 over 5 slots, giving 0.7. IsDone needs all
	/// five slots at 1.
	/// </summary>
	public static	float	Progress	{ get { return ProgressTotal / ProgressUnit.Length; } }

	// 콜백
	public delegate void OnCompleted(bool isSucceed);
	private static OnCompleted Callback;

	// 다운로드 세대
	public	static	int		Generation {get; private set;}
	public	static	bool	IsDone			{ get { return 1f <= Progress; } }
	public	static	bool	IsSucceed	{get; private set;}
	public	static	bool	IsFailed	{get; private set;}

	// 처리
	private static float[] ProgressUnit = new float[SSMusicFirstInstaller.DOWNLOAD_FILE_COUNT];
	/// <summary>
	/// Close runs before the callback, so the callback can start a new download without triggering
	/// the already-opened exception.
	/// </summary>
	private static void Complete()	// 안에서만 사용 가능
	{
		OnCompleted callback = Callback;
		bool isSucceed = IsSucceed;
		Close();
		if (null != callback)
			callback(isSucceed);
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
	/// <summary>
	/// Open never clears ProgressUnit, so values from an earlier run stay until Reset zeroes them
	/// or a new load overwrites them, and IsDone reads those slots.
	/// </summary>
	public static void Reset()
	{
		for (int i = 0; i < ProgressUnit.Length; i++)
			ProgressUnit[i] = 0;
	}

	private static IEnumerator OnInstallUpdate(int generation)
	{
		while (true)
		{
			if(!IsOpened || generation != Generation)
				yield break;
			if (IsDone)
			{
				// Success means no OnInstallData task set IsFailed during this run.
				IsSucceed = !IsFailed;
				Complete();
				yield break;
			}
			yield return wfef;
		}
	}
	private static IEnumerator OnInstallData(MusicItem musicItem, MusicItem.EXISTS exists, int index, int generation, WWWFile.TYPE type, string url, string filePath)
	{
		var ret = WWWFile.LoadFrom_FileCache_or_Network_Solo(type, url, filePath, true, true, true, true, null);
		do
		{
			// The frame wait comes before the first progress write. On a stale generation the load
			// is cancelled before the task exits.
			yield return wfef;
			ProgressUnit[index] = ret.Value.Progress;
			if(!IsOpened || generation != Generation)
			{
				ret.Cancel();
				yield break;
			}
		} while (!ret.Value.IsDone);
		// The slot is set to 1 even on failure, so IsDone can become true and the run completes
		// and reports the failure.
		ProgressUnit[index] = 1;
		if (ret.Value.IsSucceed)
			musicItem.AddFileExists(exists);
		else
			IsFailed = true;
		ret.Close();
	}
	private static WaitForEndOfFrame wfef = new WaitForEndOfFrame();
}
