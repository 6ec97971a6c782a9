// Stand-in for UnityEngine.AndroidJavaClass (Unity engine): a Java class through JNI; there is no Java VM here, so creating one throws.
using System;

namespace UnityEngine
{
	public class AndroidJavaClass : AndroidJavaObject
	{
		public AndroidJavaClass(string className) : base(className)
		{
		}

		public T CallStatic<T>(string methodName, params object[] args)
		{
			throw new Exception("No Java VM");
		}

		public T GetStatic<T>(string fieldName)
		{
			throw new Exception("No Java VM");
		}
	}
}
