using System;
using System.Collections.Generic;
using AlreNor.Services.MetaGame.Shop;
using UnityEngine;
using UnityEngine.UI;

namespace AlreNor.Services.MetaGame.Money.Unity
{
    // Shows an amount in one currency: the amount text, and the icon and colour the inspector sets for that currency.
    public class AmountCurrencyComponent : MonoBehaviour
    {
        [Serializable]
        public class CurrencySettings
        {
            public CURRENCY Currency;
            public Color BaseColor = Color.white;
            public Sprite Icon;
        }

        public CURRENCY Currency;
        public Text CurrencyAmount;
        public Image CurrencyIcon;
        public List<CurrencySettings> Settings = new List<CurrencySettings>();

        // The settings of the current currency, null when none are set.
        public CurrencySettings GetActiveSettings()
        {
            return Settings.Find(settings => settings.Currency == Currency);
        }

        // Shows the currency's icon, hidden when it has none.
        public void Init()
        {
            if (CurrencyIcon == null) return;
            var settings = GetActiveSettings();
            CurrencyIcon.sprite = settings?.Icon;
            CurrencyIcon.gameObject.SetActive(settings?.Icon != null);
        }
    }
}
