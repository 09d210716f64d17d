/*
 * Opens the URL set on the component when the assigned button is clicked; the listener is attached
 * in Start.
 */
using UnityEngine;
using UnityEngine.UI;
using alsanor.switchcraft;

public class OpenUrlButton : MonoBehaviour
{
    public string url;
    public Button button;

    private void Start()
    {
        button.AddClickListener(() =>
        {
            Application.OpenURL(url);
        });
    }
}
