using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using TMPro;

namespace AlvoVio
{
/// <summary>
/// A question with a confirm and a deny button; each call adds a listener to its button.
/// </summary>
public class ConfirmPanelUI : MonoBehaviour
{
    [SerializeField]
    private TMP_Text _text;
    [SerializeField]
    private Button _confirmButton;
    [SerializeField]
    private Button _denyButton;

    public void SetText(string text)
    {
        _text.text = text;
    }

    public void SetOnConfirmEvent(UnityAction onConfirm)
    {
        _confirmButton.onClick.AddListener(onConfirm);
    }

    public void SetOnDenyEvent(UnityAction onDeny)
    {
        _denyButton.onClick.AddListener(onDeny);
    }
}
}
