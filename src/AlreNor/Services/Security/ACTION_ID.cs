namespace AlreNor.Services.Security
{
    // The actions an ActionToken vouches for; the name is sent as action_id.
    public enum ACTION_ID
    {
        DISPLAY_REWARDED
    }
}
