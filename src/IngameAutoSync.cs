/*
 * Runs a rhythm calibration screen as a state machine on top of IngameScene. It waits for the
 * scene and starts a play with calibration zeroed. During play, each counted note drives a
 * SyncNote marker that records the signed hit offset. When the scene stops, the markers glide to
 * the center line and CalculateTotalSyncSec turns the valid offsets into one suggested offset. The
 * result leads to a replay with that offset written to Setting.Calibration, or to a reset.
 * SetState does each step's one-off work, Update polls every frame, and the button handlers move
 * between steps.
 */
using System.Collections.Generic;
using System;
using UnityEngine;

public class IngameAutoSync : MonoBehaviour
{
    [HideInInspector]
    public Transform CachedTransform;

    public UIPanel Panel;

    /// <summary>
    /// Step panels switched by SetStep; Step1Touch and Step1TouchText form the touch prompt that
    /// appears once the scene is ReadyToStart.
    /// </summary>
    public UICache Step1;
    public UICache Step1Touch;
    public UICache Step1TouchText;

    public UICache Step3;

    public UICache Step4_1;
    public UICache Step4_2;

    public UICache Step8;

    /// <summary>
    /// Inspector copies of the marker track ends, published to the statics in Start.
    /// </summary>
    public float SyncStart_;
    public float SyncCenter_;

    /// <summary>
    /// Static so SyncNote.SetPos, which has no reference to the outer component, can read them;
    /// both are y values in Base's local space, SyncStart at t01 = 0 and SyncCenter at t01 = 1 and
    /// also the line markers glide to.
    /// </summary>
    public static float SyncStart;

    public static float SyncCenter;

    /// <summary>
    /// One marker per counted note. Which of Note, Stop or Check is active doubles as its state:
    /// Stop means the note was judged and the marker is frozen, Check means it has reached
    /// SyncCenter.
    /// </summary>
    [Serializable]
    public class SyncNote
    {
        public UICache Base;

        public UICache Note;
        public UICache Stop;
        public UICache Check;

        public AnimationClip TimingAppear;
        public AnimationClip TimingDisappear;
        /// <summary>
        /// Cached by Open and needed by both Play methods.
        /// </summary>
        private AnimationState TimingAppearState;
        private AnimationState TimingDisappearState;

        public UINumber TimingPos;
        public UINumber TimingNeg;

        /// <summary>
        /// True after PlayTimingAppear and false after PlayTimingDisappear, so Update replays
        /// disappear only on markers showing a timing.
        /// </summary>
        [HideInInspector]
        public bool IsTimingAppear;

        /// <summary>
        /// Signed hit offset in seconds, positive when the judge tick came after the calibrated
        /// tick.
        /// </summary>
        [HideInInspector]
        public float DeltaSec;

        /// <summary>
        /// Set only by PlayTimingAppear and cleared by Invalid; CalculateTotalSyncSec counts and
        /// sorts only markers with this set.
        /// </summary>
        [HideInInspector]
        public bool IsValid;

        public void Open()
        {
            // Looks both states up by clip name on Base's Animation component.
            TimingAppearState    = Base.animation[TimingAppear.name];
            TimingDisappearState = Base.animation[TimingDisappear.name];
        }

        public void Hide()
        {
            Note.gameObject.SetActive(false);
            Stop.gameObject.SetActive(false);
            Check.gameObject.SetActive(false);
        }

        /// <summary>
        /// Each Show method leaves exactly one of the three children active, while Hide turns all
        /// three off.
        /// </summary>
        public void ShowNote()
        {
            Note.gameObject.SetActive(true);
            Stop.gameObject.SetActive(false);
            Check.gameObject.SetActive(false);
        }

        public void ShowStop()
        {
            Note.gameObject.SetActive(false);
            Stop.gameObject.SetActive(true);
            Check.gameObject.SetActive(false);
        }

        public void ShowCheck()
        {
            Note.gameObject.SetActive(false);
            Stop.gameObject.SetActive(false);
            Check.gameObject.SetActive(true);
        }

        public void SetPos(float t01)
        {
            Vector3 pos = Base.transform.localPosition;
            // Linear interpolation: t01 = 0.5 puts the marker halfway between SyncStart and
            // SyncCenter, and values above 1 carry it past the center because nothing clamps t01.
            pos.y = SyncStart + ((SyncCenter - SyncStart) * t01);

            Base.transform.localPosition = pos;
        }

        public void Invalid()
        {
            IsValid = false;
        }

        public void PlayTimingAppear(float deltaSec)
        {
            // Sign 0 for zero or positive and 1 for negative. The magnitude is split into whole
            // seconds for TimingPos and truncated hundredths for TimingNeg, so -0.137 shows sign
            // 1, 0 and 13.
            TimingPos.SelectedSign = (0f <= deltaSec ? 0 : 1);
            float delta = Mathf.Abs(deltaSec);
            uint deltaInt = (uint)delta;
            uint deltaDig = (uint)((delta - ((float)deltaInt)) * 100f);

            TimingPos.ForceSetValue(deltaInt);
            TimingNeg.ForceSetValue(deltaDig);

            // The clip is paired with the state cached by Open before it is force-played.
            Base.ChangeAnimByClipAndState(TimingAppear, TimingAppearState);
            Base.animation.ForcePlay(true);

            DeltaSec = deltaSec;
            IsValid = true;

            IsTimingAppear = true;
        }

        public void PlayTimingDisappear()
        {
            Base.ChangeAnimByClipAndState(TimingDisappear, TimingDisappearState);
            Base.animation.ForcePlay(true);

            IsTimingAppear = false;
        }
    }

    public SyncNote[] SyncNotes;

    /// <summary>
    /// Buffers sized once in Awake and refilled by each calculation.
    /// </summary>
    private FastArray<SyncNote> SortedSyncNotes;

    /// <summary>
    /// Gap between two neighboring sorted offsets, with Start the lower DeltaSec and End the
    /// higher.
    /// </summary>
    private struct DistanceInfo
    {
        public float Start;
        public float End;
        public float Distance;
    }

    private FastValueArray<DistanceInfo> Distances;

    public UICache TotalSync;

    public UINumber TotalSyncPos;
    public UINumber TotalSyncNeg;

    /// <summary>
    /// Suggested offset in seconds, kept within -0.2 to 0.2, or 0 after a failed calculation or
    /// OnReset; OnReplayAndSyncApply writes it to Setting.Calibration.
    /// </summary>
    [HideInInspector]
    public float TotalSyncSec;

    /// <summary>
    /// Ascending by DeltaSec. Invalid notes are left out of the list before it is sorted.
    /// </summary>
    private static int SyncNoteSortComparer(SyncNote l, SyncNote r)
    {
        return (l.DeltaSec > r.DeltaSec ? 1 : (l.DeltaSec < r.DeltaSec ? -1 : 0));
    }

    private void CalculateTotalSyncSec()
    {
        // Counts down from 8 for each valid marker; more than two misses or out-of-range hits fail
        // the calculation before the buffers are touched.
        int iInvalidNotes = 8;
        for (int iNote = 0; iNote < SyncNotes.Length; iNote++)
        {
            SyncNote note = SyncNotes[iNote];
            if (note.IsValid)
            {
                iInvalidNotes--;
            }
        }

        if (2 < iInvalidNotes)
        {
            IsAutoSyncSucceed = false;

            TotalSyncSec = 0;
            return;
        }

        SortedSyncNotes.Clear();
        for (int iNote = 0; iNote < SyncNotes.Length; iNote++)
        {
            if (SyncNotes[iNote].IsValid)
            {
                SortedSyncNotes.Add(SyncNotes[iNote]);
            }
        }
        SortedSyncNotes.Sort(SyncNoteSortComparer);

        Distances.Clear();
        // One gap between each pair of adjacent valid notes. Distances was sized in Awake for at
        // most SyncNotes.Length - 1 entries.
        for (int iNote = 0; iNote < SortedSyncNotes.Count - 1; iNote++)
        {
            DistanceInfo info;
            info.Start = SortedSyncNotes[iNote].DeltaSec;
            info.End = SortedSyncNotes[iNote + 1].DeltaSec;
            info.Distance = info.End - info.Start;
            Distances.Add(info);
        }

        // Drops the two widest gaps, taking the first index on ties; if every gap is 0, maxIndex
        // stays 0 and the first gap is dropped. At least six valid markers give at least five
        // gaps, so at least three remain.
        for (int iRemove = 0; iRemove < 2; iRemove++)
        {
            float maxDistance = 0f;
            int maxIndex = 0;
            for (int iDistance = 0; iDistance < Distances.Count; iDistance++)
            {
                DistanceInfo info = Distances[iDistance];
                if (info.Distance > maxDistance)
                {
                    maxDistance = info.Distance;
                    maxIndex = iDistance;
                }
            }

            Distances.RemoveAt(maxIndex);
        }

        // The span runs from the first kept gap's Start to the last kept gap's End. Example:
        // offsets -0.03, -0.01, 0, 0.02, 0.1, 0.19 give gaps 0.02, 0.01, 0.02, 0.08, 0.09.
        // Removing the last gap (0.09) and then the new last gap (0.08) leaves a span of 0.02 -
        // (-0.03) = 0.05.
        float totalDistance = Distances[Distances.Count - 1].End - Distances[0].Start;
        IsAutoSyncSucceed = (0.2f > totalDistance);
        if (IsAutoSyncSucceed)
        {
            // The suggestion is the span's midpoint; in the example, -0.03 + 0.025 = -0.005, which
            // the clamp leaves unchanged.
            float totalSyncSec = Distances[0].Start + (totalDistance * 0.5f);

            TotalSyncSec = Mathf.Clamp(totalSyncSec, -0.2f, 0.2f);
        } else {
            TotalSyncSec = 0f;
        }
    }

    private void AppearTotalSync(bool isGood)
    {
        UICache TotalSyncC = TotalSync;
        UINumber TotalSyncPosC = TotalSyncPos;
        UINumber TotalSyncNegC = TotalSyncNeg;

        // Same sign, whole-second and hundredths split as SyncNote.PlayTimingAppear.
        TotalSyncPosC.SelectedSign = (0f <= TotalSyncSec ? 0 : 1);
        float delta = Mathf.Abs(TotalSyncSec);
        uint deltaInt = (uint)delta;
        uint deltaDig = (uint)((delta - ((float)deltaInt)) * 100f);

        TotalSyncPosC.ForceSetValue(deltaInt);
        TotalSyncNegC.ForceSetValue(deltaDig);

        TotalSyncC.AnimationPlayAndShow(true);
    }

    /// <summary>
    /// Scene OnNext moves to, the lobby unless assigned elsewhere.
    /// </summary>
    public static SceneManager.SCENE PrevScene = SceneManager.SCENE.Lobby;

    /// <summary>
    /// Update and the handlers move through 0, 1, 1Ready, 2, 3, 3Finally, then 4_1 or 4_2.
    /// OnReplayAndSyncApply runs 6, 7, 8, and OnReset returns to 2.
    /// </summary>
    public enum STATE
    {
        Step0_Initial,
        Step1_CheckYourRhythm,
        Step1_CheckYourRhythmReady,
        Step2_DefaultPlay,
        Step3_Wait,
        Step3_WaitFinally,
        Step4_1_Nice,
        Step4_2_Bad,
        Step6_SyncPlay,
        Step7_SyncWait,
        Step8_Great,
    }

    /// <summary>
    /// Keeps the league rank request to at most one per instance.
    /// </summary>
    private bool IsTutorialNotRequestLeague = true;

    private void Awake()
    {
        CachedTransform = transform;

        // Every marker may be valid, so the sorted list needs room for all of them.
        SortedSyncNotes = new FastArray<SyncNote>(SyncNotes.Length);
        Distances = new FastValueArray<DistanceInfo>(SyncNotes.Length - 1);

        for (int iNote = 0; iNote < SyncNotes.Length; iNote++)
        {
            SyncNote note = SyncNotes[iNote];

            // Caches animation states before any timing can play.
            note.Open();
        }
    }

    private void Start()
    {
        // Markers are first positioned in SetState(Step1), which only Update reaches, so these are
        // set before use.
        SyncStart = SyncStart_;
        SyncCenter = SyncCenter_;

        SetState(STATE.Step0_Initial);
    }

    private void ClearSyncNotes()
    {
        for (int iNote = 0; iNote < SyncNotes.Length; iNote++)
        {
            SyncNote note = SyncNotes[iNote];

            note.SetPos(0f);
            note.Hide();
        }
    }

    private void DisappearSyncNoteTimings()
    {
        for (int iNote = 0; iNote < SyncNotes.Length; iNote++)
        {
            SyncNote note = SyncNotes[iNote];

            note.PlayTimingDisappear();
        }
    }

    /// <summary>
    /// Step codes are 1, 3 (also shown for 7), 41, 42 and 8; any other code, such as 2 or 6, hides
    /// every panel.
    /// </summary>
    private void SetStep(int step)
    {
        Step1.gameObject.SetActive(1 == step);
        Step3.gameObject.SetActive(3 == step || 7 == step);
        Step4_1.gameObject.SetActive(41 == step);
        Step4_2.gameObject.SetActive(42 == step);
        Step8.gameObject.SetActive(8 == step);
    }

    public STATE State;
    private bool IsAutoSyncSucceed;
    private bool IsTutorialNext;

    private void SetState(STATE state)
    {
        State = state;

        switch (State)
        {
            case STATE.Step0_Initial:
                break;

            case STATE.Step1_CheckYourRhythm:
                SetStep(1);

                TotalSync.AnimationPlayAndShow(false);

                Step1Touch.gameObject.SetActive(false);
                Step1TouchText.AnimationPlayAndShow(false);

                ClearSyncNotes();

                // Calibration is zeroed before ResyncNotes, so the measuring run starts with no
                // offset.
                Setting.Calibration = 0f;

                {
                    IngameScene ingame = IngameScene.Instance;
                    if (null != ingame)
                    {
                        ingame.ResyncNotes();
                    }
                }
                break;

            case STATE.Step1_CheckYourRhythmReady:
                Step1Touch.gameObject.SetActive(true);
                Step1TouchText.AnimationPlayAndShow(true);
                break;

            case STATE.Step2_DefaultPlay:
            case STATE.Step6_SyncPlay:
                SetStep((int)(STATE.Step2_DefaultPlay == state ? 2 : 6));

                {
                    IngameScene ingame = IngameScene.Instance;
                    if (null != ingame)
                    {
                        ingame.FirePlay();
                    }
                }
                break;

            case STATE.Step3_Wait:
            case STATE.Step7_SyncWait:
                SetStep((int)(STATE.Step3_Wait == state ? 3 : 7));

                // Timing readouts are hidden on every marker while they glide to the center.
                DisappearSyncNoteTimings();
                break;

            case STATE.Step3_WaitFinally:
                {
                    // Update polls this time: the calculation runs 0.25 s later, and the result
                    // step follows at 0.5 s.
                    AutoSyncWaitingStartSec = Time.time;
                    AutoSyncWaitingStep = 0;
                }
                break;

            case STATE.Step4_1_Nice:
                SetStep(41);

                AppearTotalSync(true);
                break;

            case STATE.Step4_2_Bad:
            case STATE.Step8_Great:
                SetStep((int)(STATE.Step4_2_Bad == state ? 42 : 8));

                // In the tutorial, the first Bad or Great result requests the league rank; its
                // callback sets IsTutorialNext, which OnNext waits for.
                if (SSC.IsTutorial && IsTutorialNotRequestLeague)
                {
                    IsTutorialNotRequestLeague = false;

                    SSC.League_GetRank(15f, delegate
                    {
                        IsTutorialNext = true;
                    });
                }

                break;
        }
    }

    private float AutoSyncWaitingStartSec;
    private int AutoSyncWaitingStep;

    private void Update()
    {
        switch (State)
        {
            case STATE.Step0_Initial:
                {
                    IngameScene ingame = IngameScene.Instance;
                    if (null != ingame)
                    {
                        Vector3 pos = CachedTransform.localPosition;

                        // Reparents under the scene root, restoring the local position and
                        // resetting scale, then lets the panel pick up its new root.
                        CachedTransform.parent = ingame.Root.transform;

                        CachedTransform.localScale = Vector3.one;
                        CachedTransform.localPosition = pos;
                        
                        Panel.ResetRoot();

                        SetState(STATE.Step1_CheckYourRhythm);
                    }
                }
                break;

            case STATE.Step1_CheckYourRhythm:
                {
                    IngameScene ingame = IngameScene.Instance;
                    if (null != ingame &&
                        IngameScene.STATE.ReadyToStart == ingame.State)
                    {
                        SetState(STATE.Step1_CheckYourRhythmReady);
                    }
                }
                break;

            case STATE.Step1_CheckYourRhythmReady:
                break;

            case STATE.Step2_DefaultPlay:
            case STATE.Step6_SyncPlay:
                {
                    IngameScene ingame = IngameScene.Instance;
                    if (null != ingame)
                    {
                        if (IngameScene.STATE.Stopped == ingame.State)
                        {
                            ingame.Reset();

                            // Both play steps end when the scene stops; the measuring run goes to
                            // Step3 and the replay to Step7.
                            SetState(STATE.Step2_DefaultPlay == State ? STATE.Step3_Wait : STATE.Step7_SyncWait);
                        }
                        else if (IngameScene.STATE.Running == ingame.State)
                        {
                            FastArray<IngameScene.Note> notes = ingame.Notes;

                            // The k-th play note drives SyncNotes[k]; a long note counts only at
                            // its start.
                            int iSyncCheckNote = -1;
                            for (int iNote = 0; iNote < notes.Count; iNote++)
                            {
                                IngameScene.Note note = notes[iNote];

                                if (!note.IsPlayNote)
                                {
                                    continue;
                                }

                                if (note.IsLongNote && !note.IsLongStart)
                                {
                                    continue;
                                }

                                SyncNote syncNote = SyncNotes[++iSyncCheckNote];

                                // A marker showing Stop is already judged and stays frozen where
                                // it was hit.
                                if (syncNote.Stop.gameObject.activeSelf)
                                {
                                    continue;
                                }

                                float nc01 = note.PosCali01;

                                // The marker appears over the last eighth of the approach:
                                // PosCali01 0.875 maps to 0, 0.9375 to 0.5 and 1.0 to 1.
                                float showT01 = (0.875f <= nc01 ? (nc01 - 0.875f) * 8f : 0f);
                                if (0f < showT01)
                                {
                                    if (!syncNote.Note.gameObject.activeSelf)
                                    {
                                        syncNote.ShowNote();
                                    }

                                    syncNote.SetPos(showT01);

                                    if (IngameScene.JUDGEMENT.None != note.Judge)
                                    {
                                        syncNote.ShowStop();

                                        // Offset in ticks from the calibrated tick. It is
                                        // converted to seconds as a magnitude, and the sign is
                                        // restored when passed on, positive for a late hit.
                                        int tickDValue = note.JudgeTick - note.TickCali;
                                        float deltaSec = ingame.Context.TickToSec(0 < tickDValue ? tickDValue : -tickDValue);

                                        // A Miss, or a hit more than 0.2 s off, marks the marker
                                        // invalid, so the calculation ignores it.
                                        if (IngameScene.JUDGEMENT.Miss == note.Judge ||
                                            0.2f < deltaSec || -0.2f > deltaSec)
                                        {
                                            syncNote.Invalid();
                                        }
                                        else
                                        {
                                            syncNote.PlayTimingAppear((0 < tickDValue ? deltaSec : -deltaSec));
                                        }

                                        // Only the newest judged marker keeps its timing readout.
                                        for (int iNote2 = 0; iNote2 < SyncNotes.Length; iNote2++)
                                        {
                                            if (iNote2 == iSyncCheckNote)
                                            {
                                                continue;
                                            }

                                            if (SyncNotes[iNote2].IsTimingAppear)
                                            {
                                                SyncNotes[iNote2].PlayTimingDisappear();
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                break;

            case STATE.Step3_Wait:
            case STATE.Step7_SyncWait:
                {
                    // A marker counts as done only once Check is showing. One that arrives this
                    // frame still clears the flag, so the step advances on the next frame.
                    bool isFinishedMove = true;

                    for (int iNote = 0; iNote < SyncNotes.Length; iNote++)
                    {
                        SyncNote note = SyncNotes[iNote];

                        if (note.Check.gameObject.activeSelf)
                        {
                            continue;
                        }
                        isFinishedMove = false;

                        // Moves 0.5 local units per Update toward SyncCenter from either side,
                        // snapping to it and showing Check on arrival.
                        Vector3 pos = note.Base.transform.localPosition;
                        if (pos.y < SyncCenter)
                        {
                            pos.y += 0.5f;
                            if (pos.y >= SyncCenter)
                            {
                                pos.y = SyncCenter;

                                note.ShowCheck();
                            }
                        } else {
                            pos.y -= 0.5f;
                            if (pos.y <= SyncCenter)
                            {
                                pos.y = SyncCenter;

                                note.ShowCheck();
                            }
                        }
                        note.Base.transform.localPosition = pos;
                    }

                    if (isFinishedMove)
                    {
                        // The measuring run goes on to the calculation; the replay run ends at
                        // Great without a new calculation.
                        SetState((STATE.Step3_Wait == State ? STATE.Step3_WaitFinally : STATE.Step8_Great));
                    }
                }
                break;

            case STATE.Step3_WaitFinally:
                {
                    float deltaSec = Time.time - AutoSyncWaitingStartSec;

                    // AutoSyncWaitingStep makes each stage run once: step 0 calculates at 0.25 s,
                    // step 1 picks the result at 0.5 s, and step 2 does nothing more.
                    if (0 == AutoSyncWaitingStep && 0.25f <= deltaSec)
                    {
                        AutoSyncWaitingStep = 1;

                        CalculateTotalSyncSec();
                    }
                    else if (1 == AutoSyncWaitingStep && 0.5f <= deltaSec)
                    {
                        AutoSyncWaitingStep = 2;

                        if (IsAutoSyncSucceed)
                        {
                            SetState(STATE.Step4_1_Nice);
                        } else {
                            SetState(STATE.Step4_2_Bad);
                        }
                    }
                }
                break;

            case STATE.Step8_Great:
                break;
        }
    }

    private void OnTouchToStart(GameObject go)
    {
        IngameScene ingame = IngameScene.Instance;
        if (null != ingame)
        {
            ingame.PlaySfx(IngameScene.INGAME_SFX.SELECT);
        }

        SetState(STATE.Step2_DefaultPlay);
    }

    private void OnReplayAndSyncApply(GameObject go)
    {
        // Applies the suggested offset, resyncs the scene's notes and replays, so the new offset
        // can be checked.
        Setting.Calibration = TotalSyncSec;

        IngameScene ingame = IngameScene.Instance;
        if (null != ingame)
        {
            ingame.ResyncNotes();
            ingame.PlaySfx(IngameScene.INGAME_SFX.SELECT);
        }

        ClearSyncNotes();
        
        SetState(STATE.Step6_SyncPlay);
    }

    private void OnReset(GameObject go)
    {
        // Discards both the applied and the suggested offset, then repeats the measuring run.
        Setting.Calibration = TotalSyncSec = 0f;

        IngameScene ingame = IngameScene.Instance;
        if (null != ingame)
        {
            ingame.ResyncNotes();
            ingame.PlaySfx(IngameScene.INGAME_SFX.CANCEL);
        }

        TotalSync.AnimationPlayAndShow(false);

        ClearSyncNotes();

        SetState(STATE.Step2_DefaultPlay);
    }

    private void OnNext(GameObject go)
    {
        IngameScene scene = IngameScene.Instance;
        if (null == scene)
        {
            return;
        }

        scene.PlaySfx(IngameScene.INGAME_SFX.SELECT);

        // After a 0.6 s fade to black, goes to PrevScene, unless this is the tutorial and the rank
        // callback has not yet set IsTutorialNext.
        Fade.Out(Color.black, 0.6f, delegate
        {
            if (SSC.IsTutorial && !IsTutorialNext)
            {
                // Each time the wait callback runs, it shows the loading indicator if inactive.
                // Once IsTutorialNext is true, it completes the indicator and the wait and changes
                // scene; otherwise it sets Popup.Active.
                Wait.ActiveWithProgress(100000000f, true, delegate(Wait.Data h)
                {
                    if (!LoadingIndicator.IsActive)
                    {
                        LoadingIndicator.Active();
                    }

                    if (IsTutorialNext)
                    {
                        LoadingIndicator.Complete();

                        Wait.Complete(h);

                        scene.NextScene(PrevScene);
                    }
                    else
                    {
                        Popup.Active = true;
                    }
                });
            }
            else
            {
                scene.NextScene(PrevScene);
            }
        });
    }
}
