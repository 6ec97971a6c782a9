/*
 * Creates a text object at an entity's screen position and adds it to a shared list. Each frame it
 * then moves up and ages, and once its lifetime is reached it leaves the list and is destroyed.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A short text that rises over an entity and goes away after its lifetime.
/// </summary>
public class BubbleText : MonoBehaviour
{
	private const float LIFETIME_SECONDS = 2f;
	private const float RISE_PER_SECOND = 1f;

	public static List<BubbleText> controllers = new List<BubbleText>();

	public string text;
	public float age;

	public static BubbleText Show(EntityController ec, string text)
	{
		GameObject go = new GameObject("BubbleText");
		go.transform.position = IsoTransform.iso2Screen(ec.isobody.position);
		BubbleText bubble = go.AddComponent<BubbleText>();
		bubble.text = text;
		controllers.Add(bubble);
		return bubble;
	}

	public void Update()
	{
		age += Time.deltaTime;
		// At one unit per second over the two-second lifetime, a bubble ends about two units above
		// its start.
		transform.position += Vector3.up * RISE_PER_SECOND * Time.deltaTime;
		if (age >= LIFETIME_SECONDS)
		{
			controllers.Remove(this);
			Destroy(gameObject);
		}
	}
}
