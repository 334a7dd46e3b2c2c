/*
 * Text case options: none, lower case or upper case.
 */
namespace AlreNor.Services.DevTools.Language
{
    public enum TEXTCASE_TYPE
    {
        NONE,
        LOWER_CASE,
        UPPER_CASE
    }
}
