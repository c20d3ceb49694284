/// <summary>
/// Result of looking one diagonal step away: no move, a plain move or a jump.
/// </summary>
public enum DestinationState
{
    blocked,
    clear,
    jump
}
