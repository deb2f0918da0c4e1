/*
 * Names turn options Left, Right, Uturn and NoRotation, with NoRotation last at three.
 */
namespace QuirkyCircuitsAstar.Enums
{
    public enum Rotation
    {
        Left = 0,
        Right = 1,
        Uturn = 2,
        NoRotation = 3,
    }
}
