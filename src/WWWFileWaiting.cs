/*
 * Tracks a batch of WWWFile downloads as one unit. Add collects results, and Start launches a
 * coroutine that recomputes the done count and averaged progress every frame, then runs Callback
 * once all entries are done. A generation counter makes any coroutine left over from before a
 * restart exit without calling Callback.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using StringBuilder = System.Text.StringBuilder;
using Debug = UnityEngine.Debug;


public class WWWFileWaiting
{
	/**
	* Finish.
	*/
	public delegate void OnDoneCallback(WWWFileWaiting thiz);
	public OnDoneCallback Callback { get; set; }

	public List<WWWFile.Result> WaitList { get; private set; }

	protected int DoneCount_ = 0;
	protected float Sumf_ = 0f;

	/// <summary>
	/// Starts at 1, so IsDone is true before the first Start and again after Clear.
	/// </summary>
	protected float Progress_ = 1f;

	private int UpdateGeneration_ = 0;


	public WWWFileWaiting()
	{
	}

	public void Clear()
	{
		if(null != WaitList)
		{
			WaitList.Clear();
		}
		Progress_ = 1f;
		DoneCount_ = 0;
		Sumf_ = 0f;
		IsUpdating = false;
	}

	public void Purge()
	{
		if(null != WaitList)
		{
			for(int i = 0 ; i < WaitList.Count ; i++)
			{
				WaitList[i].Cancel();
				WWWFile.RemoveRamCache( WaitList[i].Value.Url );
			}
		}
		Clear();
	}

	public void Add(WWWFile.Result ret)
	{
		if(null == WaitList)
		{
			WaitList = new List<WWWFile.Result>();
		}
		WaitList.Add(ret);
	}

	public void Start()
	{
		// An empty batch completes at once: Callback runs synchronously and no coroutine starts.
		if(null == WaitList || 0 >= WaitList.Count)
		{
			if(null != Callback)
			{
				Callback(this);
			}
			return;
		}
		if(false == IsUpdating)
		{
			Progress_ = 0f;
			IsUpdating = true;
			// Bumping the generation makes an older UpdateTask, still running after Clear and a
			// new Start, leave its loop and skip the callback.
			UpdateGeneration_ += 1;
			CoroutineTaskManager.AddTask( UpdateTask() );
		}
	}

	public bool IsDone
	{
		get
		{
			return (1f == Progress_);
		}
	}

	public float Progress
	{
		get
		{
			return Progress_;
		}
	}

	public int DoneCount
	{
		get
		{
			return DoneCount_;
		}
	}

	public float Sumf
	{
		get
		{
			return Sumf_;
		}
	}

	public bool IsUpdating
	{
		get;
		protected set;
	}


	protected IEnumerator UpdateTask()
	{
		var endOfFrameWait = new WaitForEndOfFrame();
		int generation = UpdateGeneration_;

		while(true == this.IsUpdating && (false == this.IsDone) && generation == UpdateGeneration_)
		{
			DoneCount_ = 0;
			Sumf_ = 0f;
			for(int i = 0 ; i < WaitList.Count ; i++)
			{
				WWWFile.Result ret = WaitList[i];
				if(true == ret.Value.IsDone)
				{
					DoneCount_ += 1;
					Sumf_ += 1f;
				}
				else if(true == ret.Value.IsUsingProgress)
				{
					Sumf_ += ret.Value.Progress;
				}
			}
			if(DoneCount_ == WaitList.Count)
			{
				Progress_ = 1f;
			}
			else
			{
				// Example: four entries, two done, one at progress 0.5 and one without progress
				// give Sumf 2.5 and Progress 0.625.
				Progress_ = Sumf_ / (float)(WaitList.Count);
			}

			yield return endOfFrameWait;
		}

		if(generation != UpdateGeneration_)
		{
			yield break;
		}

		this.IsUpdating = false;

		if(null != Callback)
		{
			Callback(this);
		}
	}
}
