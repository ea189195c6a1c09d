/*
 * Loads small local files through the WWWFile loaders, using file URLs built by MakeFileUrl. It
 * checks each cache level in turn. The first load writes the file cache under the document path
 * and enters the RAM cache with one reference. A RAM lookup shares that value and raises the count
 * to two. The file cache still serves the data after the source is deleted. A missing source gives
 * a failed result with no bytes.
 */
using System.IO;
using Xunit;

[Collection("engine")]
public class WWWFileTests
{
	/// <summary>
	/// Steps frames until the load reports done and fails the test on time-out. It returns the same
	/// result, so a call can wrap the loader directly.
	/// </summary>
	private static WWWFile.Result Wait(WWWFile.Result ret)
	{
		Assert.True(TestEnv.StepUntil(() => ret.Value.IsDone));
		return ret;
	}

	[Fact]
	public void LoadsThroughTheFileCacheAndRamCacheAndAMissingFileFailsQuietly()
	{
		TestEnv.Start();
		string source = Path.Combine(TestEnv.DataDir, "source.bin");
		Directory.CreateDirectory(TestEnv.DataDir);
		File.WriteAllBytes(source, new byte[] { 1, 2, 3 });
		string url = MakeFileUrl.Rebuild(source);

		WWWFile.Result first = Wait(WWWFile.LoadFrom_RamCache_or_FileCache_or_Network(WWWFile.TYPE.Bytes, url, "t/a.bin", false, false, false, null));
		Assert.True(first.Value.IsSucceed);
		Assert.Equal(new byte[] { 1, 2, 3 }, first.Value.Bytes);
		Assert.True(File.Exists(Path.Combine(UnityPath.DocumentPath, "t/a.bin")));
		Assert.Equal(1, WWWFile.GetRamCacheRefCount(url));

		// the RAM cache hands the same data to a second caller
		WWWFile.Result shared = WWWFile.LoadFrom_RamCache_or_FileCache(WWWFile.TYPE.Bytes, url, "t/a.bin", false, false, null);
		Assert.Same(first.Value, shared.Value);
		Assert.Equal(2, WWWFile.GetRamCacheRefCount(url));

		// with the source gone, the file cache still serves it
		File.Delete(source);
		WWWFile.Result cached = Wait(WWWFile.LoadFrom_FileCache(WWWFile.TYPE.Bytes, url, "t/a.bin", false, false, false, null));
		Assert.Equal(new byte[] { 1, 2, 3 }, cached.Value.Bytes);

		WWWFile.Result missing = Wait(WWWFile.LoadFrom_FileCache_or_Network(WWWFile.TYPE.Bytes, MakeFileUrl.Rebuild(source + ".none"), "t/b.bin", false, false, false, false, false, null));
		Assert.False(missing.Value.IsSucceed);
		Assert.Null(missing.Value.Bytes);
	}

	[Fact]
	public void ASlotThatHasFinishedTakesTheNextLoad()
	{
		TestEnv.Start();
		Directory.CreateDirectory(TestEnv.DataDir);
		// the loads go round the four slots, so the fifth lands on a slot that already ran one
		for(int i = 0; i < 6; ++i)
		{
			string source = Path.Combine(TestEnv.DataDir, "slot" + i + ".bin");
			File.WriteAllBytes(source, new byte[] { (byte)i });
			// Each round uses its own source file and cache path, so every load goes through a
			// slot rather than being served from an earlier cached file.
			WWWFile.Result ret = Wait(WWWFile.LoadFrom_FileCache_or_Network(WWWFile.TYPE.Bytes, MakeFileUrl.Rebuild(source), "slots/" + i + ".bin", false, false, false, false, false, null));
			Assert.Equal(new byte[] { (byte)i }, ret.Value.Bytes);
		}
	}
}
