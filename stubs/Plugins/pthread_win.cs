// Stand-in for the pthread_win native plug-in: .NET threads need no setup, so Setup only notes it ran.
namespace Global
{
	public static class pthread_win
	{
		public static bool IsSetup { get; private set; }

		public static void Setup()
		{
			IsSetup = true;
		}
	}
}
