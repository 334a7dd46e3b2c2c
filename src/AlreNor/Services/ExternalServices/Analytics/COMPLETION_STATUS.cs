/*
 * Two outcomes, FAIL and COMPLETE, with the default values 0 and 1.
 */
namespace AlreNor.Services.ExternalServices.Analytics
{
    public enum COMPLETION_STATUS
    {
        FAIL,
        COMPLETE
    }
}
