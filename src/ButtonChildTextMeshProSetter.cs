using TMPro;
using UnityEngine;

/// <summary>
/// Sits on a button whose first child holds its label.
/// </summary>
public class ButtonChildTextMeshProSetter : MonoBehaviour
{
    public void SetTextColorFirstChild(Color color)
    {
        transform.GetChild(0).GetComponent<TMP_Text>().color = color;
    }
}
