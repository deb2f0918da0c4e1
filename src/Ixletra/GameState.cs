/*
 * Names the game states: setup, card playing and executing phases, round reset, win, fail and
 * cutscene.
 */
namespace AlvoVio.Ixletra
{
    public enum GameState
    {
        None = 0,
        Setup = 1,
        PlayCardsPhase = 2,
        ExecuteCardsPhase = 3,
        NextRoundReset = 4,
        Win = 5, 
        Fail = 6,
        GenericCutscene = 7
    }
}
