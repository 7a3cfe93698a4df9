/*
 * Gives the game one UI canvas, reached through a static instance, that fronts alerts, toasts, a
 * loading panel and a network-error panel. Alerts and toasts go straight to SimpleAlert and
 * RenretoUIToast. The two full-screen panels go through SetPanelVisibility, which keeps the shown
 * panel in eCurrentPanel and ranks them so a network error outranks loading. Going back to none
 * hides both panels and destroys every open alert.
 */
using System;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class RenretoUIPanel : MonoBehaviour
{
    private enum ePanelSort
    {
        none, alert, loading, networkError
    }

    static RenretoUIPanel _instance;
    public static RenretoUIPanel Instance
    {
        get
        {
            // Unity's overloaded null test also treats a destroyed instance as missing, so the
            // canvas prefab is loaded again from Resources once the old one is gone. Instantiate
            // runs Awake, which already sets _instance to the clone.
            if (_instance == null)
            {
                _instance = Instantiate(Resources.Load("Prefabs/RenretoUiCanvas") as GameObject).GetComponent<RenretoUIPanel>();
            }
            return _instance;
        }
    }

    private ePanelSort eCurrentPanel;
    public GameObject loadingPanel;
    public GameObject networkErrorPanel;
    public Button networkErrorRetryBtn;
    public Button networkErrorExitBtn;
    public SimpleAlert simpleAlert;
    public RenretoUIToast toast;

    private void Awake()
    {
        if (_instance == null)
        {
            _instance = this;
        }
        else if (_instance != this)
        {
            // A second canvas wins: the older one's whole game object is destroyed, so the newest
            // canvas becomes the instance.
            Destroy(_instance.gameObject);
            _instance = this;
        }
        
        // Starts with everything hidden. This path reaches DestroyAlerts, so simpleAlert must
        // already be assigned on the prefab.
        SetPanelVisibility(ePanelSort.none);
    }

    public void ShowAlertWithSingleButton(string title, string message, string okText, Action<string> cb)
    {
        simpleAlert.ShowAlertWithSingleButton(title, message, okText, cb);
    }
    public void ShowConfirmDialogueWithTwoButtons(string title, string message, string okText, string cancelText, Action<string> cb)
    {
        simpleAlert.ShowConfirmDialogueWithTwoButtons(title, message, okText, cancelText, cb);
    }

    private void DestroyAlerts()
    {
        simpleAlert.DestoryAllAlerts();
    }

    public void ShowToast(string message, RenretoUIToast.TOAST_LENGTH length)
    {
        toast.ShowToast(message, length);
    }

    public void ShowLoading()
    {
        SetPanelVisibility(ePanelSort.loading);
    }

    /// <summary>
    /// Each call replaces the retry and exit listeners of the call before.
    /// </summary>
    public void ShowNetworkError(Action<string> btnCallBack)
    {
        SetPanelVisibility(ePanelSort.networkError);
        networkErrorRetryBtn.onClick.RemoveAllListeners();
        networkErrorExitBtn.onClick.RemoveAllListeners();
        networkErrorRetryBtn.onClick.AddListener(() =>
        {
            // The null check runs at click time, so a null callback still shows the panel and only
            // makes the buttons do nothing.
            if (btnCallBack != null)
            {
                btnCallBack("retry");
            }
        });
        networkErrorExitBtn.onClick.AddListener(() =>
        {
            if (btnCallBack != null)
            {
                btnCallBack("exit");
            }
        });
    }

    public void Clear()
    {
        SetPanelVisibility(ePanelSort.none);
    }

    public void HideNetworkErrorPanel()
    {
        SetPanelVisibility(ePanelSort.none);
    }

    public void HideLoadingPanel()
    {
        // Unlike Clear and HideNetworkErrorPanel, this also drops the retry and exit listeners
        // before hiding everything.
        networkErrorRetryBtn.onClick.RemoveAllListeners();
        networkErrorExitBtn.onClick.RemoveAllListeners();
        SetPanelVisibility(ePanelSort.none);
    }

    private void SetPanelVisibility(ePanelSort currentPanel)
    {
        switch (currentPanel)
        {
            case ePanelSort.alert:
                // Alert only records state and shows nothing. It is ignored while loading or a
                // network error is up.
                if (eCurrentPanel != ePanelSort.loading && eCurrentPanel != ePanelSort.networkError)
                {
                    eCurrentPanel = currentPanel;
                }
                return;
            case ePanelSort.loading:
                // A loading request during a network error is dropped, so the error panel stays
                // until a call with none. For example, ShowNetworkError then ShowLoading leaves
                // eCurrentPanel at networkError.
                if (eCurrentPanel != ePanelSort.networkError)
                {
                    loadingPanel.SetActive(true);
                    eCurrentPanel = currentPanel;
                }
                return;
            case ePanelSort.networkError:
                // A network error always wins and hides loading in the same step.
                loadingPanel.SetActive(false);
                networkErrorPanel.SetActive(true);
                eCurrentPanel = currentPanel;
                return;
            default:
                // Reached for none and for any other value.
                DestroyAlerts();
                loadingPanel.SetActive(false);
                networkErrorPanel.SetActive(false);
                eCurrentPanel = currentPanel;
                break;
        }
    }
}
