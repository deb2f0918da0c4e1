/*
 * Copies the room name field's text onto the scene's Lobby, found at Start, each time the change
 * handler runs.
 */
using UnityEngine;
using TMPro;

namespace AlvoVio
{
public class AIGameRoomOptions : MonoBehaviour
{
    [SerializeField]
    private TMP_InputField _roomNameField;
    private Lobby _lobby;

    private void Start()
    {
        _lobby = FindObjectOfType<Lobby>();
    }

    public void OnRoomnameChanged()
    {
        _lobby.RoomName = _roomNameField.text;
    }
}
}
