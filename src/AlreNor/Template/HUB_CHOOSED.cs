namespace AlreNor.Template
{
    /// <summary>
    /// The hub scene a HubAccessBehaviour opens.
    /// </summary>
    public enum HUB_CHOOSED
    {
        PORTRAIT,
        LANDSCAPE
    }
}
