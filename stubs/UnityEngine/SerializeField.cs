// Stand-in for UnityEngine.SerializeField (Unity engine): marks a private field as set from the inspector/prefab.
using System;

namespace UnityEngine
{
	[AttributeUsage(AttributeTargets.Field)]
	public sealed class SerializeField : Attribute
	{
	}
}
