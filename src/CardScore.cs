/// <summary>
/// Holds an artist, a song, an optional card and a score. GroupIndex is the card's team order
/// index, or -1 when there is no card. The static animation timing is shared by all instances.
/// </summary>
public class CardScore
{
	public static float ScoreAnimStartTime;

	public static float ScoreAnimTime = 2f;

	public float Progress;

	public bool IsAnimPlaying;

	public ArtistData Artist { get; private set; }

	public MusicData Music { get; private set; }

	public CardItem Item { get; private set; }

	public int GroupIndex { get; private set; }

	public int Score { get; private set; }

	public CardScore(ArtistData artist, MusicData music, CardItem item, int score)
	{
		Artist = artist;
		Music = music;
		Item = item;
		GroupIndex = ((!(Item == null)) ? TeamData.Get(Item.GroupDataID).orderIndex : (-1));
		Score = score;
	}
}
