/*
 * Plays whole Turing games through the TuringGame helpers: four clients with the moderator
 * playing, five with a moderator who only leads, and eight split into three groups. The tests
 * follow the envelope pages, the guided setup messages, the per-player card counts under the fixed
 * seed, the controls only the master gets, the timer's confirm panel, hunches, and the suspicion
 * rank panel across a drop and rejoin. They end with the scoring text, the revealed roles, the
 * card gallery and the exit confirm. Trait cards are counted by the kind label at the end of each
 * card line.
 */
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;
using static Tests.Turing.TuringGame;

namespace Tests.Turing
{
    public class TuringTests
    {
        /// <summary>
        /// Counts trait card lines that end with the AI-kind label.
        /// </summary>
        private static int AiCards(string show) => Regex.Matches(show, @"TraitCard\(Clone\) "".*\| AI kenmerk""").Count;

        /// <summary>
        /// Counts trait card lines that end with the human-kind label.
        /// </summary>
        private static int HumanCards(string show) => Regex.Matches(show, @"TraitCard\(Clone\) "".*\| Menselijk kenmerk""").Count;

        /// <summary>
        /// With Multiline, ^ and $ match each line, so this counts reveal lines of the form "Row …:
        /// role" that end in the given role.
        /// </summary>
        private static int Revealed(string show, string role) => Regex.Matches(show, $@"^Row .*: {role}$", RegexOptions.Multiline).Count;

        [Fact]
        public void ModeratorPlayingGameRunsToTheRevealAndBackToTheLobby()
        {
            var game = new TuringGame(4, true);
            // Ninety-five seconds was 1:35 in the lobby tests, and 75 seconds likewise reads 1:15.
            // Start then slides the time to 60, so every client's timer shows 01:00.
            game.Run("slide RoundTimeSlider 75");
            Assert.Contains("RoundTime: \"1:15\"", game.Show(1));
            game.Start();
            Assert.All(game.Clients, c => Assert.Contains("Timer: \"01:00\"", game.Show(c)));

            // The envelope: its pages, then "Close" takes it away and the handout starts.
            game.Run("click EnvelopeButton");
            string letter = game.Show(1);
            // The envelope has three pages, and the first page offers no previous button.
            Assert.Contains("Page1: \"Intro page 1 of 3\"", letter);
            Assert.DoesNotContain("PrevButton", letter);
            game.Run("click NextButton\nclick NextButton");
            letter = game.Show(1);
            Assert.Contains("Page3: \"Intro page 3 of 3\"", letter);
            Assert.Contains("[button] CloseButton \"Close\"", letter);
            Assert.DoesNotContain("NextButton", letter);
            // On the last page, Close replaces Next; closing removes the envelope and shows client
            // 1's own background card.
            game.Run("click Close\nwait 0.2");
            string handout = game.Show(1);
            Assert.DoesNotContain("Envelope", handout);
            Assert.Contains($"[clickable] BackgroundCard(Clone) \"{game.Title(1)} | {game.Title(1)} text", handout);
            // The other clients go through the same envelope steps through the helper.
            game.OpenEnvelopes(game.Clients.Skip(1));

            // Guided setup: only the master ends the introductions; a trait card then each card.
            game.Run(Each(game.Players, "click OkButton") + "\nwait 0.2");
            // After the background card, only the master can end the introductions; client 2 sees
            // the panel without that button.
            Assert.DoesNotContain("IntroNextButton", game.Show(2));
            Assert.Contains("BackgroundIntroductionPanel", game.Show(2));
            game.Run("@1 click IntroNextButton\nwait 0.2");
            Assert.Contains("Je hebt je eerste kenmerk ontvangen.", game.Show(2));
            game.ConfirmCards();
            foreach (int c in game.Players)
            {
                string chat = game.Show(c);
                // After setup, each player holds one background card, one trait card of each kind
                // and three question cards. No role is shown yet, and all four players are in
                // group 1.
                Assert.Equal(1, Count(chat, "[clickable] BackgroundCard(Clone)"));
                Assert.Equal((1, 1), (AiCards(chat), HumanCards(chat)));
                Assert.Equal(3, Count(chat, "[clickable] QuestionCard(Clone)"));
                Assert.DoesNotContain("Your role", chat);
                Assert.Contains("Label: \"Groep 1\"", chat);
                Assert.Equal(4, Count(chat, "PlayerRow(Clone)"));
            }
            // Only the master has the control that starts the timer.
            Assert.Contains("[button] StartPauseTimerButton", game.Show(1));
            Assert.DoesNotContain("StartPauseTimerButton", game.Show(2));

            // Tutorial review: the arrows go back through earlier messages and stop at the newest.
            game.Run("@2 click PrevTutorialButton\n@2 click PrevTutorialButton");
            // Two steps back reach an earlier message. One step forward shows the newer
            // hiding-cards message with its arrow, and the forward button is gone at the newest
            // message.
            string review = game.Show(2);
            Assert.Contains("Dit is je laatste vraag", review);
            Assert.Contains("[button] NextTutorialButton", review);
            game.Run("@2 click NextTutorialButton");
            review = game.Show(2);
            Assert.Contains("Om snel al je kaarten te verbergen", review);
            Assert.Contains("HideCardsTutorialArrow", review);
            Assert.DoesNotContain("NextTutorialButton", review);

            // Inspecting another player's background card, hiding one's own cards.
            game.Run($"@2 click OkButton\n@2 click {game.Title(3)}");
            // Clicking another player's title shows that player's background card with a black
            // overlay, and a second click closes it. HideCardsButton toggles the hidden notice on
            // and off.
            Assert.Contains($"\"{game.Title(3)} | 0 | {game.Title(3)} | {game.Title(3)} text", game.Show(2));
            Assert.Contains("BlackPanel", game.Show(2));
            game.Run($"@2 click {game.Title(3)}\n@2 click HideCardsButton");
            Assert.DoesNotContain("BlackPanel", game.Show(2));
            Assert.Contains("Your cards are hidden", game.Show(2));
            game.Run("@2 click HideCardsButton");
            Assert.DoesNotContain("Your cards are hidden", game.Show(2));

            // First chat: the host's timer runs; "No" keeps it running, "Yes" stops the round.
            game.Run("@1 click OkButton\n@1 click StartPauseTimerButton\nwait 2\n@1 click StopTimerButton");
            Assert.Contains("Ben je zeker dat je de ronde wilt stoppen?", game.Show(1));
            // After the timer runs and the stop is asked for, the confirm panel appears. Client
            // 3's timer keeps counting while the panel is open and keeps running after "No".
            Assert.Contains("Timer: \"00:57\"", game.Show(3));
            game.Run("@1 click No\nwait 1");
            Assert.DoesNotContain("ConfirmPanel", game.Show(1));
            Assert.Contains("Timer: \"00:56\"", game.Show(3));
            game.Run("@1 click StopTimerButton\n@1 click Yes\nwait 0.5");

            // Hunches: lock-in is refused before a hunch is given.
            Assert.All(game.Players, c => Assert.Contains("[button] LockInButton", game.Show(c)));
            // Lock-in before a hunch has no effect, and the button stays.
            game.Run("@1 click LockInButton");
            Assert.Contains("[button] LockInButton", game.Show(1));
            // With c % 4 + 1, each player hunches the next one, and player 4 hunches player 1.
            game.Hunches(c => c % 4 + 1);

            // Second setup: the third trait card decides every role, one AI among four.
            Assert.All(game.Players, c => Assert.Contains("Dit is jouw derde kenmerk.", game.Show(c)));
            // The third card settles the roles: exactly one player is the AI, a player is the AI
            // when holding at least two AI cards, and the AI now holds three trait cards.
            int ai = game.Players.Single(c => game.Role(c) == "AI");
            Assert.All(game.Players, c => Assert.Equal(AiCards(game.Show(c)) >= 2 ? "AI" : "Human", game.Role(c)));
            Assert.Equal(3, AiCards(game.Show(ai)) + HumanCards(game.Show(ai)));
            game.Run(Each(game.Players, "click OkButton") + "\nwait 0.5");
            // After confirming, the master sees that the groups have changed.
            Assert.Contains("De groepen zijn gewijzigd.", game.Show(1));
            game.Chat();
            Assert.Contains("Plaats drie verdenkingen", game.Show(2));

            // Suspicions through the rank panel: a used rank shows as used, lock-in waits for all three.
            int human = game.Players.First(c => c != ai);
            int other = game.Players.First(c => c != ai && c != human);
            // Clicking a title opens the rank panel with every rank free; once rank 3 is given,
            // the panel for the next player marks it used.
            game.Run($"@{human} click {game.Title(ai)}");
            Assert.Contains("Rank panel: 1:free 2:free 3:free", game.Show(human));
            game.Run($"@{human} click Rank3Button\n@{human} click {game.Title(other)}");
            Assert.Contains("Rank panel: 1:free 2:free 3:used", game.Show(human));
            game.Run($"@{human} click Rank1Button\n@{human} click LockInButton");
            // With only two of the three ranks given, lock-in is refused and the button remains.
            Assert.Contains("[button] LockInButton", game.Show(human));
            // Moving the AI from rank 3 to rank 2 frees rank 3 on every copy, so a rejoin gives it back free.
            int mover = game.Players.Last(c => c != ai && c != 1);
            game.Run($"@{mover} click {game.Title(ai)}\n@{mover} click Rank3Button\n@{mover} click {game.Title(ai)}\n@{mover} click Rank2Button\nwait 0.5\n@{mover} drop\nwait 1.5\n@{mover} rejoin\nwait 3\n@{mover} click {game.Title(ai)}");
            // After the rank is moved from 3 to 2, a drop and a rejoin, the panel shows 2 as given
            // by this player and 3 as free again.
            Assert.Contains("Rank panel: 1:free 2:given here 3:free", game.Show(mover));
            game.Run($"@{mover} click {game.Title(ai)}");
            // Each player ranks the others with the AI first, so every human gives the AI rank 3.
            game.Suspicions(c => game.Players.Where(p => p != c).OrderBy(p => p == ai ? 0 : 1).ToArray());

            // Scoring: the AI has the most suspicion, so the humans win; every role is revealed.
            game.Run("wait 0.5");
            // The scoring text appears within half a second, and the result follows after three
            // more seconds.
            Assert.Contains("Berekenen van de punten.", game.Show(2));
            game.Run("wait 3");
            foreach (int c in game.Players)
            {
                string end = game.Show(c);
                Assert.Contains("De mensen hebben de bot ontmaskerd! De mensen winnen.", end);
                Assert.Equal(1, Revealed(end, "AI"));
                Assert.Equal(3, Revealed(end, "Human"));
                Assert.Contains($"as {game.Title(ai)}: AI", end);
                // The first player row on the end screen is the AI's.
                Assert.Equal(game.Title(ai), Regex.Match(end, @"PlayerRow\(Clone\) ""(.+?) \|").Groups[1].Value);
                Assert.Contains("[button] ExitButton", end);
            }

            // The debug card gallery shows every card once.
            game.Run("@2 click DebugCardGalleryButton\nwait 0.1");
            string gallery = game.Show(2);
            // The gallery is checked with one card of each kind, named by its number.
            Assert.Contains("[clickable] TraitCard(Clone) \"AI trait 9 | AI trait 9 text | AI kenmerk\"", gallery);
            Assert.Contains("[clickable] TraitCard(Clone) \"Human trait 15 | Human trait 15 text | Menselijk kenmerk\"", gallery);
            Assert.Contains("[clickable] QuestionCard(Clone) \"Question 48 | Question 48 text\"", gallery);
            Assert.Contains("[clickable] BackgroundCard(Clone) \"Background 8 | Background 8 text", gallery);

            // Back to the lobby, after the confirm panel.
            game.Run("@3 click ExitButton");
            // Exit asks for confirmation; "No" closes the question, and a second exit with "Yes"
            // returns client 3 to the lobby.
            Assert.Contains("Question: \"Terug naar de lobby?\"", game.Show(3));
            game.Run("@3 click NoButton\n@3 click ExitButton\n@3 click YesButton\nwait 1");
            Assert.Contains("scene Lobby", game.Show(3));
        }

        [Fact]
        public void ModeratorWhoDoesNotPlayLeadsTheGameAndTheAiWinsWhenAHumanIsMostSuspected()
        {
            var game = new TuringGame(5, false);
            game.Start("toggle ModeratorPlaysToggle off");
            string master = game.Show(1);
            // When the moderator does not play, the master lists the four players and has no row
            // of its own.
            Assert.Equal(4, Count(master, "PlayerRow(Clone)"));
            Assert.DoesNotContain("(you)", master);

            game.OpenEnvelopes(game.Clients);
            master = game.Show(1);
            // The master also opens the envelope but receives no background card, and only the
            // master can end the introductions.
            Assert.Contains("[button] IntroNextButton", master);
            Assert.DoesNotContain("BackgroundCard(Clone)", master);
            game.Setup();
            Assert.Contains("Druk vervolgens op de play knop", game.Show(1));
            game.Chat();
            // The master takes part in no hunches, so it gets no lock-in button.
            Assert.DoesNotContain("LockInButton", game.Show(1));

            // With c % 4 + 2, players 2 to 5 hunch 4, 5, 2 and 3, so no player hunches itself.
            game.Hunches(c => c % 4 + 2);
            int ai = game.Players.Single(c => game.Role(c) == "AI");
            int[] humans = game.Players.Where(c => c != ai).ToArray();
            Assert.Contains("Start de timer wanneer alle spelers gereed zijn.", game.Show(1));
            game.Run(Each(game.Players, "click OkButton") + "\nwait 0.5");
            game.Chat();
            // The first human gets rank 3 from every other player, the AI only rank 1.
            game.Suspicions(c => humans.Append(ai).Where(p => p != c).Take(3).ToArray());
            game.Run("wait 4");
            // The result and the roles are checked on every client, including the master who only
            // leads.
            foreach (int c in game.Clients)
            {
                string end = game.Show(c);
                Assert.Contains("De bot is ongedetecteerd gebleven. De AI wint.", end);
                Assert.Contains($"as {game.Title(ai)}: AI", end);
                Assert.Equal(3, Revealed(end, "Human"));
            }
            // The master's log must hold no exception after the full game.
            Assert.DoesNotContain("Exception", game.Run("@1 log"));

            // The master that only moderates waits for the players alone to be back.
            game.Run("@3 drop\nwait 1.5");
            // A dropped player still makes the leading master wait on the reconnect panel, and the
            // rejoin clears it.
            Assert.Contains("ReconnectPanel", game.Show(1));
            game.Run("@3 rejoin\nwait 3");
            Assert.DoesNotContain("ReconnectPanel", game.Show(1));
        }

        [Fact]
        public void EightPlayersGetTraitCardsInDeckOrderRolesFromTheirCardsAndThreeGroups()
        {
            var game = new TuringGame(8, true);
            // The player slider is set to 8, the size these eight clients need.
            game.Start("slide PlayersSlider 8");
            game.OpenEnvelopes(game.Clients);
            game.Setup();

            // Two cards each, unbalanced: a pair of one kind already gives the role.
            foreach (int c in game.Players)
            {
                string chat = game.Show(c);
                Assert.Equal(2, AiCards(chat) + HumanCards(chat));
                // With two cards each, two cards of one kind give that role, while one of each
                // leaves the role empty.
                Assert.Equal(AiCards(chat) == 2 ? "AI" : HumanCards(chat) == 2 ? "Human" : "", game.Role(c));
            }
            // Splitting client 1's view on each group label and dropping the text before the first
            // label leaves one chunk per group, with sizes 2, 3 and 3.
            string[] groups = game.Show(1).Split("Groep ").Skip(1).ToArray();
            Assert.Equal(new[] { 2, 3, 3 }, groups.Select(g => Count(g, "PlayerRow(Clone)")).OrderBy(n => n));

            // After the third card the deck is dealt out: 9 AI and 15 human cards, roles by majority.
            game.Chat();
            game.Hunches(c => c % 8 + 1);
            // After the third card, the 24 trait cards of eight players are 9 AI and 15 human, and
            // each role follows the majority of three.
            Assert.Equal(9, game.Players.Sum(c => AiCards(game.Show(c))));
            Assert.Equal(15, game.Players.Sum(c => HumanCards(game.Show(c))));
            Assert.All(game.Players, c => Assert.Equal(AiCards(game.Show(c)) >= 2 ? "AI" : "Human", game.Role(c)));
        }
    }
}
