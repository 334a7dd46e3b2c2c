namespace AlreNor.Services.MetaGame.CrossPromotion
{
    /// <summary>
    /// The promotion formats registered in CrossPromotionController (serialized: keep the order).
    /// </summary>
    public enum CROSSPROMOTION_TYPE
    {
        POPUP,
        HUB_FEATURE,
        VIDEO_404_434
    }
}
