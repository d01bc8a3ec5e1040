// Plain stand-in for the engine's licence helpers. iPhoneUtils answers that the install is not
// genuine; only a test's own call can mark it genuine. AndroidJNI has no licence service behind it
// and never grants a licence.
using System;

namespace UnityEngine
{
	public static class iPhoneUtils
	{
		public static bool isApplicationGenuineAvailable => true;
		public static bool isApplicationGenuine { get; private set; }

		public static void MarkGenuineForTest(bool genuine) { isApplicationGenuine = genuine; }
	}

	public struct jvalue {}

	public static class AndroidJNI
	{
		public static int AttachCurrentThread() => 0;
		public static IntPtr FindClass(string name) => IntPtr.Zero;
		public static IntPtr GetStaticMethodID(IntPtr clazz, string name, string sig) => IntPtr.Zero;
		public static int CallStaticIntMethod(IntPtr clazz, IntPtr methodID, jvalue[] args) => 0;
		public static string CallStaticStringMethod(IntPtr clazz, IntPtr methodID, jvalue[] args) => "no licence service";
	}
}
