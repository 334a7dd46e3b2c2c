// Stand-in for TextMesh Pro (TMPro): the UI text component as a holder of its text; nothing is drawn. Not the real package.
namespace TMPro
{
	public class TextMeshProUGUI : UnityEngine.UI.Graphic
	{
		public string text = "";
	}
}
