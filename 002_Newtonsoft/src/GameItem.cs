public class GameItem
{
}
