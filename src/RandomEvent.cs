/// <summary>
/// The type of GameManager.RandomEvent; nothing uses it yet.
/// </summary>
public class RandomEvent
{
}
