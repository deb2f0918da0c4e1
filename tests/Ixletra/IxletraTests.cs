/*
 * Plays Ixletra levels through scripted Host sessions and checks the text views from Show. It
 * covers the lobby, winning and losing Level1_1, pause, tutorial and camera, the lock-in rule,
 * per-round battery and coins, and a two-player game. ToLevel stops on Level1_1 before it starts,
 * and Begin also presses StartButton and CloseButton. Each test appends clicks, keys and waits,
 * then reads one player's view.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using Host;
using Xunit;

namespace Tests.Ixletra
{
    public class IxletraTests
    {
        /// <summary>
        /// This stops before StartButton, while the timer still shows as paused.
        /// </summary>
        private const string ToLevel = "type RoomNameField R\nclick Create room\nwait 1\nclick ReadyButton\nwait 7\nclick Level1_1\nwait 1";
        private const string Begin = ToLevel + "\nclick StartButton\nclick CloseButton";

        /// <summary>
        /// Runs the script on the given session and returns that session, so further steps act on
        /// the same game.
        /// </summary>
        private static Session Play(Session session, string script)
        {
            session.RunAll(script);
            return session;
        }

        private static Session One(string script) => Play(new Session("ixletra", new[] { "Ann" }), script);

        /// <summary>
        /// Collects the code after "[clickable] Card " for each hand card. Deck entries ("Deck F3")
        /// and played entries ("Played F3") do not match, so only the hand is returned.
        /// </summary>
        private static string[] Hand(string show) => Regex.Matches(show, @"\[clickable\] Card (\S+)").Select(m => m.Groups[1].Value).ToArray();

        [Fact]
        public void LobbyWaitingRoomAndLevelSelect()
        {
            Session session = One("type RoomNameField R\nclick Create room\nwait 1");
            Assert.Contains("scene WaitingRoom", session.Show(1));
            Play(session, "click ReadyButton\nwait 7");
            string select = session.Show(1);
            Assert.Contains("scene LevelSelect", select);
            Assert.Contains("HostPanel\n    Header: \"Choose a level\"\n    [button] Level1_1", select);
            // The host sees the level list, not the panel shown to players waiting for the host.
            Assert.DoesNotContain("WaitForHostPanel", select);
            Play(session, "click Level1_1\nwait 1");
            Assert.Contains("scene Level1_1", session.Show(1));
        }

        [Fact]
        public void LevelWon()
        {
            Session session = One(ToLevel);
            string start = session.Show(1);
            // Before StartButton the round timer is paused at 1:00, and the round shows five cards
            // to play.
            Assert.Contains("robot: cell (0,4) facing North | coins 0/2 | battery 11/11 | timer 1:00 (paused) | state PlayCardsPhase | played 0/5", start);
            Assert.Contains("[clickable] Deck F3\n          Amount: \"x3\"", start);
            Assert.Equal(11, Hand(start).Length);
            Play(session, "click StartButton\nclick CloseButton\nclick Card F3\nclick Card R\nclick Card F3\nclick Card L\nclick Card F3\nclick LockInButton\nwait 4");
            Assert.Contains("robot: cell (0,2) facing North | coins 1/2", session.Show(1));
            Play(session, "wait 20");
            string won = session.Show(1);
            Assert.Contains("robot: cell (3,0) facing North | coins 2/2 | battery 11/11", won);
            Assert.Contains("state Win", won);
            Assert.Contains("fog cleared 3/4", won);
            Assert.Contains("[clickable] Played F3\n      [clickable] Played R\n      [clickable] Played F3\n      [clickable] Played L\n      [clickable] Played F3", won);
            Assert.Contains("WinScreen\n      HostText: \"Level complete! Pick what comes next.\"\n      [button] LevelSelectButton", won);
            // This level's win screen offers only the level select, with no next-level button.
            Assert.DoesNotContain("NextLevelButton", won);
            // Leaving needs ConfirmButton before the level select scene loads.
            Play(session, "click LevelSelectButton\nclick ConfirmButton\nwait 1");
            Assert.Contains("scene LevelSelect", session.Show(1));
        }

        [Fact]
        public void LevelLostToTheBatteryAndRetried()
        {
            // No cards are played for 400 seconds, and by then the battery is empty and the
            // game-over screen shows.
            Session session = One(Begin + "\nwait 400");
            string lost = session.Show(1);
            Assert.Contains("battery 0/11", lost);
            Assert.Contains("GameOverScreen\n      HostText: \"Game over: the battery is empty.\"", lost);
            // TryAgain with confirmation restores the start: full battery, no coins and a paused
            // 1:00 timer.
            Play(session, "click TryAgainButton\nclick ConfirmButton\nwait 1");
            string again = session.Show(1);
            Assert.Contains("robot: cell (0,4) facing North | coins 0/2 | battery 11/11 | timer 1:00 (paused) | state PlayCardsPhase", again);
            Assert.DoesNotContain("GameOverScreen", again);
        }

        [Fact]
        public void PauseTutorialAndCamera()
        {
            // The tutorial has three pages. After two NextMessageButton clicks the last page shows
            // and that button is gone.
            Session session = One(ToLevel + "\nkey F6\nclick CloseButton\nclick TutorialButton\nclick NextMessageButton\nclick NextMessageButton");
            string tutorial = session.Show(1);
            Assert.DoesNotContain("TutorialCanvas", tutorial);
            Assert.Contains("TutorialPanel\n      Page3:", tutorial);
            Assert.DoesNotContain("NextMessageButton", tutorial);
            Assert.Contains("timer 0:59 (paused)", tutorial);
            // One second passes before PauseButton. Five seconds paused then leave the timer at
            // 0:58, so the timer stops during pause.
            Play(session, "click ExitButton\nwait 1\nclick PauseButton\nwait 5");
            Assert.Contains("timer 0:58 (paused)", session.Show(1));
            // After resuming, one second of Horizontal axis moves the camera focus x by 0.1, and
            // the opposite axis below undoes it. The settings toggles turn shadows and birds off.
            Play(session, "click PauseButton\nclick SettingsButton\ntoggle ShadowsToggle\ntoggle AnimalsToggle\nclick ResumeButton\naxis Horizontal 1\nwheel 0.1\nwait 1");
            string after = session.Show(1);
            Assert.Contains("timer 0:57 |", after);
            Assert.Contains("camera: focus (4.1,-4.0) distance 7.1", after);
            Assert.Contains("shadows None | birds off", after);
            Assert.DoesNotContain("PausePanel", after);
            Play(session, "axis Horizontal -1\nwait 1");
            Assert.Contains("camera: focus (4.0,-4.0) distance 7.1 looks at (4.0,-4.0)", session.Show(1));
        }

        [Fact]
        public void LockInNeedsTheMinimumAndARunningRobotTakesNoCards()
        {
            // Two cards are fewer than the five needed, so locking in shows the label but leaves
            // the play phase unchanged.
            Session session = One(Begin + "\nclick Card F1\nclick Card F1\nclick LockInButton\nwait 3");
            string early = session.Show(1);
            Assert.Contains("state PlayCardsPhase | played 2/5", early);
            Assert.Contains("LockedIn\n            Text: \"locked in\"", early);
            // With five cards locked in the robot runs. The F3 clicked during the run is refused,
            // which leaves 11 − 5 = 6 cards and Lock in disabled.
            Play(session, "click LockInButton\nclick Card F2\nclick Card F2\nclick Card B1\nclick LockInButton\nwait 1\nclick Card F3\nwait 1");
            string running = session.Show(1);
            Assert.Contains("state ExecuteCardsPhase | played 5/5", running);
            Assert.Equal(6, Hand(running).Length);
            Assert.Contains("[button] LockInButton \"Lock in\" (disabled)", running);
        }

        [Fact]
        public void ARoundCostsOneBatteryAndACoinCountsOnce()
        {
            // One round costs one battery and leaves one of two coins counted. The hand is dealt
            // back up to 11, and night has advanced to 0.09.
            Session session = One(Begin + "\nclick Card F2\nclick Card B1\nclick Card F2\nclick Card U\nclick Card F1\nclick LockInButton\nwait 16");
            string next = session.Show(1);
            Assert.Contains("robot: cell (0,3) facing South | coins 1/2 | battery 10/11 | timer 0:2", next);
            Assert.Contains("state PlayCardsPhase | played 0/5", next);
            Assert.Contains("night 0.09", next);
            Assert.Equal(11, Hand(next).Length);
        }

        [Fact]
        public void TwoPlayersGetTheDeckSplitAndTheirOwnCardsBackInTheLevelThatResetsEachRound()
        {
            // A fixed seed keeps the two-player run repeatable.
            var session = new Session("ixletra", new[] { "Ann", "Bob" }, seed: 1234);
            // Lines starting with @1 go to Ann and lines starting with @2 go to Bob. Bob joins
            // room R before both press ready.
            Play(session, "type RoomNameField R\nclick Create room\nwait 1\n@2 click R\nwait 1\n@1 click ReadyButton\n@2 click ReadyButton\nwait 7");
            Assert.Contains("WaitForHostPanel\n    Header: \"Waiting for the host to choose a level\"", session.Show(2));
            Play(session, "@1 click Level4_1\nwait 1\n@1 click CloseButton\n@2 click CloseButton\nwait 1");
            string[] ann = Hand(session.Show(1)), bob = Hand(session.Show(2));
            // The eleven-card hand is split six to Ann and five to Bob.
            Assert.Equal(6, ann.Length);
            Assert.Equal(5, bob.Length);
            Play(session, "@1 click Card F3\n@1 click Card R\n@1 click Card U\nwait 1\n@2 click Card L\n@2 click Card F2\n@1 click LockInButton\n@2 click LockInButton\nwait 11");
            Assert.Contains("robot: cell (0,3) facing South | coins 1/2 | battery 10/11", session.Show(1));
            Play(session, "wait 2");
            // Two seconds later Level4_1 has put the robot back at its start and the coin count
            // back to 0, while the battery stays at 10/11.
            Assert.Contains("robot: cell (0,4) facing North | coins 0/2 | battery 10/11", session.Show(1));
            // Each player gets back the cards dealt at the start, compared without regard to
            // order.
            Assert.Equal(ann.OrderBy(c => c), Hand(session.Show(1)).OrderBy(c => c));
            Assert.Equal(bob.OrderBy(c => c), Hand(session.Show(2)).OrderBy(c => c));
        }
    }
}
