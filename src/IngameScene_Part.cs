using UnityEngine;
using System;
using System.Collections.Generic;

public partial class IngameScene : MonoBehaviour
{
	/// <summary>
	/// Picks the touch lanes of the key count the difficulty plays (4, 7 or 13 keys), turns their
	/// colliders into the touch rects, and opens the lanes they map to. The 13 channel ids are
	/// shared: a 4-key lane i is channel baseChannelId + i * 4, a 7-key lane i is channel
	/// baseChannelId + i * 2.
	/// </summary>
	void LoadTrackInfo(int baseChannelId)
	{
		switch (SSC.Difficult)
		{
		case SSC.DIFFICULT.Hard:
			TouchTrackRectsSelected = TouchTrackRects13Key;
			TouchTrackRectsSideSelected = TouchTrackRects13KeySide;
			TouchTrackStride = 1;
			break;
		case SSC.DIFFICULT.Normal:
			TouchTrackRectsSelected = TouchTrackRects7Key;
			TouchTrackRectsSideSelected = TouchTrackRects7KeySide;
			TouchTrackStride = 2;
			break;
		default:
			TouchTrackRectsSelected = TouchTrackRects4Key;
			TouchTrackRectsSideSelected = TouchTrackRects4KeySide;
			TouchTrackStride = 4;
			break;
		}

		int laneCount = (TRACK_MAX_NUM - 1) / TouchTrackStride + 1;
		TouchTrackRects = new Rect[laneCount];
		for (int i = 0; i < laneCount; ++i)
		{
			TouchTrackRects[i] = ToTouchRect(TouchTrackRectsSelected[i]);
			TouchTrackInfo[baseChannelId + i * TouchTrackStride].State = TrackInfo.TRACK_STATE.Idle;
		}
		TouchTrackSideRects = new Rect[2];
		for (int i = 0; i < 2; ++i)
		{
			TouchTrackSideRects[i] = ToTouchRect(TouchTrackRectsSideSelected[i]);
		}
	}

	static Rect ToTouchRect(BoxCollider2D box)
	{
		Vector2 center = (Vector2)box.transform.localPosition + box.center;
		return new Rect(center.x - box.size.x * 0.5f, center.y - box.size.y * 0.5f, box.size.x, box.size.y);
	}

	/// <summary>
	/// Writes one Note for each event of the chart, in event order, and links the long notes.
	/// Events on the 13 lane channels are played notes; the others are not. Returns the number of
	/// played notes.
	/// </summary>
	public static unsafe int CreateNotes(SEQ.SeqContext context, FastArray<Note> notes)
	{
		int playNoteCount = 0;
		float noteSyncSec = NoteSyncSec;
		float calibrationSec = CalibrationSec;
		for (int i = 0, iend = context.Info->eventCount; i < iend; ++i)
		{
			SEQ.SEQEvent* raw = context.GetEvent(i);
			bool isPlayNote = 0 <= raw->channelId && raw->channelId < TRACK_MAX_NUM;
			notes[i] = new Note(context, raw, isPlayNote, noteSyncSec, calibrationSec);
			if (isPlayNote)
			{
				playNoteCount++;
			}
		}
		return playNoteCount;
	}

	/// <summary>
	/// Loads the chart without the loading scene (the ingame scene started on its own): from the
	/// command line of the chart tool, or else the test song of TestKey under StreamingAssets/test.
	/// </summary>
	unsafe void LoadSequencer_Test()
	{
		string patternUri = null;
		string audioUri = null;
		int startTick = 0;
		IsLoadFromTool = IsToolVer && LoadFromTool(out patternUri, out startTick);
		if (!IsLoadFromTool)
		{
			LoadTestUnity(out patternUri, out audioUri);
		}

		if (null != audioUri)
		{
			Audio = MiniAudioCS.OpenOneshot(MakeFileUrl.Rebuild(audioUri));
		}
		Context = new SEQ.SeqContext();
		Context.OpenFromUri(MakeFileUrl.Rebuild(patternUri));
		Sequencer = new SEQ.SeqSequencer();
		Sequencer.Open(Context, 0, 256);
		LoadTrackInfo(0);

		SequenceInfo = *Context.Info;
		Tempo = *Context.GetTempo(0);
		Notes = new FastArray<Note>(SequenceInfo.eventCount);
		Notes.Resize(SequenceInfo.eventCount);
		BottomNotes = new CachedList<Note>(SequenceInfo.eventCount);
		LongNotes = new CachedList<LongNoteInfo>(Mathf.Max(4, SequenceInfo.eventCount / 2));
		PlayNoteCount = CreateNotes(Context, Notes);
		for (int i = 0; i < Notes.Count; ++i)
		{
			if (Notes[i].IsLongStart)
			{
				LongNoteInfo.Create(Notes[i], Notes);
			}
		}
		TestPlayTime = Context.TickToSec(startTick);

		Score = new ScoreData(PlayNoteCount, Cards.Count, SSC.Difficult, 0);
		FeverTable = new FeverTableData(PlayNoteCount);
	}
}
