/*
 * Drives the lobby through scripted sessions of the start program: a room is created and listed,
 * joined, readied into a countdown that leads to level selection, shaped by the Turing options,
 * and left again. Each test builds a Session from a game name and one display name per client. It
 * feeds RunAll newline-separated commands, where "@n" picks the client and "wait" advances time in
 * seconds, then checks the text that Show returns for one client. Commands without a prefix are
 * the ones client 1 issues here, and client 1 creates each room.
 */
using Host;
using Xunit;

namespace Tests.Lobby
{
    public class LobbyTests
    {
        [Fact]
        public void RoomIsListedJoinedAndReadyStartsTheCountdown()
        {
            var session = new Session("ixletra", new[] { "Ann", "Bob" });
            // Before any room exists, client 2's lobby shows the empty-list placeholder.
            Assert.Contains("NoRoomsText: \"No rooms yet\"", session.Show(2));

            session.RunAll("type RoomNameField Kamer1\nclick Create room\nwait 1");
            string lobby = session.Show(2);
            // The listing reads the room name and "1 / 4", meaning one player out of a capacity of
            // four.
            Assert.Contains("[button] RoomListing(Clone) \"Kamer1 | 1 / 4\"", lobby);
            Assert.DoesNotContain("No rooms yet", lobby);

            // Client 2 joins by clicking the listing through its room name, and both clients then
            // show the same waiting room.
            session.RunAll("@2 click Kamer1\nwait 1");
            foreach (int client in new[] { 1, 2 })
            {
                string room = session.Show(client);
                Assert.Contains("scene WaitingRoom", room);
                Assert.Contains("Name: \"Ann\"", room);
                Assert.Contains("Name: \"Bob\"", room);
                Assert.Contains("Header: \"Kamer: Kamer1\"", room);
            }

            // A single ready click from client 2 already starts the countdown that client 1 sees,
            // and client 2's ready button changes its label.
            session.RunAll("@2 click ReadyButton\nwait 0.5");
            string ready = session.Show(1);
            Assert.Contains("Name: \"Bob\"\n      Ready: \"ready\"", ready);
            Assert.Contains("Timer: \"Start in: 00:04\"", ready);
            Assert.Contains("[button] ReadyButton \"Niet gereed\"", session.Show(2));

            // The 5.5 seconds outlast the countdown that read 00:04, so both clients reach level
            // selection.
            session.RunAll("wait 5.5");
            Assert.Contains("scene LevelSelect", session.Show(1));
            Assert.Contains("scene LevelSelect", session.Show(2));
        }

        [Fact]
        public void TuringOptionsMakeTheRoomTheWaitingRoomReads()
        {
            var session = new Session("turing", new[] { "Mod" });
            session.RunAll("slide RoundTimeSlider 95\nslide PlayersSlider 12\ntoggle ModeratorPlaysToggle off\ntype RoomNameField Quiz");
            string options = session.Show(1);
            // Ninety-five seconds shows as 1:35, while the player slider set to 12 reads 8.
            Assert.Contains("RoundTime: \"1:35\"", options);
            Assert.Contains("Players: \"8\"", options);

            session.RunAll("click Create room\nwait 1");
            string room = session.Show(1);
            // With the moderator not playing, the creator gets a force-start button instead of a
            // ready button and is not counted, so the room shows 0 / 8.
            Assert.Contains("[button] ForceStartButton \"Force start\"", room);
            Assert.DoesNotContain("ReadyButton", room);
            Assert.Contains("PlayerCount: \"0 / 8\"", room);

            session.RunAll("click ForceStartButton\nwait 1");
            // Force start moves the lone moderator into the game scene even though the room has no
            // players.
            Assert.Contains("scene GameScene_Turing", session.Show(1));
        }

        [Fact]
        public void AModeratorGetsNoReadyButtonAndTooFewPlayersDoNotStart()
        {
            var session = new Session("turing", new[] { "Mod", "Ann", "Bob", "Cas", "Dee" });
            session.RunAll("toggle ModeratorPlaysToggle off\ntype RoomNameField Quiz\nclick Create room\nwait 1\n@2 click Quiz\n@3 click Quiz\n@4 click Quiz\n@5 click Quiz\nwait 1");
            string room = session.Show(1);
            Assert.Contains("[button] ForceStartButton", room);
            Assert.DoesNotContain("ReadyButton", room);

            // Three of four ready, then the fourth leaves: all left are ready, but four are needed.
            session.RunAll("@2 click ReadyButton\n@3 click ReadyButton\n@4 click ReadyButton\nwait 1\n@5 click LeaveButton\nwait 7");
            room = session.Show(1);
            // Seven seconds is longer than the countdown seen above, yet the room stays in the
            // waiting scene and counts only the three who remain.
            Assert.Contains("scene WaitingRoom", room);
            Assert.Contains("PlayerCount: \"3 / 4\"", room);
        }

        [Fact]
        public void LeavingTheWaitingRoomGoesBackToTheLobby()
        {
            var session = new Session("ixletra", new[] { "Ann", "Bob" });
            session.RunAll("type RoomNameField Kamer1\nclick Create room\nwait 1\n@2 click Kamer1\nwait 1\n@2 click LeaveButton\nwait 1");
            string lobby = session.Show(2);
            // The client that left is back in the lobby, the listing has returned to one of four,
            // and client 1's room no longer names it.
            Assert.Contains("scene Lobby", lobby);
            Assert.Contains("[button] CreateRoomButton \"Create room\"", lobby);
            Assert.Contains("RoomListing(Clone) \"Kamer1 | 1 / 4\"", lobby);
            string room = session.Show(1);
            Assert.Contains("Name: \"Ann\"", room);
            Assert.DoesNotContain("Bob", room);
        }
    }
}
