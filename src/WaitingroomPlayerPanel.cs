/*
 * Shows one waiting room row: a player's nickname and a ready marker turned on or off.
 */
using UnityEngine;
using TMPro;

namespace AlvoVio
{
public class WaitingroomPlayerPanel : MonoBehaviour
{
    [SerializeField]
    private TMP_Text _nameField;
    [SerializeField]
    private GameObject _readyIndication;

    public void SetNameField(string text)
    {
        _nameField.text = text;
    }
    
    public void SetReady(bool ready)
    {
        _readyIndication.SetActive(ready);
    }
}
}
