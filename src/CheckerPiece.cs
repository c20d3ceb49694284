using System.Linq;
using Assets.Scripts.Helpers;
using UnityEngine;

/// <summary>
/// A red or black piece. Every frame it belongs to the square it stands on, the nearest one, and it
/// crowns itself on the far row.
/// </summary>
public class CheckerPiece : MonoBehaviour
{
    public CheckerColor CheckerColor;
    public bool IsKing;
    public CheckerBox CurrentBox;
    public CheckerBox LastBox;

    private void Update()
    {
        var checkerBox = SingletonManager.Get<SquareManager>().CheckerBoxes
            .OrderBy(x => Vector3.Distance(x.transform.position, transform.position)).First();
        if (CurrentBox && CurrentBox != checkerBox)
        {
            CurrentBox.CurrentCheckers.Remove(this);
        }
        if (!checkerBox.CurrentCheckers.Contains(this))
        {
            checkerBox.CurrentCheckers.Add(this);
        }
        CurrentBox = LastBox = checkerBox;
        if (checkerBox.Coordinates.y == (CheckerColor == CheckerColor.Red ? 8 : 1))
        {
            IsKing = true;
        }
    }

    /// <summary>
    /// Taken by a jump: the piece leaves its square at once, leaves the AI's list if it is black,
    /// and is destroyed.
    /// </summary>
    public void FadeAway()
    {
        CurrentBox.CurrentCheckers.Remove(this);
        SingletonManager.Get<SquareManager>().RemoveBlackPiece(this);
        Destroy(gameObject);
    }
}
