namespace AlreNor.Template
{
    /// <summary>
    /// The canvas the PageManager shows.
    /// </summary>
    public enum PAGE_STATUS
    {
        MENU,
        GAME,
        ENDGAME
    }
}
