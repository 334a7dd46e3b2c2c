/*
 * Colours one hub tab button as selected or unselected. SetValue picks the select or unselect
 * colour for the background image, the icon and the label. The label uses the icon colours, and
 * any of the three that is left unassigned is skipped.
 */
using UnityEngine;
using UnityEngine.UI;

namespace AlreNor.Hub
{
    public class HUBButton : MonoBehaviour
    {
        [SerializeField] private Color ButtonSelect;
        [SerializeField] private Color ButtonUnSelect;

        [SerializeField] private Color IconSelect;
        [SerializeField] private Color IconUnSelect;

        [SerializeField] private Image icon;
        [SerializeField] private Image button;
        [SerializeField] private Text text;

        public void SetValue(bool val)
        {
            if (button != null)
            {
                button.color = val ? ButtonSelect : ButtonUnSelect;
            }

            if (icon != null)
            {
                icon.color = val ? IconSelect : IconUnSelect;
            }

            if (text != null)
            {
                text.color = val ? IconSelect : IconUnSelect;
            }
        }
    }
}
