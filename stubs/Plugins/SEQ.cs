// Stand-in for the SEQ native chart sequencer plug-in: the library's own clock and its
// open/close. (The chart reader and sequencer come with the play-a-song work.)
using System.Diagnostics;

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
}
