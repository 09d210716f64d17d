using System;
using UnityEngine;

public static class AndroidNotificationHelper 
{
    public static bool AreEmojiSupported()
    {
        bool supported = false;

        IntPtr version = AndroidJNI.FindClass("android/os/Build$VERSION");
        IntPtr sdkInField = AndroidJNI.GetStaticFieldID(version, "SDK_INT", "I");
        int sdk = AndroidJNI.GetStaticIntField(version, sdkInField);

        IntPtr codeInField = AndroidJNI.GetStaticFieldID(version, "RELEASE", "Ljava/lang/String;");
        string release = AndroidJNI.GetStaticStringField(version, codeInField);

        // Support only needs to go back to android 4.2 so sdk 17.
        // But 17 and 18 don't work properly.
        // Marsh mellow release "6.0.1" is a special case again as a one of fix for a sdk 23 issue.
        supported = sdk > 23 || (sdk == 23 && release.Contains("6.0.1"));

        return supported;
    }
}
