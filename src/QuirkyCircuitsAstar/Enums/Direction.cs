/*
 * Names four compass directions numbered zero to three in clockwise order from North.
 */
namespace QuirkyCircuitsAstar.Enums
{
    public enum Direction
    {
        North = 0,
        East = 1,
        South = 2,
        West = 3

    }
}
