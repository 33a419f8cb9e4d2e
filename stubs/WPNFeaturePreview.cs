// Replacement for the plugin base class WPNFeaturePreview: the MonoBehaviour that the back-button sample derives from.
using UnityEngine;

public class WPNFeaturePreview : MonoBehaviour
{
}
