/// <summary>
/// The two sides: Red is the player, Black is moved by the AI.
/// </summary>
public enum CheckerColor
{
    Red,
    Black
}
