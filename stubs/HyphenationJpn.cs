// Replacement for the HyphenationJpn plugin (a uGUI text component that wraps Japanese lines): SetText puts the text
// on the Text of its object; no line wrapping is done.
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Text))]
public class HyphenationJpn : MonoBehaviour
{
    public void SetText(string str)
    {
        GetComponent<Text>().text = str;
    }
}
