/*
 * Game states; a car touch ends the game only while in Run.
 */
namespace Assets.Scripts.Game.Core
{
    //游戏状态
    public enum GameState
    {
        None,
        Run,
        GameOver
    }
}
