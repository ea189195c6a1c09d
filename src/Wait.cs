/*
 * Keeps timed waits as Data entries in one linked list owned by a single Instance. Active and
 * ActiveWithProgress append an entry and show the panel, and a wait that uses the lock also raises
 * a counter that shows LockObject. Update recomputes each wait's progress every frame, calls the
 * callbacks of progress waits and completes finished ones. Stop removes a wait without calling
 * back, while Complete removes it and then calls back with Progress 1. Once the list empties,
 * WillHide hides the panel after two LateUpdate frames.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class Wait : GamePanelContents
{
  public class Data
  {
    public Data(float l, bool usingLock, bool usingProgress, OnProgressCallback c)
    {
      // The start time comes from Time.time, so waits follow scaled game time.
      TimeStart = Time.time;
      TimeLength = l;
      IsUsingLock = usingLock;
      IsUsingProgress = usingProgress;
      Callback = c;
    }
    public float TimeStart { get; private set; }
    public float TimeLength { get; private set; }
    public bool IsUsingLock { get; private set; }
    public bool IsUsingProgress { get; private set; }
    public OnProgressCallback Callback { get; private set; }
    public float Progress { get; set; }
  }
  public delegate void OnProgressCallback(Wait.Data handle);

  public UICache LockObject;
  /// <summary>
  /// Counts the live waits that use the lock. LockObject is hidden when this count returns to zero.
  /// </summary>
  private int LockCount;

  public LinkedList<Data> WaitList { get; private set; }

  private static Wait Instance;
  public static bool IsActive
  {
    get { return null != Instance && null != Instance.WaitList && 0 < Instance.WaitList.Count; }
  }
  public static void Purge() { Instance = null; }

  protected override void OnAwake() 
  {
    Instance = this;

    if (WaitList == null)
    {
      WaitList = new LinkedList<Data>();
    }
  }
  protected override void OnStart() { }

  public static Data Active(float timeLength, bool isUsingLock, OnProgressCallback callback)
  {
    return FireActive(timeLength, isUsingLock, false, callback);
  }

  public static Data ActiveWithProgress(float timeLength, bool isUsingLock, OnProgressCallback callback)
  {
    return FireActive(timeLength, isUsingLock, true, callback);
  }

  /// <summary>
  /// Returns null when no Instance exists. Adding a wait also cancels a pending hide.
  /// </summary>
  private static Data FireActive(float timeLength, bool isUsingLock, bool isUsingProgress, OnProgressCallback callback)
  {
    if (null != Instance)
    {
      Instance.Show();
      Instance.WillHide = false;
      Data handle = new Data(timeLength, isUsingLock, isUsingProgress, callback);
      Instance.WaitList.AddLast(handle);
      Instance.IncreaseLock(handle.IsUsingLock);
      return handle;
    }
    return null;
  }

  private void IncreaseLock(bool isUsingLock)
  {
    if (isUsingLock)
    {
      ++Instance.LockCount;
      if (!Instance.LockObject.gameObject.activeSelf)
      {
	Instance.LockObject.gameObject.SetActive(true);
      }
    }
  }
  private void ReleaseLock(bool isUsingLock)
  {
    if (isUsingLock)
    {
      --Instance.LockCount;
      if (Instance.LockCount == 0)
      {
	if (Instance.LockObject.gameObject.activeSelf)
	{
	  Instance.LockObject.gameObject.SetActive(false);
	}
      }
    }
  }
  private void ClearLock()
  {
    Instance.LockCount = 0;
    if (Instance.LockObject.gameObject.activeSelf)
    {
      Instance.LockObject.gameObject.SetActive(false);
    }
  }

  /// <summary>
  /// Removes the wait without invoking its callback. It returns false if the handle is no longer in
  /// the list, for example when it was already stopped or completed.
  /// </summary>
  public static bool Stop(Data handle)
  {
    if (null != Instance)
    {
      var node = Instance.WaitList.Find(handle);
      if (node != null)
      {
	Data data = node.Value;
	Instance.WaitList.Remove(node);
	Instance.ReleaseLock(data.IsUsingLock);

	if (!IsActive) { Instance.WillHide = true; }
	return true;
      }
    }
    return false;
  }
  public static void StopAll()
  {
    if (null != Instance)
    {
      Instance.WaitList.Clear();
      Instance.ClearLock();

      Instance.WillHide = true;
    }
  }

  /// <summary>
  /// The wait is removed and its lock released before the callback runs. A callback that starts a
  /// new wait therefore sets WillHide back to false.
  /// </summary>
  public static bool Complete(Data handle)
  {
    if (null != Instance)
    {
      var node = Instance.WaitList.Find(handle);
      if (node != null)
      {
	Data data = node.Value;
	data.Progress = 1.0f;

	Instance.WaitList.Remove(node);
	Instance.ReleaseLock(data.IsUsingLock);

	if (!IsActive) { Instance.WillHide = true; }

	OnProgressCallback callback = data.Callback;
	if (callback != null) { callback(data); }

	return true;
      }
    }
    return false;
  }
  public static void CompleteAll()
  {
    if (null != Instance)
    {
      // Callbacks run while a copy of the list is walked, and the list is cleared afterwards, so waits these
      // callbacks add are dropped as well.
      foreach (Data data in new List<Data>(Instance.WaitList))
      {
	data.Progress = 1.0f;
	OnProgressCallback callback = data.Callback;
	if (callback != null) { callback(data); }
      }
      Instance.WaitList.Clear();
      Instance.ClearLock();

      Instance.WillHide = true;
    }
  }

  private void Update()
  {
    if (!IsActive) { return; }

    var node = Instance.WaitList.First;
    while (node != null)
    {
      Data data = node.Value;

      // For example, a 2-second wait started 1 second ago has Progress 0.5. A length of zero or
      // less completes on the next Update.
      data.Progress = (0 < data.TimeLength) ? Mathf.Clamp01((Time.time - data.TimeStart) / data.TimeLength) : 1.0f;
      if (data.Progress == 1.0f)
      {
	// The cursor moves on before Complete, because Complete removes the current node from the
	// list.
	node = node.Next;
	Complete(data);
      }
      else
      {
	// Waits without progress get their callback only when they complete.
	if (data.IsUsingProgress)
	{
	  if (node.Value.Callback != null)
	  {
	    node.Value.Callback(data);
	  }
	}
	node = node.Next;
      }
    }
  }

  private bool WillHide;	// NGUI D/D 문제, 층 때문에 한 두 프레임 코드가 돌아줘야 한다.
  /// <summary>
  /// Counts the LateUpdate frames since the hide was requested. It resets when the request is
  /// cancelled by a new wait.
  /// </summary>
  private int HideFrame;
  private void LateUpdate()
  {
    if (WillHide)
    {
      ++HideFrame;
      if (2 <= HideFrame)
      {
        Hide();
        WillHide = false;
        HideFrame = 0;
      }
    }
    else
    {
      if (HideFrame != 0) { HideFrame = 0; }
    }
  }
}
