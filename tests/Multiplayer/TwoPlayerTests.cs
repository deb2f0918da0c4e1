/*
 * Plays the ixletra level with two clients. A shared script prefix creates the room, joins it,
 * readies both clients, outlasts the countdown, lets client 1 pick the first level, and has both
 * close the intro and start. With the seed fixed, the tests click named cards, lock in, and
 * compare the robot's cell, facing, coins and battery across clients. They then check that a poke
 * and a gesture reach the other client, and that a dropped client rejoins with the same hand and
 * robot.
 */
using System.Linq;
using System.Text.RegularExpressions;
using Host;
using Xunit;

namespace Tests.Multiplayer
{
    public class TwoPlayerTests
    {
        private const string ToLevel = "type RoomNameField R\nclick Create room\nwait 1\n@2 click R\nwait 1\n@1 click ReadyButton\n@2 click ReadyButton\nwait 7\n"
            + "@1 click Level1_1\nwait 1\n@1 click CloseButton\n@2 click CloseButton\n@1 click StartButton\n@2 click StartButton\nwait 1";

        /// <summary>
        /// Returns the first "robot: cell (x,y) facing Dir" text, matching single-digit coordinates
        /// only, or an empty string when no such line is found.
        /// </summary>
        private static string Robot(string show) => Regex.Match(show, @"robot: cell \(\d,\d\) facing \w+").Value;

        /// <summary>
        /// Collects each card name after "[clickable] Card ", sorts the names and joins them, so
        /// two hands compare equal whatever their order on screen.
        /// </summary>
        private static string Hand(string show) => string.Join(" ", Regex.Matches(show, @"\[clickable\] Card (\S+)").Select(m => m.Groups[1].Value).OrderBy(card => card));

        [Fact]
        public void BothPlayCardsTheMasterRunsTheRobotAndPokesArrive()
        {
            var session = new Session("ixletra", new[] { "Ann", "Bob" }, seed: 1234);
            session.RunAll(ToLevel + "\n@1 click Card F3\nwait 1\n@2 click Card F2\nwait 1\n@1 click Card R\nwait 1\n@2 click Card F1\nwait 1\n@1 click Card F3\n"
                + "@1 click LockInButton\n@2 click LockInButton\nwait 20");
            // After both clients lock in, twenty seconds let the played cards run, and both
            // clients must then show the same robot line.
            Assert.Contains("robot: cell (4,2) facing East | coins 1/2 | battery 10/11", session.Show(1));
            Assert.Equal(Robot(session.Show(1)), Robot(session.Show(2)));

            // Client 2 pokes through its chat menu and client 1 shows the poke text; client 1's
            // stop gesture in turn reaches client 2 as a text.
            session.RunAll("@2 click ChatMenuButton#2\n@2 click PokeButton\nwait 0.2");
            Assert.Contains("Text: \"Deze speler wil dat je een kaart legt.\"", session.Show(1));
            session.RunAll("@1 click StopGestureButton\nwait 0.2");
            Assert.Contains("Text: \"asks everyone to lock in\"", session.Show(2));
        }

        [Fact]
        public void ADroppedPlayerRejoinsWithItsHandThePlayedRowAndTheRobot()
        {
            var session = new Session("ixletra", new[] { "Ann", "Bob" }, seed: 1234);
            session.RunAll(ToLevel + "\n@1 click Card F3\nwait 1\n@2 click Card F2\nwait 1\n@1 click Card R\nwait 1\n@2 click Card F1\nwait 1\n@1 click Card F3\n"
                + "@1 click LockInButton\n@2 click LockInButton\nwait 20\n@2 click Card F3\nwait 1");
            string bobBefore = session.Show(2);
            // While client 2 is gone, client 1 shows the reconnect panel, and the dropped client
            // is back in the lobby.
            session.RunAll("@2 drop\nwait 1.5");
            Assert.Contains("ReconnectPanel\n      Text: \"Waiting for players to reconnect\"", session.Show(1));
            Assert.Contains("scene Lobby", session.Show(2));

            session.RunAll("@2 rejoin\nwait 3");
            string bob = session.Show(2);
            Assert.Contains("scene Level1_1", bob);
            Assert.Equal(Hand(bobBefore), Hand(bob));
            Assert.Equal(Robot(bobBefore), Robot(bob));
            // The card that client 2 played just before dropping comes back as one face-down entry
            // in the played row.
            Assert.Contains("PlayedRow\n      [clickable] Played ?\n    Hand", bob);
            Assert.DoesNotContain("ReconnectPanel", session.Show(1));
        }
    }
}
