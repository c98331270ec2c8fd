// Stand-in for Unity's TextMeshPro package (TMPro): texts and dropdowns record their values only.
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace TMPro
{
    public abstract class TMP_Text : Graphic
    {
        string _text = "";

        public virtual string text { get => _text; set => _text = value; }

        public void SetText(string sourceText) => text = sourceText;
    }

    public class TextMeshProUGUI : TMP_Text { }

    public class TMP_Dropdown : UIBehaviour
    {
        // The selected option's index (-1: the placeholder shows, nothing selected).
        public int value { get; set; }
    }
}
