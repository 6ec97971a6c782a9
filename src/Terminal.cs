using UnityEngine;

/// <summary>
/// The developer terminal window's component.
/// </summary>
public class Terminal : MonoBehaviour
{
}
