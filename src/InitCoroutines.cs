using UnityEngine;

/// <summary>
/// Scene object that runs Main's start-up and tick coroutines, so they outlive coroutines stopped
/// on Main itself.
/// </summary>
public class InitCoroutines : MonoBehaviour
{
}
