namespace AlvoVio.Turing
{
    /// <summary>
    /// Each state after PreSetup is a single bit, so states can be combined as flags and tested by
    /// mask. Note that None is -1, which has every bit set.
    /// </summary>
    public enum GameState
    {
        None = -1,
        PreSetup = 0,
        Setup = 1 << 0,
        /// <summary>
        /// The players get their cards and roles during Setup; past it the role UI exists.
        /// </summary>
        AssignNames = Setup,
        FirstChat = 1 << 1,
        AssignHunches = 1 << 2,
        SecondSetup = 1 << 3,
        SecondChat = 1 << 4,
        AssignSuspicions = 1 << 5,
        GameOver = 1 << 6,
        Finalization = 1 << 7,
    }
}
