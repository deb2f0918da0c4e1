/*
 * Binds the Turing room setup controls to the scene's Lobby: the room name, a round time slider
 * shown as minutes and seconds, a player count slider bounded by the Lobby's Turing limits, and a
 * moderator toggle. Each control pushes its value into the Lobby from its change handler. Start
 * looks up the Lobby, shows the sliders' first values and stores the first round time.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;

namespace AlvoVio
{
public class TuringRoomOptions : MonoBehaviour
{
    [SerializeField]
    private TMP_InputField _roomNameField;
    [SerializeField]
    private TMP_Text _roundTimeField;
    [SerializeField]
    private Slider _roundTimeSlider;
    [SerializeField]
    private TMP_Text _amounfOfPlayersField;
    [SerializeField]
    private Slider _amounfOfPlayersSlider;
    [SerializeField]
    private Toggle _moderatorToggle;

    private Lobby _lobby;

    void Start()
    {
        _lobby = FindObjectOfType<Lobby>();

        _amounfOfPlayersField.text = ((int)_amounfOfPlayersSlider.value).ToString();
        _amounfOfPlayersSlider.minValue = _lobby.TuringMinPlayers;
        _amounfOfPlayersSlider.maxValue = _lobby.TuringMaxPlayers;

        int totalSeconds = (int)_roundTimeSlider.value;

        // The round time slider is in seconds; e.g. 135 gives 2 minutes and 15 seconds, shown as
        // "2:15" with the seconds padded to two digits.
        int minutes = Mathf.FloorToInt(totalSeconds / 60f);
        int seconds = Mathf.FloorToInt(totalSeconds%60);
        _roundTimeField.text = minutes.ToString("0") + ":" + seconds.ToString("00");

        _lobby.RoundTime = totalSeconds;
    }

    public void OnRoomnameChanged()
    {
        _lobby.RoomName = _roomNameField.text;
    }

    public void OnRoundTimeChanged()
    {
        int totalSeconds = (int)_roundTimeSlider.value;

        int minutes = Mathf.FloorToInt(totalSeconds / 60f);
        int seconds = Mathf.FloorToInt(totalSeconds%60);
        _roundTimeField.text = minutes.ToString("0") + ":" + seconds.ToString("00");

        _lobby.RoundTime = totalSeconds;
    }

    public void OnAmounfOfPlayersChanged()
    {
        _amounfOfPlayersField.text = ((int)_amounfOfPlayersSlider.value).ToString();
        _lobby.PlayerAmount = ((int)_amounfOfPlayersSlider.value);
    }

    public void OnModeratorToggleChange()
    {
        _lobby.ModeratorIsPlaying = _moderatorToggle.isOn;
    }


}
}
