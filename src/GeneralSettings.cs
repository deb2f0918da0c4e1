namespace AlvoVio
{
/// <summary>
/// The room's settings chosen in the lobby, taken from the room properties by every client when it
/// joins the room.
/// </summary>
public static class GeneralSettings
{
    public static bool IsModeratorPlaying = true;
    /// <summary>
    /// Turing round length in seconds.
    /// </summary>
    public static int RoundTimer;
    /// <summary>
    /// Players the room takes, not counting a moderator who does not play.
    /// </summary>
    public static int MaxPlayerAmount;
}

/// <summary>
/// Set while a client that dropped out of a game is rejoining its room.
/// </summary>
public static class ReconnectData
{
    public static bool IsRejoining { get; set; }
}
}
