namespace IXBERO.Storage
{
    /// <summary>
    /// Each lifecycle is kept in a file of its own: Game holds the current game, Player what
    /// belongs to the player across games, Forever what belongs to the install.
    /// </summary>
    public enum StorageLifecycle
    {
        Game,
        Player,
        Forever
    }
}
