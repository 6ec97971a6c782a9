// Stand-in for NGUI's UIPanel: the component that groups and clips widgets. The game only looks
// panels up, so it carries nothing.
using UnityEngine;

public class UIPanel : MonoBehaviour
{
}
