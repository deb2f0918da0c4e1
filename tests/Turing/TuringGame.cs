using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Host;

namespace Tests.Turing
{
    /// <summary>
    /// A Turing game played through the start program: client 1 creates the room and is the
    /// master; the players are every client, or every client but the master when the moderator
    /// does not play.
    /// </summary>
    internal sealed class TuringGame
    {
        public readonly Session Session;
        public readonly int[] Players;
        public readonly int[] Clients;

        public TuringGame(int clients, bool moderatorPlays)
        {
            Session = new Session("turing", Enumerable.Range(1, clients).Select(i => "P" + i).ToList(), seed: 1234);
            Clients = Enumerable.Range(1, clients).ToArray();
            Players = moderatorPlays ? Clients : Clients.Skip(1).ToArray();
        }

        public string Run(string script) => Session.RunAll(script);

        public string Show(int client) => Session.Show(client);

        public static string Each(IEnumerable<int> clients, string command) => string.Join("\n", clients.Select(c => $"@{c} {command}"));

        /// <summary>
        /// The lobby options (round time 60 s and what else is given), the room, the waiting room.
        /// </summary>
        public void Start(string options = "")
        {
            Run($"slide RoundTimeSlider 60\n{options}\ntype RoomNameField Game\nclick Create room\nwait 1");
            Run(Each(Clients.Skip(1), "click Game") + "\nwait 1");
            Run(Each(Players, "click ReadyButton") + "\nwait 2");
        }

        public void OpenEnvelopes(IEnumerable<int> clients)
        {
            Run(string.Join("\n", new[] { "EnvelopeButton", "NextButton", "NextButton", "Close" }.Select(b => Each(clients, "click " + b))) + "\nwait 0.5");
        }

        /// <summary>
        /// Every player reads the background card, the master ends the introductions, then every
        /// player confirms each card and the last message.
        /// </summary>
        public void Setup()
        {
            Run(Each(Players, "click OkButton") + "\nwait 0.2\n@1 click IntroNextButton\nwait 0.2");
            ConfirmCards();
        }

        public void ConfirmCards()
        {
            for (int i = 0; i < 6; i++)
            {
                Run(Each(Players, "click OkButton") + "\nwait 0.2");
            }
            Run("wait 0.5");
        }

        /// <summary>
        /// The master starts the round's timer and stops it through the confirm panel.
        /// </summary>
        public void Chat()
        {
            Run("@1 click OkButton\n@1 click StartPauseTimerButton\nwait 1\n@1 click StopTimerButton\n@1 click Yes\nwait 0.5");
        }

        public void Hunches(System.Func<int, int> target)
        {
            Run(string.Join("\n", Players.Select(c => $"@{c} click {Title(target(c))}\n@{c} click LockInButton")) + "\nwait 1");
        }

        /// <summary>
        /// Ranks 3, 2 and 1 from each player to the three players the function gives.
        /// </summary>
        public void Suspicions(System.Func<int, int[]> targets)
        {
            foreach (int c in Players)
            {
                int[] t = targets(c);
                Run($"@{c} click {Title(t[0])}\n@{c} click Rank3Button\n@{c} click {Title(t[1])}\n@{c} click Rank2Button\n@{c} click {Title(t[2])}\n@{c} click Rank1Button\n@{c} click LockInButton");
            }
        }

        public string Title(int client) => Regex.Match(Show(client), @"Row P\d+ \(you\) as (.+?):").Groups[1].Value;

        public string Role(int client) => Regex.Match(Show(client), @"Your role: (\w+)").Groups[1].Value;

        public static int Count(string text, string part) => Regex.Matches(text, Regex.Escape(part)).Count;
    }
}
