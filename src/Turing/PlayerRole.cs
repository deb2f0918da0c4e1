/*
 * Names a player's role: Undefined at zero, Human or AI.
 */
namespace AlvoVio.Turing
{
    public enum PlayerRole
    {
        Undefined = 0,
        Human = 1,
        AI = 2,
    }
}
