// Stand-in for NGUI's UIFont: a bitmap font asset the game keeps a reference to and never reads.
using UnityEngine;

public class UIFont : MonoBehaviour
{
}
