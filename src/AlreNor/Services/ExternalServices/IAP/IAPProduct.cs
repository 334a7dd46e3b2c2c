/*
 * Describes one purchasable product by id and type and registers it on a Unity IAP
 * ConfigurationBuilder. Subscriptions are added with separate App Store and Google Play ids set
 * through SetSubscription; other types are added with the id alone.
 */
using RSG;
using UnityEngine;
using UnityEngine.Purchasing;

namespace AlreNor.Services.ExternalServices.IAP
{
    public class IAPProduct
    {
        private readonly string bundleId;
        private readonly ProductType type;

        /// <summary>
        /// Used only for subscriptions; these stay empty until SetSubscription is called.
        /// </summary>
        private string appleSubscription = string.Empty;
        private string androidSubscription = string.Empty;

        public IAPProduct(string bundleId, ProductType type)
        {
            this.bundleId = bundleId;
            this.type = type;
        }

        public void SetSubscription(string appleSubscription, string androidSubscription)
        {
            this.appleSubscription = appleSubscription;
            this.androidSubscription = androidSubscription;
        }

        /// <summary>
        /// Returns the same builder, so calls can be chained.
        /// </summary>
        public ConfigurationBuilder AddToBuilder(ConfigurationBuilder builder)
        {
            if (type == ProductType.Subscription)
            {
                builder.AddProduct(bundleId, type, new IDs {
                    { appleSubscription, AppleAppStore.Name },
                    { androidSubscription, GooglePlay.Name },
                });
            }
            else
            {
                builder.AddProduct(bundleId, type);
            }
            return builder;
        }
    }
}
