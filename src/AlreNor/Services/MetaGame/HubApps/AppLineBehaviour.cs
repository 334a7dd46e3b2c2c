using AlreNor.Services.MetaGame.CrossPromotion;
using AlreNor.Tools.Extensions;
using UnityEngine;
using UnityEngine.UI;

namespace AlreNor.Services.MetaGame.HubApps
{
    /// <summary>
    /// One app of the hub's apps page: its icon and name; a click opens its link.
    /// </summary>
    public class AppLineBehaviour : MonoBehaviour
    {
        [SerializeField] private Image Icon;
        [SerializeField] private Text AppName;
        [SerializeField] private Button Button;

        private CrossPromotionModel app;

        public void Init(CrossPromotionModel app)
        {
            this.app = app;
            AppName.text = app.Name;
            app.GetIcon().ThenInMainThread(sprite =>
            {
                if (!this) return;
                Icon.sprite = sprite;
            });
            Button.onClick.AddListener(OpenApp);
        }

        private void OpenApp()
        {
            UnityEngine.Application.OpenURL(app.Links.GetURL());
        }
    }
}
