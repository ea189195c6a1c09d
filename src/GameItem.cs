/// <summary>
/// Declares an empty type with no members, serving as the value type of GameAccount.ItemMap.
/// </summary>
public class GameItem
{
}
