/*
 * Unity component that shows the translation of LocalizedKey on a UI Text or, failing that, on a
 * TextMesh on the same GameObject. It can insert EndedValue into the translated pattern and force
 * the text's case. Start finds the target component and then assigns EndedValue, whose setter
 * triggers the first UpdateText.
 */
using UnityEngine;
using UnityEngine.Timeline;
using UnityEngine.UI;

namespace AlreNor.Services.DevTools.Language
{
    public class LocalizedTextBehaviour : MonoBehaviour
    {
        [SerializeField]
        private string LocalizedKey;

        [SerializeField]
        private string DefaultValue = string.Empty;

        [SerializeField]
        private TEXTCASE_TYPE CaseType;

        [SerializeField]
        private string TextMeshSortingLayer = string.Empty;

        /// <summary>
        /// When true, the translation is treated as a string.Format pattern. For example, "Level
        /// {0}" with EndedValue "3" shows "Level 3".
        /// </summary>
        [SerializeField]
        private bool UsesEndedValue;

        private string _endedValue = string.Empty;

        public string EndedValue
        {
            get { return _endedValue; }
            // Every assignment re-renders, so setting the same value again still refreshes the
            // text.
            set
            {
                _endedValue = value;
                UpdateText();
            }
        }

        private Text text;
        private TextMesh textMesh;
        private bool isText = true;

        void Start()
        {
            // Text is preferred. TextMesh is looked up only when no Text is present, and finding
            // neither throws.
            text = GetComponent<Text>();

            if (text == null)
            {
                textMesh = GetComponent<TextMesh>();
                if (textMesh == null)
                {
                    throw new System.Exception("LocalizedText need a Text or TextMesh component !");
                }
                else
                {
                    isText = false;

                    // An empty field keeps the renderer's existing sorting layer.
                    if (TextMeshSortingLayer != string.Empty)
                    {
                        GetComponent<MeshRenderer>().sortingLayerName = TextMeshSortingLayer;
                    }
                }
            }

            EndedValue = DefaultValue;
        }

        public void UpdateText()
        {
            // Returns without touching the text when the translator instance does not exist yet.
            // The component itself calls UpdateText again only when EndedValue is set.
            if (!LocalizedTranslate.IsInitialized()) return;

            string finalTranslation = LocalizedTranslate.GetLocalized(LocalizedKey);

            if (UsesEndedValue)
            {
                finalTranslation = string.Format(finalTranslation, EndedValue);
            }

            // ToLower and ToUpper use the current culture. Any other CaseType leaves the
            // translation unchanged.
            switch (CaseType)
            {
                case TEXTCASE_TYPE.LOWER_CASE:
                    finalTranslation = finalTranslation.ToLower();
                    break;
                case TEXTCASE_TYPE.UPPER_CASE:
                    finalTranslation = finalTranslation.ToUpper();
                    break;
            }

            // Relies on Start having assigned text or textMesh.
            if (isText) text.text = finalTranslation;
            else textMesh.text = finalTranslation;
        }

        public void SetValue(object o)
        {
            // Calls o.ToString(), so o must not be null.
            EndedValue = o.ToString();
        }
    }
}
