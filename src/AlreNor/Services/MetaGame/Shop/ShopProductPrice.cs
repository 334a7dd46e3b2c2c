namespace AlreNor.Services.MetaGame.Shop
{
    // One price of a product: an amount in a currency.
    public class ShopProductPrice
    {
        public ShopProductPrice(CURRENCY currency, int amount)
        {
            Currency = currency;
            Amount = amount;
        }

        public CURRENCY Currency { get; private set; }
        public int Amount { get; private set; }
    }
}
