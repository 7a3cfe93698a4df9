/*
 * Base for dialog components: it keeps the caller's callback and the owning SimpleAlert. Its four
 * virtuals are empty, so a subclass overrides only what it serves and any other call does nothing.
 */
using UnityEngine;
public class SimpleAlertWithCallback : MonoBehaviour
{
    private readonly string TAG = "[SimpleAlertWithCallback]";
    protected System.Action<string> callback;
    public SimpleAlert simpleAlert;

    public virtual void ShowAlertNotice(string message)
    {
    }
    public virtual void HideAlertNotice()
    {
    }
    public virtual void ShowAlertWithSingleButton(string title, string message, string okText, System.Action<string> cb)
    {
    }
    public virtual void ShowConfirmDialogueWithTwoButtons(string title, string message, string btnOkText, string btnCancelText, System.Action<string> cb)
    {
    }
}
