namespace AlreNor.Services.MetaGame.Money
{
    // What a payment is for.
    public enum TransactionSource
    {
        NONE
    }
}
