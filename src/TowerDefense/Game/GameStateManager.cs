/*
 * Whether the battle runs: GameStart starts it, GameOver ends it, and Pause / Unpause hold it
 * without touching Time.timeScale, so the board and the tweens go on.
 */
using Core.Utilities;

namespace TowerDefense.Game
{
    public class GameStateManager : Singleton<GameStateManager>
    {
        public bool isPaused { get; private set; }
        public bool isRunning { get; private set; }
        public bool isFighting => isRunning && !isPaused;

        public void GameStart()
        {
            isRunning = true;
            isPaused = false;
        }

        public void GameOver()
        {
            isRunning = false;
        }

        public void Pause()
        {
            isPaused = true;
        }

        public void Unpause()
        {
            isPaused = false;
        }
    }
}
