/// <summary>
/// Dialog calls that show nothing. The string prompt returns its default value, overlay setup does
/// nothing, and the overlay reports itself neither active nor canceled.
/// </summary>
public class WebNativeDialog
{
    public static string OpenNativeStringDialog(string title, string defaultValue)
    {
        return defaultValue;
    }

    public static void SetUpOverlayDialog(string title, string defaultValue, string okBtnText, string cancelBtnText)
    {

    }


    public static bool IsOverlayDialogActive()
    {
        return false;
    }

    public static bool IsOverlayDialogCanceled()
    {
        return false;
    }

    public static string GetOverlayDialogValue()
    {
        return "";
    }
}
