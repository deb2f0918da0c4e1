/*
 * Holds one entry in a room list: setters fill the name and player count labels, and click
 * handlers are added to its button, with null handlers ignored.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using UnityEngine.Events;
namespace AlvoVio
{
public class RoomListing : MonoBehaviour
{
    [SerializeField]
    private TMP_Text _nameField;
    [SerializeField]
    private TMP_Text _playercountField;
    [SerializeField]
    private Button _button;

    public void SetNameField(string text)
    {
        _nameField.text = text;
    }

    public void SetPlayercountField(string text)
    {
        _playercountField.text = text;
    }

    public void AddButtonListener(UnityAction func)
    {
        if (func == null)
            return;
        
        _button.onClick.AddListener(func);
    }
}
}
