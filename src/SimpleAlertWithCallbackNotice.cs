/*
 * Fills the shared notice window's text on show and blanks it on hide; SimpleAlert toggles the
 * window's visibility around these calls.
 */
using TMPro;
using UnityEngine;

public class SimpleAlertWithCallbackNotice : SimpleAlertWithCallback
{
    private readonly string TAG = "[SimpleAlertWithCallbackNotice]";
    public TextMeshProUGUI txtMessage;

    public override void ShowAlertNotice(string message)
    {
        txtMessage.text = message;
    }

    public override void HideAlertNotice()
    {
        txtMessage.text = "";
    }
}
