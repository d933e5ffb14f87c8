/*
 * How a car moves: round a centre, or straight along z.
 */
namespace Assets.Scripts.Game.Core
{
    //移动方式
    public enum MoveType
    {
        Circle,
        Line
    }
}
