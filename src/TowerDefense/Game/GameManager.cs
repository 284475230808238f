/*
 * The level scene's host object for work that outlives a screen, such as the sound effect
 * recycling coroutines of MySoundManager.
 */
using Core.Utilities;

namespace TowerDefense.Game
{
    public class GameManager : Singleton<GameManager>
    {
    }
}
