/*
 * An internal class with no members, so it holds no state and has no behaviour.
 */
using AlreNor.Services.MetaGame.CrossPromotion;
using UnityEngine;

namespace AlreNor.Hub
{
    class CrossPromotion
    {
    }
}
