using System.Collections.Generic;
using Assets.Scripts.Helpers;
using UnityEngine;

/// <summary>
/// One square of the board, made from the square prefab. It holds the pieces standing on it, shows
/// the selection and destination highlights and hands the player's clicks to SquareManager.
/// </summary>
public class CheckerBox : MonoBehaviour
{
    public Vector2Int Coordinates;
    public List<CheckerPiece> CurrentCheckers = new List<CheckerPiece>();
    public bool Locked;
    public Color DestinationSpaceColor;
    public Color SelectoinSpaceColor;
    private bool _isDestination;

    /// <summary>
    /// Taken from the first piece on the square; none when it is empty.
    /// </summary>
    public SpaceState CurrentSpaceState
    {
        get
        {
            if (CurrentCheckers.Count == 0)
            {
                return SpaceState.none;
            }
            return CurrentCheckers[0].CheckerColor == CheckerColor.Red ? SpaceState.red : SpaceState.black;
        }
    }

    public void HighlightSquare(bool destination = false)
    {
        _isDestination = destination;
        var spriteRenderer = GetComponent<SpriteRenderer>();
        spriteRenderer.color = destination ? DestinationSpaceColor : SelectoinSpaceColor;
        spriteRenderer.enabled = true;
    }

    public void DeHighlightSquare()
    {
        _isDestination = false;
        GetComponent<SpriteRenderer>().enabled = false;
    }

    /// <summary>
    /// A click on a destination moves the selected piece there; any other click selects, unless a
    /// square is locked for an extra jump.
    /// </summary>
    private void OnMouseDown()
    {
        var squareManager = SingletonManager.Get<SquareManager>();
        if (_isDestination)
        {
            squareManager.MovePiece(this);
        }
        else if (!squareManager.IsLocked())
        {
            squareManager.SetStartSquare(this);
        }
    }
}
