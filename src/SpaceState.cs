/// <summary>
/// What stands on a square: nothing, or a piece of either colour.
/// </summary>
public enum SpaceState
{
    none,
    red,
    black
}
