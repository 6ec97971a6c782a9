// Stand-in for the tk2d-based UI sprite component. The game only names the type (in an unused
// sort table in Util), so it carries nothing.
using UnityEngine;

public class tkUISprite : MonoBehaviour
{
}
