// The "Game" scene, as the player lays it out (see Scenes.cs).
using UnityEngine;

public static partial class Scenes
{
    private static void Game()
    {
        Add<GameManager>("GameManager");
    }
}
