/*
 * Fills a two-button dialog and wires both buttons. Either click hides the dialog, calls the
 * stored callback with that button's label, and has SimpleAlert remove and destroy it, so the
 * caller tells the choice apart only by the label text.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class SimpleAlertWithCallbackTwoBtn : SimpleAlertWithCallback
{

    private readonly string TAG = "[SimpleAlertWithCallbackTwoBtn]";

    public Button btnOk;
    public Button btnCancel;

    public TextMeshProUGUI txtTitle;
    public TextMeshProUGUI txtMessage;
    public TextMeshProUGUI txtBtnOk;
    public TextMeshProUGUI txtBtnCancel;

    private string btnStrOk = "OK";
    private string btnStrCancel = "Cancel";


    public override void ShowAlertWithSingleButton(string title, string message, string btnStr, Action<string> cb)
    {

    }

    public override void ShowConfirmDialogueWithTwoButtons(string title, string message, string btnOkText, string btnCancelText, Action<string> cb)
    {
        if (txtTitle != null)
        {
            txtTitle.text = title;
        }

        if (txtMessage != null)
        {
            txtMessage.text = message;
        }

        if (txtBtnOk != null)
        {
            txtBtnOk.text = btnOkText;
        }

        if (txtBtnCancel != null)
        {
            txtBtnCancel.text = btnCancelText;
        }

        // The labels are kept in fields that the handlers read at click time. With okText "Yes"
        // and cancelText "No", the callback gets "Yes" or "No"; if both labels are equal, the two
        // choices cannot be told apart.
        this.btnStrOk = btnOkText;
        this.btnStrCancel = btnCancelText;

        this.callback = cb;

        btnOk.onClick.AddListener(() =>
        {
            Debug.Log(TAG + " button ok");
            
            // The order is: hide the dialog, run the callback, then take the dialog out of the
            // pool; the object itself is destroyed at the frame's end.
            gameObject.SetActive(false);
            if (callback != null) { callback(btnStrOk); }

            simpleAlert.DestroyAlert(gameObject);
        });

        btnCancel.onClick.AddListener(() =>
        {
            Debug.Log(TAG + " button cancel");
            gameObject.SetActive(false);
            if (callback != null) { callback(btnStrCancel); }

            simpleAlert.DestroyAlert(gameObject);
        });
    }
}
