/*
 * Lists nine trait categories, O and A1 through D2, numbered zero to eight.
 */
namespace AlvoVio.Turing
{
    public enum TraitCategory
    {
        O = 0,
        A1 = 1,
        A2 = 2,
        B1 = 3,
        B2 = 4,
        C1 = 5,
        C2 = 6,
        D1 = 7,
        D2 = 8
    }
}
