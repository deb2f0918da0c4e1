/*
 * Connects lobby screen controls to the Lobby found at Start. It shows or hides the Turing room
 * options when NetworkManager's GameScene contains "Turing", and the other room options otherwise.
 * It sends the create button to the Lobby and toggles the no-rooms message if one is assigned.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Photon.Realtime;
using Photon.Pun;
using ExitGames.Client.Photon;

namespace AlvoVio
{
public class LobbyUIManager : MonoBehaviour
{
    public AIGameRoomOptions VubAIRoomOptionsUI;
    public TuringRoomOptions TuringRoomOptionsUI;
    public TMP_Text ErrorMessage;
    [SerializeField]
    private TMP_Text _noRoomsText;

    private Lobby _lobby;

    void Start()
    {
        _lobby = FindObjectOfType<Lobby>();
    }

    public void SetRoomOptionsActive(bool active)
    {
        if(NetworkManager.Instance.GameScene.Contains("Turing"))
        {
            // The parent is toggled too, so the panel's container appears and disappears with it.
            TuringRoomOptionsUI.transform.parent.gameObject.SetActive(active);
            TuringRoomOptionsUI.gameObject.SetActive(active);
        }
        else
        {
            VubAIRoomOptionsUI.transform.parent.gameObject.SetActive(active);
            VubAIRoomOptionsUI.gameObject.SetActive(active);
        }
        
    }

    public void OnCreateRoomButton()
    {
        _lobby.CreateRoom();
    }

    public void SetNoRoomsTextActive(bool active)
    {
        if(_noRoomsText)
        {
            _noRoomsText.gameObject.SetActive(active);
        } 
    }
    
}
}
