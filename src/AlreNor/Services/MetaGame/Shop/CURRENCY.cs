namespace AlreNor.Services.MetaGame.Shop
{
    public enum CURRENCY
    {
        IAP,
        PREMIUM,
        SOFT,
        COINS
    }

    public static class CURRENCY_METHODS
    {
        // The key a currency has in the server's JSON (product prices, daily reward restore prices).
        public static string GetString(CURRENCY currency)
        {
            switch (currency)
            {
                case CURRENCY.IAP: return "iap";
                case CURRENCY.PREMIUM: return "premium_currency";
                case CURRENCY.COINS: return "coins";
                default: return "soft_currency";
            }
        }
    }
}
