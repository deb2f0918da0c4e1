/*
 * Names four directions, Forward, Left, Right and Backward, with fixed values zero to three.
 */
namespace AlvoVio.Ixletra
{
    public enum Direction
    {
        Forward = 0,
        Left = 1,
        Right = 2,
        Backward = 3
    }
}
