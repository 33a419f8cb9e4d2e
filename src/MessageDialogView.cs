using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Holds the message text of a message dialog.
/// </summary>
public class MessageDialogView : MonoBehaviour
{
    public HyphenationJpn messageText;

    // Use this for initialization
	void Start ()
    {
	}
	
	// Update is called once per frame
	void Update ()
    {
	}
}
