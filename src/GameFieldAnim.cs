/*
 * Sets LevelManager.THIS.gameStatus to GameState.Playing whenever EndAnimGamField is invoked.
 */
using UnityEngine;

public class GameFieldAnim : MonoBehaviour
{
    void EndAnimGamField()
    {
        LevelManager.THIS.gameStatus = GameState.Playing;
    }
}
