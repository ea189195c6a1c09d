// Stand-in for the SEQ native chart sequencer plug-in: the library's clock, a chart reader for the
// plain text chart format the README documents, tick/second conversion, and a sequencer that steps
// through the chart in time with the engine stand-in's Time.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;

namespace SEQ
{
	public static class seq
	{
		private static readonly Stopwatch clock = Stopwatch.StartNew();

		public static bool IsOpened { get; private set; }

		/// <summary>Milliseconds of the platform's clock.</summary>
		public static ulong seq_platform_time_ms()
		{
			return (ulong)clock.ElapsedMilliseconds;
		}

		/// <summary>Opens the library with room for the given numbers of contexts; 0 is success.</summary>
		public static int seq_open(int contexts, int sequencers, int workers)
		{
			IsOpened = true;
			return 0;
		}

		public static void seq_close()
		{
			IsOpened = false;
		}
	}

	[StructLayout(LayoutKind.Sequential)]
	public struct SEQInfo
	{
		public int eventCount;
		public int channelCount;
		public int tempoCount;
		public int tickEnd;
	}

	[StructLayout(LayoutKind.Sequential)]
	public struct SEQTempo
	{
		public int tick;
		public double bpm;
		public int tickPerBeat;
		public int beatPerMeasure;
		public double tickPerSec;
		public double secPerBeat;
	}

	[StructLayout(LayoutKind.Sequential)]
	public struct SEQEvent
	{
		public int eventId;
		public int channelId;
		public int indexInChannel;
		public int tick;
		public int tickEnd;
		public int duration;
		public float sec;
		public float secEnd;
		public int objectId;
		public int property;
	}

	/// <summary>One chart read from a file: its info, its tempo and its events, kept in native memory
	/// as the plug-in hands them out by pointer.</summary>
	public unsafe class SeqContext
	{
		private IntPtr memory = IntPtr.Zero;

		/// <summary>The Java player class the Android build hands to the library; no Java here.</summary>
		public static string JniClassName { get; private set; }

		public static void OpenJni(string className) { JniClassName = className; }

		public static void CloseJni() { JniClassName = null; }

		public SEQInfo* Info { get; private set; }
		private SEQTempo* tempo;
		private SEQEvent* events;

		public void OpenFromUri(string uri)
		{
			Close();
			string path = uri.StartsWith("file://") ? new Uri(uri).LocalPath : uri;
			Parse(File.ReadAllLines(path));
		}

		private void Parse(string[] lines)
		{
			SEQTempo t = new SEQTempo();
			t.bpm = 120.0;
			t.tickPerBeat = 480;
			t.beatPerMeasure = 4;
			List<SEQEvent> list = new List<SEQEvent>();
			foreach (string line in lines)
			{
				string text = line.Trim();
				if (text.Length == 0 || text.StartsWith("#")) continue;
				string[] f = text.Split(new char[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
				if (f[0] == "tempo")
				{
					t.bpm = double.Parse(f[1], CultureInfo.InvariantCulture);
					if (f.Length > 2) t.tickPerBeat = int.Parse(f[2]);
					if (f.Length > 3) t.beatPerMeasure = int.Parse(f[3]);
				}
				else if (f[0] == "event")
				{
					SEQEvent e = new SEQEvent();
					e.tick = int.Parse(f[1]);
					e.channelId = int.Parse(f[2]);
					e.duration = f.Length > 3 ? int.Parse(f[3]) : 0;
					e.property = f.Length > 4 ? int.Parse(f[4]) : 0;
					e.objectId = f.Length > 5 ? int.Parse(f[5]) : 0;
					list.Add(e);
				}
				else
				{
					throw new FormatException("unknown chart line: " + text);
				}
			}
			t.secPerBeat = 60.0 / t.bpm;
			t.tickPerSec = t.tickPerBeat / t.secPerBeat;

			// Events are ordered by tick; a stable sort keeps the file order of equal ticks.
			SEQEvent[] sorted = new SEQEvent[list.Count];
			list.CopyTo(sorted);
			int[] order = new int[sorted.Length];
			for (int i = 0; i < order.Length; ++i) order[i] = i;
			Array.Sort(order, (a, b) => sorted[a].tick != sorted[b].tick ? sorted[a].tick.CompareTo(sorted[b].tick) : a.CompareTo(b));

			memory = Marshal.AllocHGlobal(sizeof(SEQInfo) + sizeof(SEQTempo) + sizeof(SEQEvent) * Math.Max(1, sorted.Length));
			Info = (SEQInfo*)memory;
			tempo = (SEQTempo*)(memory + sizeof(SEQInfo));
			events = (SEQEvent*)(memory + sizeof(SEQInfo) + sizeof(SEQTempo));
			*tempo = t;

			Dictionary<int, int> perChannel = new Dictionary<int, int>();
			int tickEnd = 0;
			for (int i = 0; i < order.Length; ++i)
			{
				SEQEvent e = sorted[order[i]];
				int n;
				perChannel.TryGetValue(e.channelId, out n);
				perChannel[e.channelId] = n + 1;
				e.eventId = i;
				e.indexInChannel = n;
				e.tickEnd = e.tick + e.duration;
				e.sec = TickToSec(e.tick);
				e.secEnd = TickToSec(e.tickEnd);
				events[i] = e;
				tickEnd = Math.Max(tickEnd, e.tickEnd);
			}
			SEQInfo info = new SEQInfo();
			info.eventCount = order.Length;
			info.channelCount = perChannel.Count;
			info.tempoCount = 1;
			// the chart ends a measure after its last event ends, so that note can still be judged
			info.tickEnd = tickEnd + t.tickPerBeat * t.beatPerMeasure;
			*Info = info;
		}

		public SEQTempo* GetTempo(int index)
		{
			return tempo;
		}

		public SEQEvent* GetEvent(int index)
		{
			return events + index;
		}

		public int SecToTick(float sec)
		{
			return (int)Math.Floor(sec * tempo->tickPerSec);
		}

		public float TickToSec(int tick)
		{
			return (float)(tick / tempo->tickPerSec);
		}

		public void Close()
		{
			if (memory != IntPtr.Zero)
			{
				Marshal.FreeHGlobal(memory);
				memory = IntPtr.Zero;
				Info = null;
			}
		}
	}

	/// <summary>Plays a context: its position follows the engine's Time while playing.</summary>
	public unsafe class SeqSequencer
	{
		private SeqContext context;
		private bool playing;
		private float lastTime;
		private double tickReal;

		public List<int> ViewEventList { get; private set; }

		public void Open(SeqContext context, int track, int viewCapacity)
		{
			this.context = context;
			ViewEventList = new List<int>(viewCapacity);
			tickReal = 0;
			playing = false;
		}

		public void Close()
		{
			playing = false;
			context = null;
		}

		public bool IsPlaying() { return playing; }

		public void Play()
		{
			playing = true;
			lastTime = UnityEngine.Time.time;
		}

		public void Pause() { playing = false; }

		public void Stop()
		{
			playing = false;
			tickReal = 0;
		}

		/// <summary>Advances by the time passed since the last call; 0 once the chart has ended.</summary>
		public int Update()
		{
			if (playing)
			{
				float now = UnityEngine.Time.time;
				tickReal += (now - lastTime) * context.GetTempo(0)->tickPerSec;
				lastTime = now;
			}
			return tickReal > context.Info->tickEnd ? 0 : 1;
		}

		public double TickReal { get { return tickReal; } }

		public int Tick
		{
			get { return (int)Math.Floor(tickReal); }
			set { tickReal = value; }
		}

		public float Sec
		{
			get { return (float)(tickReal / context.GetTempo(0)->tickPerSec); }
			set { tickReal = value * context.GetTempo(0)->tickPerSec; }
		}

		private double Beats { get { return tickReal / context.GetTempo(0)->tickPerBeat; } }

		public float Beat01 { get { return (float)(Beats - Math.Floor(Beats)); } }

		public float Measure { get { return (float)Math.Floor(Beats / context.GetTempo(0)->beatPerMeasure); } }

		public float Measure01
		{
			get
			{
				double m = Beats / context.GetTempo(0)->beatPerMeasure;
				return (float)(m - Math.Floor(m));
			}
		}

		/// <summary>Lists the events from startEventId whose tick is at most viewTick; true when any.</summary>
		public bool ViewEvent(int track, int viewTick, bool loop, int startEventId)
		{
			ViewEventList.Clear();
			int count = context.Info->eventCount;
			for (int i = Math.Max(0, startEventId); i < count; ++i)
			{
				SEQEvent* e = context.GetEvent(i);
				if (e->tick > viewTick) break;
				ViewEventList.Add(i);
			}
			return ViewEventList.Count > 0;
		}
	}
}
