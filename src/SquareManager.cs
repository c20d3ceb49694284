/*
 * Runs a checkers match on an 8×8 grid of squares built at startup: the player moves Red and an AI
 * moves Black. A turn goes from SetStartSquare, which highlights where a piece can go, to
 * MovePiece, which fades a jumped piece and starts the MovePiecePosition animation. When that
 * animation ends, CheckForExtraJump either chains another capture or SwitchTurns hands over play.
 * On Black's turn SwitchTurns schedules AITurn; TakeAiTurn picks a move and SimulateMove plays it
 * through the same SetStartSquare and MovePiece calls. The flags _isMoving, _isJumping and
 * _isBombPause gate input and AI timing, while BombPause, BombResume and the idle-timeout
 * ResetMove abort and restart a turn.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Helpers;
using UnityEngine;

public class SquareManager : MonoBehaviour
{
    public Color PlayerSelectColor;
    public Color AiSelectColor;
    public Color PlayerDestinationColor;
    public Color AiDestinationColor;

    public float Scale = 1.45f;
    public float PitchVariance;

    public AudioSource SlideSfx;
    public AudioSource JumpSfx;
    public GameObject SquarePrefab;
    public List<CheckerBox> CheckerBoxes;
    public float SquareSize;
    public float OptionalZScale;
    /// <summary>
    /// The selected source square. SetStartSquare sets it, the one-argument MovePiece takes and
    /// clears it, and MovePiece sets it to the landing square during a capture so a follow-up
    /// capture starts there.
    /// </summary>
    CheckerBox _boxToMoveFrom;

    public float TimeToMoveOneSpace;
    public CheckerColor CurrentTurnColor;

    /// <summary>
    /// True from the moment MovePiece starts a capture until CheckForExtraJump, SwitchTurns,
    /// BombPause or ResetMove clears it; MovePiecePosition reads it to choose between a follow-up
    /// jump check and a turn switch.
    /// </summary>
    [SerializeField]
    public bool _isJumping;

    /// <summary>
    /// Set as soon as MovePiece runs; while it is true, SetStartSquare ignores selections and
    /// TakeAiTurn waits.
    /// </summary>
    [SerializeField]
    public bool _isMoving;

    /// <summary>
    /// The black pieces the AI chooses from, gathered once in Start and pruned through
    /// RemoveBlackPiece.
    /// </summary>
    public List<CheckerPiece> BlackCheckerPieces;
    public FollowMouse Finger;
    public float AIWaitTime1;
    public float AIWaitTime2;
    public float AIWaitAfterBomb;
    [SerializeField]
    private bool _isBombPause;
    public bool PlayerHasGone;
    private bool _hasGone;
    /// <summary>
    /// Seconds of Red's turn without a valid selection; SetStartSquare and ResetMove zero it.
    /// </summary>
    public float TimePlayerIdle;
    public float TimePlayerIdleAllowed;
    /// <summary>
    /// Counts finished non-capturing moves; SwitchTurns copies the count into lastMoveCount at
    /// every turn change.
    /// </summary>
    private int moveCount;
    private int lastMoveCount;


    // Start is called before the first frame update
    private void Start ()
    {
        CreateBoard();
        BlackCheckerPieces = FindObjectsOfType<CheckerPiece>().Where(x => x.CheckerColor == CheckerColor.Black).ToList();
    }

    public void RemoveBlackPiece(CheckerPiece pieceToRemove)
    {
        if (BlackCheckerPieces.Contains(pieceToRemove))
        {
            BlackCheckerPieces.Remove(pieceToRemove);
        }
    }

    private void Update ()
    {
        if (CurrentTurnColor == CheckerColor.Red && !_isBombPause)
        {
            TimePlayerIdle += Time.deltaTime;
        }
        // ResetMove zeroes TimePlayerIdle before its first yield, so each overrun starts only one
        // reset. Example: with TimePlayerIdleAllowed at 20, the reset starts on the first frame
        // after 20 seconds of Red's turn with no valid selection.
        if (TimePlayerIdle > TimePlayerIdleAllowed)
        {
            StartCoroutine(ResetMove());
        }
    }

    private void CreateBoard ()
    {
        CheckerBoxes = new List<CheckerBox>();
        var rotation = transform.root.rotation;
        transform.root.rotation = Quaternion.identity;
        for (int x = 1; x < 9; x++)
        {
            for (int y = 1; y < 9; y++)
            {
                // Square (x, y) sits (x−1)·SquareSize along x and (y−1)·SquareSize along y from
                // the board origin; with SquareSize 1, square (3, 5) is offset by (2, 4, 0).
                var position = new Vector3((x - 1) * SquareSize, (y - 1) * SquareSize, 0);
                position += transform.position;
                var square = Instantiate(SquarePrefab, position, Quaternion.identity, transform);
                var checkerBox = square.GetComponent<CheckerBox>();
                checkerBox.Coordinates = new Vector2Int(x, y);
                CheckerBoxes.Add(checkerBox);
            }
        }
        // The squares are already children here, so scaling the board also scales their spacing.
        transform.localScale *= Scale;

        if (OptionalZScale > 0)
        {
            transform.localScale = new Vector3(transform.localScale.x, transform.localScale.y, OptionalZScale);
        }

        transform.root.rotation = rotation;
        transform.localEulerAngles = new Vector3(0, 0, 90);
    }

    /// <summary>
    /// Writes the palette to every box before any highlighting, so the highlight calls that follow
    /// show AI or player colors.
    /// </summary>
    private void SetColors(Color start, Color destionation)
    {
        CheckerBoxes.ForEach(x =>
        {
            x.DestinationSpaceColor = destionation;
            x.SelectoinSpaceColor = start;
        });
    }

    public void SetStartSquare(CheckerBox checkerBox, bool isAI = false)
    {
        // Cleared first, so any rejected selection leaves nothing for the one-argument MovePiece
        // to move.
        _boxToMoveFrom = null;
        // The player's clicks are ignored on Black's turn; only the AI path passes isAI as true.
        if (CurrentTurnColor == CheckerColor.Black && !isAI)
        {
            return;
        }

        if (_isMoving || _isBombPause)
        {
            return;
        }

        // Only the first checker in the box is tested, and it must belong to the side whose turn
        // it is.
        if (checkerBox && checkerBox.CurrentCheckers.Count > 0 && checkerBox.CurrentCheckers[0].CheckerColor == CurrentTurnColor)
        {
            // A valid selection restarts the idle timer, even if the piece turns out to have no
            // moves.
            TimePlayerIdle = 0;
            foreach (var cb in CheckerBoxes)
            {
                cb.DeHighlightSquare();
            }
            var potentialDestinatios = GeneratePotentialDestinations(checkerBox);
            if (potentialDestinatios.Count > 0)
            {
                var start = isAI ? AiSelectColor : PlayerSelectColor;
                var destionation = isAI ? AiDestinationColor : PlayerDestinationColor;
                SetColors(start, destionation);
                checkerBox.HighlightSquare();
                // A piece with nowhere to go is never stored as the selection.
                _boxToMoveFrom = checkerBox;
                foreach (var potentialDestination in potentialDestinatios)
                {
                    CheckerBoxes.FirstOrDefault(x => x.Coordinates == potentialDestination.Coordinates).HighlightSquare(true);
                }
            }
            else
            {
                Debug.LogWarning("Oh no, detinations are 0!");
            }
        }
    }

    /// <summary>
    /// Runs when a capture's animation finishes, with the landing square. Only further captures are
    /// offered from there. If any exist, the square is locked and highlighted and Black takes the
    /// first one at once. For Red no move is made here, and the one-argument MovePiece starts from
    /// the landing square stored earlier. With no capture left, the turn passes.
    /// </summary>
    public void CheckForExtraJump(CheckerBox checkerBox)
    {
        _isJumping = false;
        _isMoving = false;
        var jumpDestinations = GeneratePotentialJumpDestinations(checkerBox);
        if (jumpDestinations.Count > 0)
        {
            // The lock is what IsLocked reports; the next MovePiece or BombPause clears it through
            // ResetLocks.
            checkerBox.Locked = true;
            checkerBox.HighlightSquare();
            foreach (var potentialDestination in jumpDestinations)
            {
                CheckerBoxes.FirstOrDefault(x => x.Coordinates == potentialDestination.Coordinates).HighlightSquare(true);
            }
            if (CurrentTurnColor == CheckerColor.Black)
                MovePiece(CheckerBoxes.FirstOrDefault(x => x.Coordinates == jumpDestinations[0].Coordinates), checkerBox);
        }
        else
        {
            Debug.LogWarning("Switching on checkextra");
            SwitchTurns();
        }
    }

    public bool IsLocked()
    {
        return CheckerBoxes.Any(x => x.Locked);
    }

    /// <summary>
    /// Lists every square the first checker in the box can reach: Black men move toward lower y,
    /// Red men toward higher y, and kings of either color also move the other way. Each diagonal is
    /// probed by CheckSpace: a clear result yields the adjacent square and a jump result the square
    /// two steps away. Example: Black at (4, 5) probes (3, 4) and lands on (2, 3) if (3, 4) holds a
    /// red piece and (2, 3) is empty.
    /// </summary>
    List<PotentialDestination> GeneratePotentialDestinations (CheckerBox checkerBox)
    {
        List<PotentialDestination> potentialDestinatios = new List<PotentialDestination>();
        if (checkerBox.CurrentCheckers.Count <= 0)
        {
            return potentialDestinatios;
        }

        var xCoordinate = checkerBox.Coordinates.x;
        var yCoordinate = checkerBox.Coordinates.y;
        var checkerPiece = checkerBox.CurrentCheckers[0];
        if (checkerPiece.CheckerColor == CheckerColor.Black)
        {
            // Each diagonal is probed twice with the same arguments; CheckSpace returns one state,
            // so at most one of the pair adds a square.
            if (CheckSpace(CheckerColor.Black, xCoordinate - 1, yCoordinate - 1, xCoordinate - 2, -1) == DestinationState.clear)
            {
                potentialDestinatios.Add(new PotentialDestination(new Vector2Int(xCoordinate - 1, yCoordinate - 1), false));
            }
            if (CheckSpace(CheckerColor.Black, xCoordinate - 1, yCoordinate - 1, xCoordinate - 2, -1) == DestinationState.jump)
            {
                potentialDestinatios.Add(new PotentialDestination(new Vector2Int(xCoordinate - 2, yCoordinate - 2), true));
            }

            if (CheckSpace(CheckerColor.Black, xCoordinate + 1, yCoordinate - 1, xCoordinate + 2, -1) == DestinationState.clear)
            {
                potentialDestinatios.Add(new PotentialDestination(new Vector2Int(xCoordinate + 1, yCoordinate - 1), false));
            }
            if (CheckSpace(CheckerColor.Black, xCoordinate + 1, yCoordinate - 1, xCoordinate + 2, -1) == DestinationState.jump)
            {
                potentialDestinatios.Add(new PotentialDestination(new Vector2Int(xCoordinate + 2, yCoordinate - 2), true));
            }

            if (checkerPiece.IsKing)
            {
                if (CheckSpace(CheckerColor.Black, xCoordinate - 1, yCoordinate + 1, xCoordinate - 2, 1) == DestinationState.clear)
                {
                    potentialDestinatios.Add(new PotentialDestination(new Vector2Int(xCoordinate - 1, yCoordinate + 1), false));
                }
                if (CheckSpace(CheckerColor.Black, xCoordinate - 1, yCoordinate + 1, xCoordinate - 2, 1) == DestinationState.jump)
                {
                    potentialDestinatios.Add(new PotentialDestination(new Vector2Int(xCoordinate - 2, yCoordinate + 2), true));
                }

                if (CheckSpace(CheckerColor.Black, xCoordinate + 1, yCoordinate + 1, xCoordinate + 2, 1) == DestinationState.clear)
                {
                    potentialDestinatios.Add(new PotentialDestination(
                        new Vector2Int(xCoordinate + 1, yCoordinate + 1), false));
                }
                if (CheckSpace(CheckerColor.Black, xCoordinate + 1, yCoordinate + 1, xCoordinate + 2, 1) == DestinationState.jump)
                {
                    potentialDestinatios.Add(new PotentialDestination(
                        new Vector2Int(xCoordinate + 2, yCoordinate + 2), true));
                }

            }
        }
        if (checkerPiece.CheckerColor == CheckerColor.Red)
        {
            if (CheckSpace(CheckerColor.Red, xCoordinate - 1, yCoordinate + 1, xCoordinate - 2, 1) == DestinationState.clear)
            {
                potentialDestinatios.Add(new PotentialDestination(new Vector2Int(xCoordinate - 1, yCoordinate + 1), false));
            }
            if (CheckSpace(CheckerColor.Red, xCoordinate - 1, yCoordinate + 1, xCoordinate - 2, 1) == DestinationState.jump)
            {
                potentialDestinatios.Add(new PotentialDestination(new Vector2Int(xCoordinate - 2, yCoordinate + 2), true));
            }

            if (CheckSpace(CheckerColor.Red, xCoordinate + 1, yCoordinate + 1, xCoordinate + 2, 1) == DestinationState.clear)
            {
                potentialDestinatios.Add(new PotentialDestination(new Vector2Int(xCoordinate + 1, yCoordinate + 1), false));
            }
            if (CheckSpace(CheckerColor.Red, xCoordinate + 1, yCoordinate + 1, xCoordinate + 2, 1) == DestinationState.jump)
            {
                potentialDestinatios.Add(new PotentialDestination(new Vector2Int(xCoordinate + 2, yCoordinate + 2), true));
            }

            if (checkerPiece.IsKing)
            {
                if (CheckSpace(CheckerColor.Red, xCoordinate - 1, yCoordinate - 1, xCoordinate - 2, -1) == DestinationState.clear)
                {
                    potentialDestinatios.Add(new PotentialDestination(new Vector2Int(xCoordinate - 1, yCoordinate - 1), false));
                }
                if (CheckSpace(CheckerColor.Red, xCoordinate - 1, yCoordinate - 1, xCoordinate - 2, -1) == DestinationState.jump)
                {
                    potentialDestinatios.Add(new PotentialDestination(new Vector2Int(xCoordinate - 2, yCoordinate - 2), true));
                }

                if (CheckSpace(CheckerColor.Red, xCoordinate + 1, yCoordinate - 1, xCoordinate + 2, -1) == DestinationState.clear)
                {
                    potentialDestinatios.Add(new PotentialDestination(new Vector2Int(xCoordinate + 1, yCoordinate - 1), false));
                }
                if (CheckSpace(CheckerColor.Red, xCoordinate + 1, yCoordinate - 1, xCoordinate + 2, -1) == DestinationState.jump)
                {
                    potentialDestinatios.Add(new PotentialDestination(new Vector2Int(xCoordinate + 2, yCoordinate - 2), true));
                }

            }
        }

        return potentialDestinatios;

    }

    /// <summary>
    /// Runs the same probes as GeneratePotentialDestinations but keeps only captures, so a landing
    /// square can be tested for a chained jump.
    /// </summary>
    List<PotentialDestination> GeneratePotentialJumpDestinations (CheckerBox checkerBox)
    {
        List<PotentialDestination> potentialDestinatios = new List<PotentialDestination>();
        if (checkerBox.CurrentCheckers.Count <= 0)
        {
            return potentialDestinatios;
        }

        var xCoordinate = checkerBox.Coordinates.x;
        var yCoordinate = checkerBox.Coordinates.y;
        var checkerPiece = checkerBox.CurrentCheckers[0];
        if (checkerPiece.CheckerColor == CheckerColor.Black)
        {
            if (CheckSpace(CheckerColor.Black, xCoordinate - 1, yCoordinate - 1, xCoordinate - 2, -1) == DestinationState.jump)
            {
                potentialDestinatios.Add(new PotentialDestination(new Vector2Int(xCoordinate - 2, yCoordinate - 2), true));
            }

            if (CheckSpace(CheckerColor.Black, xCoordinate + 1, yCoordinate - 1, xCoordinate + 2, -1) == DestinationState.jump)
            {
                potentialDestinatios.Add(new PotentialDestination(new Vector2Int(xCoordinate + 2, yCoordinate - 2), true));
            }

            if (checkerPiece.IsKing)
            {
                if (CheckSpace(CheckerColor.Black, xCoordinate - 1, yCoordinate + 1, xCoordinate - 2, 1) == DestinationState.jump)
                {
                    potentialDestinatios.Add(new PotentialDestination(new Vector2Int(xCoordinate - 2, yCoordinate + 2), true));
                }

                if (CheckSpace(CheckerColor.Black, xCoordinate + 1, yCoordinate + 1, xCoordinate + 2, 1) == DestinationState.jump)
                {
                    potentialDestinatios.Add(new PotentialDestination(
                        new Vector2Int(xCoordinate + 2, yCoordinate + 2), true));
                }

            }
        }
        if (checkerPiece.CheckerColor == CheckerColor.Red)
        {
            if (CheckSpace(CheckerColor.Red, xCoordinate - 1, yCoordinate + 1, xCoordinate - 2, 1) == DestinationState.jump)
            {
                potentialDestinatios.Add(new PotentialDestination(new Vector2Int(xCoordinate - 2, yCoordinate + 2), true));
            }

            if (CheckSpace(CheckerColor.Red, xCoordinate + 1, yCoordinate + 1, xCoordinate + 2, 1) == DestinationState.jump)
            {
                potentialDestinatios.Add(new PotentialDestination(new Vector2Int(xCoordinate + 2, yCoordinate + 2), true));
            }

            if (checkerPiece.IsKing)
            {
                if (CheckSpace(CheckerColor.Red, xCoordinate - 1, yCoordinate - 1, xCoordinate - 2, -1) == DestinationState.jump)
                {
                    potentialDestinatios.Add(new PotentialDestination(new Vector2Int(xCoordinate - 2, yCoordinate - 2), true));
                }

                if (CheckSpace(CheckerColor.Red, xCoordinate + 1, yCoordinate - 1, xCoordinate + 2, -1) == DestinationState.jump)
                {
                    potentialDestinatios.Add(new PotentialDestination(new Vector2Int(xCoordinate + 2, yCoordinate - 2), true));
                }

            }
        }

        return potentialDestinatios;

    }

    /// <summary>
    /// Classifies the neighbour (xCoordinate, yCoordinate) for a piece of checkerColor. It is clear
    /// when empty, and a jump when it holds an opposing piece and the square beyond, at
    /// (continuedXCoordinate, yCoordinate + yOffset), is on the board and empty. Anything else is
    /// blocked, including off-board neighbours and own pieces. Example: Red probing (3, 6) with
    /// continuedXCoordinate 2 and yOffset 1 checks the landing square (2, 7).
    /// </summary>
    DestinationState CheckSpace (CheckerColor checkerColor, int xCoordinate, int yCoordinate, int continuedXCoordinate, int yOffset)
    {
        DestinationState destinationState = DestinationState.blocked;
        if (xCoordinate < 1 || xCoordinate > 8)
        {
            return destinationState;
        }
        if (yCoordinate < 1 || yCoordinate > 8)
        {
            return destinationState;
        }

        // The range checks above mean a box with these coordinates is among the 64 built by
        // CreateBoard.
        var checkerBox = CheckerBoxes.FirstOrDefault(x => x.Coordinates == new Vector2Int(xCoordinate, yCoordinate));
        if (checkerBox.CurrentSpaceState == SpaceState.none)
        {
            destinationState = DestinationState.clear;
        }
        if (checkerBox.CurrentSpaceState == SpaceState.red && checkerColor == CheckerColor.Black)
        {
            if (continuedXCoordinate < 1 || continuedXCoordinate > 8)
            {
                return destinationState;
            }
            if (yCoordinate + yOffset < 1 || yCoordinate + yOffset > 8)
            {
                return destinationState;
            }
            if (CheckerBoxes.FirstOrDefault(x => x.Coordinates == new Vector2Int(continuedXCoordinate, yCoordinate + yOffset)).CurrentSpaceState == SpaceState.none)
            {
                destinationState = DestinationState.jump;
            }
        }

        if (checkerBox.CurrentSpaceState == SpaceState.black && checkerColor == CheckerColor.Red)
        {
            if (continuedXCoordinate < 1 || continuedXCoordinate > 8)
            {
                return destinationState;
            }
            if (yCoordinate + yOffset < 1 || yCoordinate + yOffset > 8)
            {
                return destinationState;
            }
            if (CheckerBoxes.FirstOrDefault(x => x.Coordinates == new Vector2Int(continuedXCoordinate, yCoordinate + yOffset)).CurrentSpaceState == SpaceState.none)
            {
                destinationState = DestinationState.jump;
            }
        }

        return destinationState;
    }

    /// <summary>
    /// Takes and clears the stored selection before moving, so one selection cannot be moved twice.
    /// </summary>
    public void MovePiece (CheckerBox destination)
    {
        CheckerBox boxToMoveFrom = _boxToMoveFrom;
        _boxToMoveFrom = null;
        MovePiece(destination, boxToMoveFrom);
    }

    private void ResetLocks()
    {
        // clear any locks
        foreach (var cb in CheckerBoxes.Where(x => x.Locked))
        {
            cb.Locked = false;
        }
    }

    /// <summary>
    /// Moves the first checker of boxToMoveFrom to destinationCheckerBox. A column change of more
    /// than one marks a capture, and the jumped square is the one diagonally between them: (4, 5)
    /// to (2, 3) gives (3, 4).
    /// </summary>
    public void MovePiece (CheckerBox destinationCheckerBox, CheckerBox boxToMoveFrom)
    {
        ResetLocks();
        // _isMoving is set before any check, blocking new selections and AI turns from this point.
        _isMoving = true;
        SetFinger(false);

        if (boxToMoveFrom == null)
        {
            return;
        }

        CheckerPiece pieceToMove = null;
        if (boxToMoveFrom.CurrentCheckers.Count > 0)
        {
            pieceToMove = boxToMoveFrom.CurrentCheckers[0];
            if (!pieceToMove)
            {
                Debug.Log("Piece to Move is missing!");
                if (CurrentTurnColor == CheckerColor.Red)
                {
                    StartCoroutine(ResetMove());
                }
            }
        }
        else
        {
            Debug.Log("Piece to Move is missing!");
            if (CurrentTurnColor == CheckerColor.Red)
            {
                StartCoroutine(ResetMove());
            }
        }


        foreach (var cb in CheckerBoxes)
        {
            cb.DeHighlightSquare();
        }

        var newPosition = destinationCheckerBox.transform.position;
        // Only the x distance is tested; squares from the generators always change x and y by the
        // same amount.
        if (Math.Abs(destinationCheckerBox.Coordinates.x - boxToMoveFrom.Coordinates.x) > 1)
        {
            _isJumping = true;
            // The landing square becomes the selection, so a follow-up capture made through the
            // one-argument MovePiece starts there.
            _boxToMoveFrom = destinationCheckerBox;

            int midX = 0;
            int midY = 0;
            if (destinationCheckerBox.Coordinates.x > boxToMoveFrom.Coordinates.x)
            {
                midX = boxToMoveFrom.Coordinates.x + 1;
            }
            else
            {
                midX = boxToMoveFrom.Coordinates.x - 1;
            }
            if (destinationCheckerBox.Coordinates.y > boxToMoveFrom.Coordinates.y)
            {
                midY = boxToMoveFrom.Coordinates.y + 1;
            }
            else
            {
                midY = boxToMoveFrom.Coordinates.y - 1;
            }
            var middleCheckerBox = CheckerBoxes.FirstOrDefault(x => x.Coordinates == new Vector2Int(midX, midY));
            if (middleCheckerBox != null && middleCheckerBox.CurrentCheckers.Count > 0)
            {
                JumpSfx.pitch = 1 + Extensions.RandomRange(PitchVariance);
                JumpSfx.Play();
                middleCheckerBox.CurrentCheckers[0].FadeAway();
            }
        }
        // If the piece or destination is missing no animation runs; Black's turn passes
        // immediately, while Red keeps the turn and the reset started above frees the board.
        if (destinationCheckerBox && pieceToMove)
        {
            StartCoroutine(MovePiecePosition(pieceToMove.gameObject, pieceToMove.transform.position, newPosition, destinationCheckerBox));
        }
        else if (CurrentTurnColor == CheckerColor.Black)
        {
            Debug.LogWarning("Switching on Move");
            SwitchTurns();
        }
    }

    /// <summary>
    /// Flips the turn and clears the cached box and piece links through ResetConnections. It then
    /// schedules the AI for Black or shows the finger for Red.
    /// </summary>
    private void SwitchTurns()
    {
        lastMoveCount = moveCount;
        _isJumping = false;
        CurrentTurnColor = CurrentTurnColor == CheckerColor.Black ? CheckerColor.Red : CheckerColor.Black;
        // TakeAiTurn skips pieces whose LastBox is null, so it sees only pieces whose LastBox is
        // set again before AITurn runs.
        ResetConnections();
        _isMoving = false;
        if (CurrentTurnColor == CheckerColor.Black)
        {
            if (!_isMoving)
            {
                // Invoke and the CancelInvoke in BombPause both name AITurn as a string, so
                // renaming that method breaks both.
                Invoke("AITurn", 0.1f);
                SetFinger(false);
            }
        }
        else
        {
            SetFinger(true);
        }
    }

    /// <summary>
    /// Slides the piece over TimeToMoveOneSpace seconds, doubled when the world-space x distance
    /// exceeds one unit. That test uses world positions, not board squares, so it depends on
    /// SquareSize, Scale and the board's rotation.
    /// </summary>
    IEnumerator MovePiecePosition (GameObject objectToMove, Vector3 startingPosition, Vector3 endingPosition, CheckerBox destinationCheckerBox)
    {
        float timeElapsed = 0;
        float totalTime = TimeToMoveOneSpace;
        if (Math.Abs(endingPosition.x - startingPosition.x) > 1)
        {
            totalTime *= 2;
        }
        SlideSfx.pitch = 1 + Extensions.RandomRange(PitchVariance);
        SlideSfx.Play();
        while (timeElapsed < totalTime)
        {
            timeElapsed += Time.deltaTime;
            // t can pass 1 on the last frame; Vector3.Lerp clamps it, and the position is snapped
            // to the end below.
            var t = timeElapsed / totalTime;
            objectToMove.transform.position = Vector3.Lerp(startingPosition, endingPosition, t);
            yield return new WaitForEndOfFrame();
        }
        SlideSfx.Stop();
        objectToMove.transform.position = endingPosition;

        // After a capture, the landing square is checked for another jump; any other move counts
        // toward moveCount and ends the turn.
        if (_isJumping)
        {
            if (CurrentTurnColor == CheckerColor.Red)
            {
                SetFinger(true);
            }
            CheckForExtraJump(destinationCheckerBox);
        }
        else
        {
            moveCount++;
            Debug.LogWarning("Switching on movepiece - the good one?");
            SwitchTurns();
        }
        yield return null;
    }

    /// <summary>
    /// Exists so Invoke can start the AI coroutine by name after a delay.
    /// </summary>
    private void AITurn ()
    {
        StartCoroutine(TakeAiTurn());
    }

    /// <summary>
    /// Waits for any animation to finish, then picks Black's move. It takes the first piece with a
    /// capture if there is one, and otherwise the first piece with any move. Pieces and their moves
    /// are visited in the order ShuffleArray leaves them. destinationBox holds the box the piece
    /// moves from, not its target.
    /// </summary>
    IEnumerator TakeAiTurn ()
    {
        while (_isMoving)
        {
            yield return new WaitForEndOfFrame();
        }
        // With no black pieces left, the turn goes straight back to Red.
        if (!BlackCheckerPieces.Any())
        {
            SwitchTurns();
            yield break;
        }
        bool foundJump = false;
        CheckerBox destinationBox = null;
        PotentialDestination destination = null;
        var pieces = BlackCheckerPieces.ToArray();
        pieces.ShuffleArray();
        foreach (var blackCheckerPiece in pieces)
        {
            if (blackCheckerPiece.LastBox != null)
            {
                var potentialDestinations = GeneratePotentialDestinations(blackCheckerPiece.LastBox).Where(x => x != null).ToArray();
                potentialDestinations.ShuffleArray();
                // The inner loop does not stop at a capture, so the last capture in the shuffled
                // list is kept; the outer loop stops after the first piece that has one.
                foreach (var potentialDestination in potentialDestinations)
                {
                    if (potentialDestination.IsJump)
                    {
                        foundJump = true;
                        destinationBox = blackCheckerPiece.LastBox;
                        destination = potentialDestination;
                    }
                }

                if (foundJump)
                {
                    break;
                }
            }
        }
        if (!foundJump)
        {
            // Second pass: the first piece with any move is taken, with its first destination
            // after shuffling.
            foreach (var blackCheckerPiece in pieces)
            {
                if (blackCheckerPiece.LastBox != null)
                {
                    var potentialDestinations = GeneratePotentialDestinations(blackCheckerPiece.LastBox).Where(x => x != null).ToArray();
                    potentialDestinations.ShuffleArray();
                    // A piece with no moves is skipped; when no piece has one, destination stays
                    // null and SimulateMove passes the turn back.
                    if (!potentialDestinations.Any())
                    {
                        continue;
                    }

                    destinationBox = blackCheckerPiece.LastBox;
                    destination = potentialDestinations[0];
                    break;
                }
            }
        }

        StartCoroutine(SimulateMove(destinationBox, destination));
    }

    /// <summary>
    /// Plays an AI move at a readable pace. It waits out any bomb pause, waits AIWaitTime1, then
    /// selects the piece so its moves show in the AI colors. After waiting AIWaitTime2 it moves
    /// through MovePiece with the explicit source box.
    /// </summary>
    IEnumerator SimulateMove (CheckerBox boxToMoveFrom, PotentialDestination destination)
    {
        while (_isBombPause)
        {
            yield return new WaitForEndOfFrame();
        }
        if (destination == null)
        {
            SwitchTurns();
            yield break;
        }
        // Each wait adds Time.deltaTime once per frame until the configured seconds have passed.
        float timer = 0f;
        while (timer < AIWaitTime1)
        {
            timer += Time.deltaTime;
            yield return new WaitForEndOfFrame();
        }
        SetStartSquare(boxToMoveFrom, true);
        timer = 0f;
        while (timer < AIWaitTime2)
        {
            timer += Time.deltaTime;
            yield return new WaitForEndOfFrame();
        }

        CheckerBox checkerBoxForDestination = null;
        // An exception in this block is only logged; in that case this coroutine does not switch
        // turns.
        try
        {
            if (CheckerBoxes.Count > 0)
            {
                checkerBoxForDestination = CheckerBoxes.FirstOrDefault(x => x != null && x.Coordinates == destination.Coordinates);
            }
            if (checkerBoxForDestination)
            {
                MovePiece(checkerBoxForDestination, boxToMoveFrom);
            }
            else
            {
                Debug.LogWarning("destination not found");
                SwitchTurns();
            }
        }
        catch (Exception e)
        {
            Debug.LogError(e);
        }

        yield return null;

    }

    /// <summary>
    /// ForceHide follows the pause flag as it stands at the time of the call, whatever active is.
    /// </summary>
    void SetFinger (bool active)
    {
        Finger.ForceHide = _isBombPause;
        Finger.Active = active;
    }

    /// <summary>
    /// Aborts any move in progress: a black move under way hands the turn to Red, all state flags
    /// and highlights are cleared, every coroutine on this object stops, including animations and AI
    /// turns, and a pending AI turn is cancelled.
    /// </summary>
    public void BombPause ()
    {
        ResetLocks();
        SetFinger(false);
        _isBombPause = true;
        if (CurrentTurnColor == CheckerColor.Black && _isMoving)
        {
            CurrentTurnColor = CheckerColor.Red;
        }
        _isMoving = false;
        _isJumping = false;
        _boxToMoveFrom = null;
        foreach (var checkerBox in CheckerBoxes)
        {
            checkerBox.DeHighlightSquare();
        }
        Debug.Log("BombPause");
        // StopAllCoroutines also stops any ResetMove, SimulateMove or MovePiecePosition in
        // progress; the scheduled AITurn is not a coroutine and needs CancelInvoke.
        StopAllCoroutines();
        CancelInvoke("AITurn");
    }

    /// <summary>
    /// Ends a pause. It clears the cached box and piece links, then gives Black an AI turn after
    /// AIWaitAfterBomb seconds or shows the finger otherwise. ResetMove also calls it, before
    /// ResetMove clears _isMoving.
    /// </summary>
    public void BombResume ()
    {
        ResetConnections();
        _isBombPause = false;
        if (CurrentTurnColor == CheckerColor.Black && !_isMoving)
        {
            Invoke("AITurn", AIWaitAfterBomb);
        }
        else
        {
            SetFinger(true);
        }
        Debug.Log("Bomb Unpause");
    }

    /// <summary>
    /// Empties every box's CurrentCheckers list and clears LastBox and CurrentBox on every
    /// CheckerPiece in the scene. Until these are filled again, the move generators see empty boxes
    /// and the AI finds no pieces to move.
    /// </summary>
    public void ResetConnections ()
    {
        foreach (var checkerBox in CheckerBoxes)
        {
            checkerBox.CurrentCheckers = new List<CheckerPiece>();
        }
        foreach (var checkerPiece in FindObjectsOfType<CheckerPiece>())
        {
            checkerPiece.LastBox = checkerPiece.CurrentBox = null;
        }
    }

    /// <summary>
    /// Restarts the current turn after an idle timeout or a missing piece. It zeroes the idle
    /// timer, clears links, waits 0.1 seconds, resumes through BombResume and then clears the move
    /// flags.
    /// </summary>
    IEnumerator ResetMove ()
    {
        Debug.LogWarning("Resetting Move");
        TimePlayerIdle = 0;
        ResetConnections();
        yield return new WaitForSeconds(0.1f);
        BombResume();
        _isJumping = false;
        _isMoving = false;

        yield return null;
    }
}

/// <summary>
/// A board square, within 1..8 on both axes when made by the move generators, with IsJump marking a
/// capture landing two squares away.
/// </summary>
public class PotentialDestination
{
    public Vector2Int Coordinates;
    public bool IsJump;

    public PotentialDestination (Vector2Int coordinates, bool isJump)
    {
        Coordinates = coordinates;
        IsJump = isJump;
    }

}
