/*
 * Checks data helpers that need no game server: query parsing, the version map's header and
 * duplicate rows, the Chiper round trip, locale merging and order lists. They still share the
 * engine collection, because LocaleData and MusicData keep static tables that the UI tests also
 * read.
 */
using System.Collections.Generic;
using System.IO;
using System.Text;
using Xunit;

[Collection("engine")]
public class DataRulesTests
{
	[Fact]
	public void UriQueryParsesPairsAndKeepsThePathBeforeTheQuestionMark()
	{
		Dictionary<string, string> result = new Dictionary<string, string>();
		// The path before '?' is returned, and pairs go into the dictionary with quotes stripped,
		// so "m1" is stored as m1.
		string path = UriQuery.Parse("ss://selectmusic?music=\"m1\"&difficult=2", ref result);

		Assert.Equal("ss://selectmusic", path);
		Assert.Equal("m1", result["music"]);
		Assert.Equal("2", result["difficult"]);
		// The single-argument overload gives an empty result for a URI that has no query.
		Assert.Empty(UriQuery.Parse("ss://signup"));
	}

	[Fact]
	public void VersionMapReadsHeaderAndKeepsTheFirstEntryUnlessOverwriting()
	{
		VersionMap map = new VersionMap();
		map.Open(0, "", 4);
		// Two header lines, then rows of path, version and one more field. The malformed line is
		// skipped, and when not overwriting the later row for the same path is ignored, so Count
		// is 1 and the version stays 2.
		StringReader reader = new StringReader("ver:3\nos:android\nseq/a.seq,2,x\nbroken line\nseq/a.seq,5,y\n");
		Assert.True(map.ReadHeader(reader));
		map.Read(reader, false);

		Assert.Equal(3, map.HeaderVersion);
		Assert.Equal("android", map.HeaderOS);
		Assert.Equal(1, map.Count);
		Assert.Equal(2, map["seq/a.seq"].Version);

		// With overwrite set to true, the later row replaces the earlier one.
		map.Read(new StringReader("seq/a.seq,5,y"), true);
		Assert.Equal(5, map.Find("seq/a.seq").Version);
		Assert.Null(map.Find("missing"));
	}

	[Fact]
	public void ChiperRoundTripsAndAWrongKeyGivesNull()
	{
		Chiper.Open();
		byte[] key = Encoding.ASCII.GetBytes("0123456789abcdef0123456789abcdef");
		byte[] iv = Encoding.ASCII.GetBytes("fedcba9876543210");
		// The key is 32 bytes and the IV 16 bytes, and the sealed result is a string.
		string sealedText = Chiper.Encrypt(key, iv, Encoding.UTF8.GetBytes("{\"code\":0}"));

		Assert.Equal("{\"code\":0}", Encoding.UTF8.GetString(Chiper.Decrypt(key, iv, sealedText)));
		byte[] wrong = Encoding.ASCII.GetBytes("1123456789abcdef0123456789abcdef");
		// A key that differs only in its first byte makes Decrypt return null instead of throwing.
		Assert.Null(Chiper.Decrypt(wrong, iv, sealedText));
		Chiper.Close();
	}

	[Fact]
	public void LocaleDataOpenMergesIntoTheBuiltInTextsAndGivesImgValuesTheirFontFile()
	{
		LocaleData.OpenWithInit(new LocaleData[] { new LocaleData("kept", "", "built-in", "", "", "", "", "", "", "", ""), new LocaleData("changed", "", "old", "", "", "", "", "", "", "", "") });
		LocaleData.Open(new LocaleData[] { new LocaleData("changed", "", "new", "", "", "", "", "", "", "", ""), new LocaleData("logo", "", "img?w=10", "", "", "", "", "", "", "", "") });

		Assert.Equal("built-in", LocaleData.Find("kept", "enUS"));
		Assert.Equal("new", LocaleData.Find("changed", "enUS"));
		// A value beginning with img gets a file parameter appended that points to
		// image/font/<locale>/<id>.png.
		Assert.Equal("img?w=10&file=image/font/enUS/logo.png", LocaleData.Find("logo", "enUS"));
	}

	[Fact]
	public void AnOrderListIsIndexedByOrderIndexWhateverTheRowOrder()
	{
		MusicData second = new MusicData { id = "b", orderIndex = 1 };
		MusicData first = new MusicData { id = "a", orderIndex = 0 };
		// Rows are passed in reverse order; OrderList still places each row by its orderIndex.
		MusicData.Open(new MusicData[] { second, first });

		Assert.Same(first, MusicData.OrderList[0]);
		Assert.Same(second, MusicData.OrderList[1]);
		Assert.Same(second, MusicData.Get("b"));
	}
}
