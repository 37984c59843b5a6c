// Stand-in for the Unity engine: AndroidJavaClass, AndroidJavaObject and AndroidJNI (calls are logged and answer default; SystemClock reads the device uptime, which runs with the frame loop).
using System;

namespace UnityEngine
{
	public class AndroidJavaObject : IDisposable
	{
		protected readonly string className;

		public AndroidJavaObject(string className, params object[] args)
		{
			this.className = className;
		}

		public ReturnType Call<ReturnType>(string methodName, params object[] args)
		{
			Debug.Log("AndroidJavaObject " + className + "." + methodName + " called (no Java here)");
			return default(ReturnType);
		}

		public ReturnType CallStatic<ReturnType>(string methodName, params object[] args)
		{
			if (className == "android.os.SystemClock" && methodName == "elapsedRealtime" && typeof(ReturnType) == typeof(long))
			{
				return (ReturnType)(object)(long)(Time.deviceUptime * 1000);
			}
			Debug.Log("AndroidJavaClass " + className + "." + methodName + " called (no Java here)");
			return default(ReturnType);
		}

		public FieldType GetStatic<FieldType>(string fieldName)
		{
			Debug.Log("AndroidJavaClass " + className + "." + fieldName + " read (no Java here)");
			if (typeof(FieldType) == typeof(AndroidJavaObject))
			{
				return (FieldType)(object)new AndroidJavaObject(className + "." + fieldName);
			}
			return default(FieldType);
		}

		public void Dispose()
		{
		}
	}

	public class AndroidJavaClass : AndroidJavaObject
	{
		public AndroidJavaClass(string className) : base(className)
		{
		}
	}

	public static class AndroidJNI
	{
		public static int AttachCurrentThread()
		{
			return 0;
		}
	}
}
