/*
 * Units whose values are their length in milliseconds; Session and ShopCatalogue pass them to
 * DataCache.CacheOne.
 */
namespace AlreNor.Services.DevTools.Cache
{
    public enum TIME_UNIT
    {
        Milliseconds = 1,
        Seconds = 1000,
        Minutes = 60000,
        Hours = 3600000,
        Days = 86400000
    }
}
