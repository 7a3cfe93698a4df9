/*
 * Shows short text messages that remove themselves. RenretoUIToast clones a template panel for
 * each message and hands the text and a duration in seconds to the clone's SimpleToast, whose
 * coroutine destroys the clone when the time is up. Several toasts can be on screen at once, each
 * on its own timer.
 */
using System.Collections;
using TMPro;
using UnityEngine;

public class RenretoUIToast : MonoBehaviour
{

    public enum TOAST_LENGTH
    {
        SHORT, MEDIUM, LONG
    }

    public const float TOAST_LENGTH_SHORT = 2.5f;
    public const float TOAST_LENGTH_MEDIUM = 4.0f;
    public const float TOAST_LENGTH_LONG = 8.0f;

    private int index = 0;
    public GameObject toastPanel;
    public GameObject toastParent;

    public void ShowToast(string message)
    {
        // Uses 2 seconds, which is shorter than the SHORT length of 2.5.
        ShowToast(message, 2f);
    }
    public void ShowToast(string message, RenretoUIToast.TOAST_LENGTH length)
    {
        switch (length)
        {
            case RenretoUIToast.TOAST_LENGTH.SHORT:
                ShowToast(message, RenretoUIToast.TOAST_LENGTH_SHORT);
                break;
            case RenretoUIToast.TOAST_LENGTH.MEDIUM:
                ShowToast(message, RenretoUIToast.TOAST_LENGTH_MEDIUM);
                break;
            case RenretoUIToast.TOAST_LENGTH.LONG:
                ShowToast(message, RenretoUIToast.TOAST_LENGTH_LONG);
                break;
            // An enum value outside the three named ones shows no toast.
            default:
                break;
        }
    }
    public void ShowToast(string message, float toastLastingDuration)
    {
        GameObject toastObject = Instantiate(toastPanel);
        // The counter only makes clone names unique in the hierarchy and the log, for example
        // "toastObject 0", then "toastObject 1".
        toastObject.name = "toastObject " + (index++);
        toastObject.SetActive(true);
        toastObject.transform.SetParent(this.gameObject.transform);
        // Scale and position are reset after SetParent, so every toast sits at its parent's anchor
        // wherever the template was placed.
        toastObject.transform.localScale = new Vector3(1f, 1f, 1f);
        toastObject.GetComponent<RectTransform>().anchoredPosition = new Vector2(0f, 0f);
        toastObject.GetComponent<SimpleToast>().ShowToast(message, toastLastingDuration);
    }
}

public class SimpleToast : MonoBehaviour
{

    public TextMeshProUGUI txt;

    public void ShowToast(string message, float duration)
    {
        txt.text = message;
        StartCoroutine(ToastLastingControll(duration));
    }

    private IEnumerator ToastLastingControll(float toastLastingDuration)
    {
        // WaitForSeconds follows scaled time, so a time scale of 0 keeps the toast up.
        yield return new WaitForSeconds(toastLastingDuration);
        Debug.Log("[SimpleToast] Destroy : " + gameObject.name);
        Destroy(gameObject);
    }
}
