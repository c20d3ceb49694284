/*
 * Plays whole games of checkers through the scene that CheckersScene builds and checks the rules
 * and timings through what the board shows. xUnit makes a new class instance for each test, so
 * each test starts from a fresh board. Parallel runs are turned off because Scene, Time and
 * SingletonManager keep static state that every test shares. A test moves pieces with Place, lets
 * whole frames run with Wait so that pieces register on their nearest square, then clicks squares
 * and reads the highlights through Highlighted, whose colours tell the player's selection from the
 * AI's.
 */
using System;
using System.Linq;
using Assets.Scripts.Helpers;
using DefaultNamespace;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Each test plays on a fresh scene from the start, through clicks and frames; the scene's times are
/// the start's (moves of 0.25 s a square, AI waits of 0.5 s, AIWaitAfterBomb 1 s, idle limit 30 s).
/// </summary>
public class CheckersTests
{
    /// <summary>
    /// Build has already run one frame before the test body starts, so the squares and piece
    /// registrations a test relies on are in place.
    /// </summary>
    private readonly SquareManager _squareManager = CheckersScene.Build();

    /// <summary>
    /// Gives the coordinates of each shown square, in CheckerBoxes order; with a colour it keeps
    /// only squares showing that colour. Color has no Equals override, so struct field equality
    /// decides, and the select and destination colours must differ for the filter to tell them
    /// apart.
    /// </summary>
    private Vector2Int[] Highlighted(Color? color = null)
    {
        return _squareManager.CheckerBoxes
            .Where(x => x.GetComponent<SpriteRenderer>().enabled && (color == null || x.GetComponent<SpriteRenderer>().color.Equals(color.Value)))
            .Select(x => x.Coordinates).ToArray();
    }

    /// <summary>
    /// Sets up a position: the piece now stands on square x, y.
    /// </summary>
    private static void Place(CheckerPiece piece, int x, int y)
    {
        // Only the transform moves; CurrentBox and the squares' piece lists catch up in the next
        // frame's Update, so callers wait at least one frame before clicking.
        piece.transform.position = CheckersScene.Box(x, y).transform.position;
    }

    [Fact]
    public void Start_LaysOut64SquaresAndTracksTheBlackPieces()
    {
        var coordinates = _squareManager.CheckerBoxes.Select(x => x.Coordinates).ToList();
        // Distinct relies on Vector2Int's Equals and GetHashCode; 64 distinct pairs, all within 1
        // to 8, means every square of the grid is there.
        Assert.Equal(64, coordinates.Distinct().Count());
        Assert.All(coordinates, x => Assert.True(x.x >= 1 && x.x <= 8 && x.y >= 1 && x.y <= 8));
        Assert.Equal(12, _squareManager.BlackCheckerPieces.Count);
        Assert.All(_squareManager.BlackCheckerPieces, x => Assert.Equal(CheckerColor.Black, x.CheckerColor));
        Assert.Equal(CheckerColor.Red, _squareManager.CurrentTurnColor);
    }

    [Fact]
    public void Select_HighlightsTheRedPieceAndItsDestinations()
    {
        // Both forward diagonals of red (3, 3) are empty in the start position, so (2, 4) and (4,
        // 4) are its destinations.
        CheckersScene.Click(3, 3);

        Assert.Equal(new[] { new Vector2Int(3, 3) }, Highlighted(_squareManager.PlayerSelectColor));
        Assert.Equal(new[] { new Vector2Int(2, 4), new Vector2Int(4, 4) }, Highlighted(_squareManager.PlayerDestinationColor));
    }

    [Fact]
    public void Select_NothingOnEmptyBlackOrBlockedSquaresOnBlacksTurnOrInBombPause()
    {
        // (5, 5) is empty, (2, 6) holds a black man and red (1, 1) has red (2, 2) ahead and red
        // (3, 3) behind that, so no click here may select.
        CheckersScene.Click(5, 5);
        CheckersScene.Click(2, 6);
        CheckersScene.Click(1, 1);
        Assert.Empty(Highlighted());

        _squareManager.BombPause();
        CheckersScene.Click(3, 3);
        Assert.Empty(Highlighted());

        _squareManager.BombResume();
        CheckersScene.Wait(0.1f);
        CheckersScene.Click(3, 3);
        CheckersScene.Click(4, 4);
        // Wait runs whole 1/30 s frames, so 0.4 s covers the 0.25 s slide; the turn is Black's and
        // a click on a red piece selects nothing.
        CheckersScene.Wait(0.4f);
        Assert.Equal(CheckerColor.Black, _squareManager.CurrentTurnColor);
        CheckersScene.Click(2, 2);
        Assert.Empty(Highlighted());
    }

    [Fact]
    public void Destinations_StopAtTheBoardsEdgeAndAtTakenLandings()
    {
        // On the left edge (0, 4) is off the board, which leaves (2, 4) as the only destination.
        CheckersScene.Click(1, 3);
        Assert.Equal(new[] { new Vector2Int(2, 4) }, Highlighted(_squareManager.PlayerDestinationColor));

        // Black on (6, 6) and (8, 6); the landings (5, 7) are taken and (9, 7) is off the board.
        Place(CheckersScene.PieceAt(7, 3), 7, 5);
        CheckersScene.Wait(0.1f);
        // Neither forward step nor jump is open, so the piece gets no destination and the test
        // expects not even its own square to be highlighted.
        CheckersScene.Click(7, 5);
        Assert.Empty(Highlighted());
    }

    [Fact]
    public void Move_SlidesTheSelectedPieceAndPassesTheTurnToBlack()
    {
        var piece = CheckersScene.PieceAt(3, 3);
        CheckersScene.Click(3, 3);
        CheckersScene.Click(4, 4);
        // The slide sound starts on the click itself, before any frame runs.
        Assert.True(_squareManager.SlideSfx.isPlaying);
        CheckersScene.Wait(0.1f);
        // With SquareSize 1, columns 3 and 4 sit at x 2 and 3; the range only checks that the
        // piece is between them, at neither end.
        Assert.InRange(piece.transform.position.x, 2.1f, 2.9f);

        CheckersScene.Wait(0.3f);
        Assert.Same(piece, CheckersScene.PieceAt(4, 4));
        // A missing piece is null, so Assert.False works through Object's bool conversion.
        Assert.False(CheckersScene.PieceAt(3, 3));
        Assert.False(_squareManager.SlideSfx.isPlaying);
        Assert.Empty(Highlighted());
        Assert.Equal(CheckerColor.Black, _squareManager.CurrentTurnColor);
    }

    [Fact]
    public void Move_FromASquareLeftEmptyKeepsRedsTurnAndFreesTheBoard()
    {
        CheckersScene.Click(3, 3);
        // ResetConnections between the two clicks; the test then expects the move to do nothing
        // but free the board: the piece stays, Red keeps the turn and can select again.
        _squareManager.ResetConnections();
        CheckersScene.Click(4, 4);
        CheckersScene.Wait(0.2f);
        Assert.True(CheckersScene.PieceAt(3, 3));
        Assert.Equal(CheckerColor.Red, _squareManager.CurrentTurnColor);
        CheckersScene.Click(3, 3);
        Assert.Equal(new[] { new Vector2Int(3, 3) }, Highlighted(_squareManager.PlayerSelectColor));
    }

    [Fact]
    public void Capture_RemovesTheJumpedPieceAndLocksRedIntoTheExtraJump()
    {
        // Clearing (3, 7) gives the second jump a landing; FadeAway also drops the black count
        // from 12 to 11.
        CheckersScene.PieceAt(3, 7).FadeAway();
        Place(CheckersScene.PieceAt(2, 6), 4, 4);
        CheckersScene.Wait(0.1f);
        CheckersScene.Click(3, 3);
        CheckersScene.Click(5, 5);
        // Sound and removal happen on the click, not after the slide: 12 less 2 leaves 10.
        Assert.True(_squareManager.JumpSfx.isPlaying);
        Assert.False(CheckersScene.PieceAt(4, 4));
        Assert.Equal(10, _squareManager.BlackCheckerPieces.Count);

        // 0.7 s covers the 0.5 s two-square jump; Red keeps the turn while (5, 5) stays locked for
        // the extra jump.
        CheckersScene.Wait(0.7f);
        Assert.True(CheckersScene.Box(5, 5).Locked);
        Assert.Equal(CheckerColor.Red, _squareManager.CurrentTurnColor);
        // While a square is locked a click elsewhere changes nothing; (7, 7) behind black (6, 6)
        // is taken, so (3, 7) is the only jump.
        CheckersScene.Click(7, 3);
        Assert.Equal(new[] { new Vector2Int(5, 5) }, Highlighted(_squareManager.PlayerSelectColor));
        Assert.Equal(new[] { new Vector2Int(3, 7) }, Highlighted(_squareManager.PlayerDestinationColor));

        CheckersScene.Click(3, 7);
        CheckersScene.Wait(0.7f);
        Assert.False(CheckersScene.PieceAt(4, 6));
        Assert.Equal(CheckerColor.Red, CheckersScene.PieceAt(3, 7).CheckerColor);
        // From (3, 7) both forward squares hold black men and the jumps leave the board, so the
        // turn passes.
        Assert.Equal(CheckerColor.Black, _squareManager.CurrentTurnColor);
    }

    [Fact]
    public void Kings_CrownOnTheFarRowAndMoveBackwards()
    {
        CheckersScene.PieceAt(1, 7).FadeAway();
        CheckersScene.PieceAt(2, 8).FadeAway();
        var red = CheckersScene.PieceAt(1, 1);
        var black = CheckersScene.PieceAt(8, 6);
        Place(red, 1, 7);
        Place(black, 1, 1);
        // Black on row 1 is crowned in the frame's Update; red on row 7 is not yet, and black (4,
        // 8) stays a man because only the far row counts.
        CheckersScene.Wait(0.1f);
        Assert.False(red.IsKing);
        Assert.True(black.IsKing);
        Assert.False(CheckersScene.PieceAt(4, 8).IsKing);

        CheckersScene.Click(1, 7);
        CheckersScene.Click(2, 8);
        // Three seconds let the slide, the computer's reply and the hand-back to Red finish.
        CheckersScene.Wait(3);
        Assert.True(red.IsKing);
        Assert.Equal(CheckerColor.Red, _squareManager.CurrentTurnColor);
        CheckersScene.Click(2, 8);
        // Crowned on arrival, the king may now step back to (1, 7).
        Assert.Contains(new Vector2Int(1, 7), Highlighted(_squareManager.PlayerDestinationColor));
    }

    [Fact]
    public void ComputerTurn_SelectsInAiColoursThenMoves()
    {
        CheckersScene.Click(3, 3);
        CheckersScene.Click(4, 4);
        // By 1.1 s the slide and the AI's waits have passed far enough for its selection to show,
        // but the piece has not moved yet.
        CheckersScene.Wait(1.1f);
        var selected = Assert.Single(Highlighted(_squareManager.AiSelectColor));
        Assert.Equal(CheckerColor.Black, CheckersScene.PieceAt(selected.x, selected.y).CheckerColor);
        Assert.NotEmpty(Highlighted(_squareManager.AiDestinationColor));
        Assert.Equal(CheckerColor.Black, _squareManager.CurrentTurnColor);

        CheckersScene.Wait(2);
        Assert.False(CheckersScene.PieceAt(selected.x, selected.y));
        Assert.Equal(CheckerColor.Red, _squareManager.CurrentTurnColor);
    }

    [Fact]
    public void ComputerTurn_TakesAJumpBeforeAPlainMoveAndChainsItAtOnce()
    {
        // Only black (2, 6) can jump: over (3, 5) to (4, 4), then over (3, 3) to (2, 2).
        CheckersScene.PieceAt(2, 2).FadeAway();
        // Red (2, 4) and (3, 5) with (2, 2) cleared leave black (2, 6) both a plain step to (1, 5)
        // and the double jump.
        Place(CheckersScene.PieceAt(1, 1), 2, 4);
        Place(CheckersScene.PieceAt(3, 1), 3, 5);
        CheckersScene.Wait(0.1f);
        // Red's move on the far side leaves the set-up alone and hands the turn to Black.
        CheckersScene.Click(7, 3);
        CheckersScene.Click(8, 4);
        CheckersScene.Wait(4);

        Assert.False(CheckersScene.PieceAt(3, 5));
        Assert.False(CheckersScene.PieceAt(3, 3));
        Assert.Equal(CheckerColor.Black, CheckersScene.PieceAt(2, 2).CheckerColor);
        Assert.Equal(CheckerColor.Red, _squareManager.CurrentTurnColor);
    }

    [Fact]
    public void ComputerTurn_PassesBackWhenNoBlackPieceCanMove()
    {
        // Red on rows 4 and 5 blocks every black man on row 6 and every landing behind it.
        for (int x = 1; x < 9; x++)
        {
            // Even columns send a man from row 2 to row 4, odd columns from row 3 to row 5,
            // filling every dark square of both rows.
            Place(CheckersScene.PieceAt(x, x % 2 == 0 ? 2 : 3), x, x % 2 == 0 ? 4 : 5);
        }
        CheckersScene.Wait(0.1f);
        var blackPositions = _squareManager.BlackCheckerPieces.Select(x => x.transform.position).ToArray();
        // (2, 2) is free because its man went to (2, 4).
        CheckersScene.Click(1, 1);
        CheckersScene.Click(2, 2);
        CheckersScene.Wait(1);

        Assert.Equal(CheckerColor.Red, _squareManager.CurrentTurnColor);
        // Positions compare in BlackCheckerPieces order by struct field equality, so no black
        // piece may have moved.
        Assert.Equal(blackPositions, _squareManager.BlackCheckerPieces.Select(x => x.transform.position));
    }

    [Fact]
    public void Finger_FollowsThePointerShowsOnRedsTurnAndStaysHiddenInBombPause()
    {
        var finger = _squareManager.Finger.GetComponent<SpriteRenderer>();
        // ToList copies first because FadeAway removes each piece from BlackCheckerPieces during
        // the walk.
        _squareManager.BlackCheckerPieces.ToList().ForEach(x => x.FadeAway());
        Assert.True(finger.enabled);
        CheckersScene.Click(3, 3);
        CheckersScene.Wait(0.1f);
        // FollowMouse copies Input.mousePosition in Update, and Click set that to the square's
        // position.
        Assert.Equal(CheckersScene.Box(3, 3).transform.position, _squareManager.Finger.transform.position);

        CheckersScene.Click(4, 4);
        CheckersScene.Wait(0.33f);
        Assert.Equal(CheckerColor.Black, _squareManager.CurrentTurnColor);
        Assert.False(finger.enabled);

        // With no black piece left the computer passes the turn straight back once the pause is over.
        _squareManager.BombPause();
        CheckersScene.Wait(0.2f);
        Assert.Equal(CheckerColor.Black, _squareManager.CurrentTurnColor);
        Assert.False(finger.enabled);

        _squareManager.BombResume();
        CheckersScene.Wait(1.1f);
        // 1.1 s is past AIWaitAfterBomb of 1 s; with no black piece the turn comes straight back
        // and the finger shows.
        Assert.Equal(CheckerColor.Red, _squareManager.CurrentTurnColor);
        Assert.True(finger.enabled);
    }

    [Fact]
    public void IdleReset_FreesTheBoardAfterADestinationClickWithNothingSelected()
    {
        CheckersScene.Click(3, 3);
        CheckersScene.Click(5, 5);
        CheckersScene.Click(4, 4);
        // The test expects the click on (4, 4) to move nothing and (3, 3) to stay shown as
        // selected afterwards.
        CheckersScene.Wait(1);
        Assert.True(CheckersScene.PieceAt(3, 3));
        Assert.False(CheckersScene.PieceAt(4, 4));
        CheckersScene.Click(1, 3);
        Assert.Equal(new[] { new Vector2Int(3, 3) }, Highlighted(_squareManager.PlayerSelectColor));

        // Only the 30 s idle limit frees the board and lets (1, 3) be selected.
        CheckersScene.Wait(_squareManager.TimePlayerIdleAllowed);
        Assert.True(_squareManager.Finger.GetComponent<SpriteRenderer>().enabled);
        CheckersScene.Click(1, 3);
        Assert.Equal(new[] { new Vector2Int(1, 3) }, Highlighted(_squareManager.PlayerSelectColor));
    }

    [Fact]
    public void BombPause_HoldsTheComputerUntilBombResumeAndHandsAMoveUnderWayToRed()
    {
        CheckersScene.Click(3, 3);
        CheckersScene.Click(4, 4);
        CheckersScene.Wait(1.1f);
        _squareManager.BombPause();
        // BombPause clears the AI's highlights, and the black pieces keep their places for the
        // whole pause.
        Assert.Empty(Highlighted());
        var blackPositions = _squareManager.BlackCheckerPieces.Select(x => x.transform.position).ToArray();
        CheckersScene.Wait(3);
        Assert.Equal(CheckerColor.Black, _squareManager.CurrentTurnColor);
        Assert.Equal(blackPositions, _squareManager.BlackCheckerPieces.Select(x => x.transform.position));

        _squareManager.BombResume();
        // 2.2 s after resume, AIWaitAfterBomb and the AI's waits have passed and a black piece is
        // mid-slide.
        CheckersScene.Wait(2.2f);
        Assert.True(_squareManager._isMoving);
        _squareManager.BombPause();
        Assert.Equal(CheckerColor.Red, _squareManager.CurrentTurnColor);

        _squareManager.BombResume();
        CheckersScene.Wait(0.1f);
        CheckersScene.Click(1, 3);
        Assert.Equal(new[] { new Vector2Int(1, 3) }, Highlighted(_squareManager.PlayerSelectColor));
    }

    [Fact]
    public void BombPause_BeforeTheComputerStartsLetsItMoveOnceOnResume()
    {
        var blackPositions = _squareManager.BlackCheckerPieces.Select(x => x.transform.position).ToArray();
        CheckersScene.Click(3, 3);
        CheckersScene.Click(4, 4);
        // 0.25 s is 8 whole frames, about 0.267 s, just past the slide but before the AI selects.
        CheckersScene.Wait(0.25f);
        Assert.Equal(CheckerColor.Black, _squareManager.CurrentTurnColor);
        _squareManager.BombPause();
        CheckersScene.Wait(0.2f);
        _squareManager.BombResume();
        CheckersScene.Wait(3);

        // Pairing by index needs BlackCheckerPieces to keep its order; a total of one row means
        // exactly one plain move after resume.
        var rowsMoved = _squareManager.BlackCheckerPieces.Select((x, i) => Math.Abs(x.transform.position.y - blackPositions[i].y)).Sum();
        Assert.Equal(1, rowsMoved, 3);
        Assert.Equal(CheckerColor.Red, _squareManager.CurrentTurnColor);
    }

    [Fact]
    public void SingletonManager_LooksUpAgainOnceDestroyedAndThrowsWhenNone()
    {
        Assert.Same(_squareManager.Finger, SingletonManager.Get<FollowMouse>());
        UnityEngine.Object.Destroy(_squareManager.Finger.gameObject);
        var finger = new GameObject();
        var followMouse = finger.AddComponent<FollowMouse>();
        Scene.Add(finger);
        // Once the first finger is destroyed, Get looks up again and returns the new one.
        Assert.Same(followMouse, SingletonManager.Get<FollowMouse>());

        UnityEngine.Object.Destroy(finger);
        // Assert.Throws matches the exact type, so Get must throw a plain Exception when no live
        // FollowMouse is left.
        Assert.Throws<Exception>(() => SingletonManager.Get<FollowMouse>());
    }

    [Fact]
    public void IntToSymbol_RepeatsTheSymbolAndGivesEmptyForZeroOrLess()
    {
        Assert.Equal("***", HelperFunctions.IntToSymbol(3, '*'));
        // Zero and negative counts both give the empty string.
        Assert.Equal("", HelperFunctions.IntToSymbol(0, '*'));
        Assert.Equal("", HelperFunctions.IntToSymbol(-2, '*'));
    }
}
