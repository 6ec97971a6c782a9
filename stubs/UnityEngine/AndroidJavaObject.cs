// Stand-in for UnityEngine.AndroidJavaObject (Unity engine): a Java object through JNI; there is no Java VM here, so creating one throws.
using System;

namespace UnityEngine
{
	public class AndroidJavaObject : IDisposable
	{
		public AndroidJavaObject(string className, params object[] args)
		{
			throw new Exception("No Java VM: cannot create " + className);
		}

		public T Call<T>(string methodName, params object[] args)
		{
			throw new Exception("No Java VM");
		}

		public T Get<T>(string fieldName)
		{
			throw new Exception("No Java VM");
		}

		public void Dispose()
		{
		}
	}
}
