/*
 * Names four rotation values, None, Cw, Ccw and UTurn, numbered zero to three.
 */
namespace AlvoVio.Ixletra
{
    public enum Rotation
    {
        None = 0,
        Cw = 1,
        Ccw = 2,
        UTurn = 3,
    }
}
