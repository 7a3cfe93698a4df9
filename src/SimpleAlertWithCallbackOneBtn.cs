using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class SimpleAlertWithCallbackOneBtn : SimpleAlertWithCallback
{
    private readonly string TAG = "[SimpleAlertWithCallbackOneBtn]";
    public Button btnConfirm;
    public TextMeshProUGUI txtTitle;
    public TextMeshProUGUI txtMessage;
    public TextMeshProUGUI txtBtnConfirm;
    private string btnStr = "OK";

    /// <summary>
    /// The btnStr parameter shadows the field, and the lambda captures the parameter. The text
    /// fields are optional; btnConfirm is required.
    /// </summary>
    public override void ShowAlertWithSingleButton(string title, string message, string btnStr, Action<string> cb)
    {
        if (txtTitle != null)
        {
            txtTitle.text = title;
        }

        if (txtMessage != null)
        {
            txtMessage.text = message;
        }

        if (txtBtnConfirm != null)
        {
            txtBtnConfirm.text = btnStr;
        }

        this.btnStr = btnStr;
        this.callback = cb;

        btnConfirm.onClick.AddListener(() =>
        {
            Debug.Log(TAG + " button confirm");
            
            // The dialog is hidden before the callback runs and destroyed after it, which also
            // drops it from the pool.
            gameObject.SetActive(false);
            if (callback != null)
            {
                callback(btnStr);
            }

            simpleAlert.DestroyAlert(gameObject);
        });
    }

    public override void ShowConfirmDialogueWithTwoButtons(string title, string message, string okText, string cancelText, Action<string> cb)
    {

    }
}
