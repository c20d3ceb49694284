using System;
using System.Linq;
using System.Text;
using Assets.Scripts.Helpers;
using UnityEngine;

/// <summary>
/// Does the engine's part for the console start and the tests: builds the scene that the Unity
/// editor would hold, runs frames, delivers the player's clicks and prints the board as text.
/// </summary>
public static class CheckersScene
{
    private const float FrameTime = 1f / 30;

    /// <summary>
    /// A fresh scene: the board with SquareManager and its inspector values, the square prefab,
    /// 12 red men on the dark squares of rows 1 to 3, 12 black men on rows 6 to 8 and the finger;
    /// then its first frame.
    /// </summary>
    public static SquareManager Build()
    {
        Scene.Load();
        SingletonManager.Init();
        var squarePrefab = new GameObject();
        squarePrefab.AddComponent<SpriteRenderer>();
        squarePrefab.AddComponent<CheckerBox>();

        var finger = new GameObject();
        finger.AddComponent<SpriteRenderer>();
        var followMouse = finger.AddComponent<FollowMouse>();
        followMouse.Active = true;
        Scene.Add(finger);

        var board = new GameObject();
        var squareManager = board.AddComponent<SquareManager>();
        squareManager.PlayerSelectColor = new Color(0, 1, 0);
        squareManager.PlayerDestinationColor = new Color(0, 0, 1);
        squareManager.AiSelectColor = new Color(1, 0.5f, 0);
        squareManager.AiDestinationColor = new Color(1, 1, 0);
        squareManager.SquareSize = 1;
        squareManager.TimeToMoveOneSpace = 0.25f;
        squareManager.AIWaitTime1 = 0.5f;
        squareManager.AIWaitTime2 = 0.5f;
        squareManager.AIWaitAfterBomb = 1;
        squareManager.PitchVariance = 0.1f;
        squareManager.TimePlayerIdleAllowed = 30;
        squareManager.SlideSfx = board.AddComponent<AudioSource>();
        squareManager.JumpSfx = board.AddComponent<AudioSource>();
        squareManager.SquarePrefab = squarePrefab;
        squareManager.Finger = followMouse;
        Scene.Add(board);

        for (int y = 1; y < 9; y++)
        {
            for (int x = 1; x < 9; x++)
            {
                if ((x + y) % 2 == 0 && (y < 4 || y > 5))
                {
                    var piece = new GameObject();
                    piece.transform.position = new Vector3(x - 1, y - 1, 0) * squareManager.SquareSize;
                    piece.AddComponent<CheckerPiece>().CheckerColor = y < 4 ? CheckerColor.Red : CheckerColor.Black;
                    Scene.Add(piece);
                }
            }
        }
        Scene.RunFrame(FrameTime);
        return squareManager;
    }

    public static void Wait(float seconds)
    {
        for (float time = 0; time < seconds; time += FrameTime)
        {
            Scene.RunFrame(FrameTime);
        }
    }

    public static CheckerBox Box(int x, int y)
    {
        return SingletonManager.Get<SquareManager>().CheckerBoxes.First(box => box.Coordinates == new Vector2Int(x, y));
    }

    /// <summary>
    /// The pointer goes to the square and the square gets the click.
    /// </summary>
    public static void Click(int x, int y)
    {
        var box = Box(x, y);
        Input.mousePosition = box.transform.position;
        box.SendMessage("OnMouseDown");
    }

    /// <summary>
    /// The piece drawn on square x, y, wherever its square links stand.
    /// </summary>
    public static CheckerPiece PieceAt(int x, int y)
    {
        var squareSize = SingletonManager.Get<SquareManager>().SquareSize;
        return UnityEngine.Object.FindObjectsOfType<CheckerPiece>().FirstOrDefault(piece =>
            Math.Round(piece.transform.position.x / squareSize) == x - 1 && Math.Round(piece.transform.position.y / squareSize) == y - 1);
    }

    /// <summary>
    /// Row 8 on top: r and b are men, R and B kings, . an empty dark square; [ ] marks the
    /// selected square and ( ) a destination.
    /// </summary>
    public static string Print()
    {
        var squareManager = SingletonManager.Get<SquareManager>();
        var text = new StringBuilder();
        for (int y = 8; y > 0; y--)
        {
            text.Append(y).Append(' ');
            for (int x = 1; x < 9; x++)
            {
                var piece = PieceAt(x, y);
                var symbol = !piece ? ((x + y) % 2 == 0 ? '.' : ' ')
                    : piece.CheckerColor == CheckerColor.Red ? (piece.IsKing ? 'R' : 'r') : (piece.IsKing ? 'B' : 'b');
                var box = Box(x, y);
                var spriteRenderer = box.GetComponent<SpriteRenderer>();
                text.Append(!spriteRenderer.enabled ? $" {symbol} "
                    : spriteRenderer.color.Equals(box.DestinationSpaceColor) ? $"({symbol})" : $"[{symbol}]");
            }
            text.AppendLine();
        }
        text.AppendLine("   1  2  3  4  5  6  7  8");
        text.Append($"Turn: {squareManager.CurrentTurnColor}   Finger: {(squareManager.Finger.GetComponent<SpriteRenderer>().enabled ? "shown" : "hidden")}");
        return text.ToString();
    }
}
