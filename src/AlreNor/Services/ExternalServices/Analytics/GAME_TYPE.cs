/*
 * Two game modes, STAGE and ENDLESS, with the default values 0 and 1.
 */
namespace AlreNor.Services.ExternalServices.Analytics
{
    public enum GAME_TYPE
    {
        STAGE,
        ENDLESS
    }
}
