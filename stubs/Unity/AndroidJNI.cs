// Stand-in for UnityEngine.AndroidJNI: no Java VM here, so it answers as a device would for a class it does not
// have, without throwing: no class, no field, zero and null values.
using System;

namespace UnityEngine
{
    public static class AndroidJNI
    {
        /// <summary>
        /// Leaves no pending Java exception, unlike JNI, where a class not found raises
        /// NoClassDefFoundError.
        /// </summary>
        public static IntPtr FindClass(string name) => IntPtr.Zero;
        public static IntPtr GetStaticFieldID(IntPtr clazz, string name, string sig) => IntPtr.Zero;
        public static int GetStaticIntField(IntPtr clazz, IntPtr fieldID) => 0;
        public static string GetStaticStringField(IntPtr clazz, IntPtr fieldID) => null;
    }
}
