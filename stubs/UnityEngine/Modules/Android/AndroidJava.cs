// Stands in for Unity's Android bridge (AndroidJavaObject, AndroidJavaClass, AndroidJNI) as it behaves off Android: no Java runs, calls do nothing and return default values, except that an AndroidJavaObject result is a dummy object and a string result is empty, so callers can go on; the device's own id (getUDID) is one per install, kept in its data folder.
using System;
using System.IO;

namespace UnityEngine
{
	public class AndroidJavaObject : IDisposable
	{
		readonly string m_ClassName;

		public AndroidJavaObject(string className, params object[] args) { m_ClassName = className; }

		static T Result<T>() {
			if (typeof(T) == typeof(AndroidJavaObject)) return (T)(object)new AndroidJavaObject(string.Empty);
			if (typeof(T) == typeof(AndroidJavaClass)) return (T)(object)new AndroidJavaClass(string.Empty);
			if (typeof(T) == typeof(string)) return (T)(object)string.Empty;
			return default(T);
		}

		public ReturnType Call<ReturnType>(string methodName, params object[] args) { return Result<ReturnType>(); }
		public void CallStatic(string methodName, params object[] args) { }
		public ReturnType CallStatic<ReturnType>(string methodName, params object[] args) { return methodName == "getUDID" ? (ReturnType)(object)DeviceId() : Result<ReturnType>(); }

		/// <summary>The install's lasting device id, made the first time it is asked.</summary>
		static string DeviceId() {
			string path = Path.Combine(Application.persistentDataPath, "DeviceId.txt");
			if (!File.Exists(path)) File.WriteAllText(path, Guid.NewGuid().ToString("N"));
			return File.ReadAllText(path);
		}
		public FieldType GetStatic<FieldType>(string fieldName) { return Result<FieldType>(); }
		public void SetStatic<FieldType>(string fieldName, FieldType val) { }

		public void Dispose() { }
	}

	public class AndroidJavaClass : AndroidJavaObject
	{
		public AndroidJavaClass(string className) : base(className) { }
	}

	public static class AndroidJNI
	{
		public static int PushLocalFrame(int capacity) { return 0; }
		public static IntPtr PopLocalFrame(IntPtr ptr) { return IntPtr.Zero; }
	}
}
