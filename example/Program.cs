using System;

// The console start: each line "x y" clicks square x, y ("bomb" and "resume" make the game's bomb
// calls), then a few seconds of game time pass and the board is printed. An empty line just waits.
var squareManager = CheckersScene.Build();
Console.WriteLine(CheckersScene.Print());
string line;
while ((line = Console.ReadLine()) != null)
{
    var words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
    if (line.Trim() == "bomb")
    {
        squareManager.BombPause();
    }
    else if (line.Trim() == "resume")
    {
        squareManager.BombResume();
    }
    else if (words.Length == 2 && int.TryParse(words[0], out var x) && int.TryParse(words[1], out var y) && x > 0 && x < 9 && y > 0 && y < 9)
    {
        CheckersScene.Click(x, y);
    }
    CheckersScene.Wait(3);
    Console.WriteLine(CheckersScene.Print());
}
