/*
 * Creates, tracks and removes dialog windows. GetAlert clones a one- or two-button template under
 * alertParent and records the clone in alertPool. The Show methods fill the clone through its
 * SimpleAlertWithCallback component, and DestroyAlert or DestoryAllAlerts take clones out of the
 * pool and destroy them. The notice is a single object kept in the scene; it is only shown or
 * hidden and never pooled.
 */
using System.Collections.Generic;
using UnityEngine;


public class SimpleAlert : MonoBehaviour
{
    public enum eAlertType
    {
        ALERT_DIALOG_ONE_BUTTON,
        ALERT_DIALOG_TWO_BUTTON,
        ALERT_DIALOG_NOTICE
    }

    public GameObject alertWithOneBtnObj;
    public GameObject alertWithTwoBtnObj;
    public GameObject alertNotice;
    public GameObject alertParent;

    private List<GameObject> alertPool = new List<GameObject>();

    void Awake()
    {
        if(alertNotice.activeSelf)
        {
            alertNotice.SetActive(false);
        }
    }

    /// <summary>
    /// Each call makes a new clone. The clone's simpleAlert field is not set here, so the template
    /// must already point at this SimpleAlert for its button handlers to remove it. Only the one-
    /// and two-button types have a template case.
    /// </summary>
    public SimpleAlertWithCallback GetAlert(eAlertType alertType)
    {
        GameObject instantiateObj = null;
        switch (alertType)
        {
            case eAlertType.ALERT_DIALOG_ONE_BUTTON:
                instantiateObj = Instantiate(alertWithOneBtnObj);
                instantiateObj.name = "alertWithOneBtn";
                break;

            case eAlertType.ALERT_DIALOG_TWO_BUTTON:
                instantiateObj = Instantiate(alertWithTwoBtnObj);
                instantiateObj.name = "alertWithTwoBtn";
                break;
        }

        instantiateObj.SetActive(true);
        instantiateObj.transform.SetParent(alertParent.transform);
        instantiateObj.transform.localScale = new Vector3(1f, 1f, 1f);
        // Reset after SetParent so each dialog is centred in alertParent at scale 1.
        instantiateObj.GetComponent<RectTransform>().localPosition = new Vector3(0, 0, 0);
        alertPool.Add(instantiateObj);

        return instantiateObj.GetComponent<SimpleAlertWithCallback>();
    }

    public void ShowAlertWithSingleButton(string title, string message, string buttonText, System.Action<string> cb)
    {
        if (string.IsNullOrEmpty(title))
        {
            // A null or empty title falls back to a fixed default text; message and button texts
            // are passed on as given.
            title = "알림";
        }
        GetAlert(eAlertType.ALERT_DIALOG_ONE_BUTTON)?.ShowAlertWithSingleButton(title, message, buttonText, cb);
        return;
    }

    public void ShowConfirmDialogueWithTwoButtons(string title, string message, string okText, string cancelText, System.Action<string> cb)
    {
        if (string.IsNullOrEmpty(title))
        {
            title = "알림";
        }
        GetAlert(eAlertType.ALERT_DIALOG_TWO_BUTTON)?.ShowConfirmDialogueWithTwoButtons(title, message, okText, cancelText, cb);
        return;
    }

    public void ShowAlertNotice(string message)
    {
        alertNotice.SetActive(true);
        // The same notice object is reused, so each call replaces the previous message.
        alertNotice.GetComponent<SimpleAlertWithCallbackNotice>().ShowAlertNotice(message);
    }

    public void HideAlertNotice()
    {
        alertNotice.GetComponent<SimpleAlertWithCallbackNotice>().HideAlertNotice();
        alertNotice.SetActive(false);
    }

    public void DestroyAlert(GameObject alert)
    {
        for(int i = 0; i<alertPool.Count; i++)
        {
            // Removes only the first matching entry and stops. An alert that is not in the pool is
            // left alone.
            if(alertPool[i] == alert)
            {
                Debug.Log($"[SimpleAlert] {alert.name} destoryed at {i}");
                Destroy(alertPool[i]);
                alertPool.RemoveAt(i);
                return;
            }
        }
    }

    public void DestoryAllAlerts()
    {
        if(alertPool!=null && alertPool.Count > 0)
        {
            for(int i = 0; i<alertPool.Count; i++)
            {
                // Unity destroys objects at the end of the frame. The list is cleared once after
                // the loop rather than per item, so indices stay valid while iterating.
                Destroy(alertPool[i]);
            }
            alertPool.Clear();
        }
    }
}
