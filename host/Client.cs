/*
 * Runs one player's game instance from typed text commands. The constructor points the engine at
 * this client's data path, a bounded log and the shared server, then registers the game's scenes
 * and loads scene 0. Step advances the engine, and Execute parses a command word and acts on the
 * live objects. Commands find their targets through TryFind, which walks only active objects and
 * matches by name first, then by shown text. Show renders the same active tree as indented text,
 * after the lines in StatusLines, which is static and therefore shared by every Client in one load
 * context.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using Photon.Pun;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.StandIn;
using UnityEngine.UI;

namespace Host
{
    /// <summary>
    /// One player's app, living in its own load context: the engine stand-in with the scenes, a
    /// network client of the shared server, and the typed commands that act on its screen.
    /// </summary>
    public class Client
    {
        public const string Help =
@"client N            address client N (from 1); '@N command' runs one command on client N
show                what the addressed client's screen holds now
click NAME          click a button, toggle, clickable object or GUI button (by name or label;
                    NAME#2 is the second of that name)
type NAME TEXT      type TEXT into an input field
slide NAME VALUE    move a slider
toggle NAME [on|off] flip (or set) a toggle
key KEYCODE         press a key for one frame (e.g. key F6, key Escape)
mouse BUTTON        press mouse button 0 (left), 1 (right) or 2 for one frame
wheel AMOUNT        turn the mouse wheel for one frame; axis NAME VALUE sets any axis
wait SECONDS        let every client run that many simulated seconds
drop / rejoin       cut the addressed client's connection / give it back
log                 the last lines the addressed client logged
quit";

        /// <summary>
        /// Lines a scene adds to 'show' (a level's robot, coins, battery and timer).
        /// </summary>
        public static readonly List<Func<string>> StatusLines = new List<Func<string>>();

        /// <summary>
        /// Holds the newest engine messages, at most 200, trimmed by the handler the constructor
        /// installs; the log command prints only the last 30.
        /// </summary>
        private readonly List<string> _log = new List<string>();

        public Client(object server, string game, string nickName, string dataPath, int? seed)
        {
            // With a seed, the Unity random sequence is reset to it, so two runs with the same
            // seed draw the same numbers.
            if (seed.HasValue)
            {
                UnityEngine.Random.InitState(seed.Value);
            }
            // These settings are made before Scenes.Register and LoadScene, so code run by the
            // first scene already sees this client's data path, log and server.
            Engine.DataPath = dataPath;
            Engine.Log = message =>
            {
                _log.Add(message);
                // Once the list passes 200 entries the oldest line is removed, which keeps the
                // count at 200.
                if (_log.Count > 200)
                {
                    _log.RemoveAt(0);
                }
            };
            // The server arrives as object and is cast here; a value of any other type throws
            // InvalidCastException.
            PhotonNetwork.StandInServer = (PhotonServer.Server)server;
            PhotonNetwork.NickName = nickName;
            Scenes.Register(game);
            SceneManager.LoadScene(0);
        }

        public void Step()
        {
            Engine.Step();
        }

        public string Execute(string command)
        {
            // Only the first word is split off, so the rest keeps its inner spaces and names or
            // typed text may contain them. A blank command leaves words empty, and words[0] then
            // throws.
            string[] words = command.Trim().Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
            string rest = words.Length > 1 ? words[1].Trim() : "";
            // The command word is matched case-insensitively; the rest is passed on as written.
            switch (words[0].ToLowerInvariant())
            {
                case "show":
                    return Show();
                case "click":
                    return Click(rest);
                case "type":
                    {
                        // The split is at the first space, so the field name has no spaces but the
                        // text may: "NameField hello world" gives ("NameField", "hello world").
                        // With no space the text is "".
                        var (name, text) = SplitLast(rest, false);
                        TMP_InputField field = Find(name).GetComponent<TMP_InputField>();
                        field.text = text;
                        // Assigning text does not raise onEndEdit, so it is invoked by hand with
                        // the same text, as when a user finishes editing.
                        field.onEndEdit.Invoke(text);
                        return $"typed \"{text}\" into {field.name}";
                    }
                case "slide":
                    {
                        // The split is at the last space, so slider names may contain spaces:
                        // "Volume Slider 0.5" gives ("Volume Slider", "0.5"). The reply reads the
                        // value back after the slider has clamped it to its range.
                        var (name, value) = SplitLast(rest, true);
                        Slider slider = Find(name).GetComponent<Slider>();
                        slider.value = float.Parse(value, CultureInfo.InvariantCulture);
                        return $"{slider.name} = {slider.value}";
                    }
                case "toggle":
                    {
                        string[] parts = rest.Split(' ');
                        string last = parts[parts.Length - 1].ToLowerInvariant();
                        // A final "on" or "off" sets the state and is removed from the name;
                        // otherwise the toggle flips. "Sound on" sets Sound on, and "Sound" flips
                        // it.
                        bool given = last == "on" || last == "off";
                        Toggle toggle = Find(given ? string.Join(" ", parts.Take(parts.Length - 1)) : rest).GetComponent<Toggle>();
                        toggle.isOn = given ? last == "on" : !toggle.isOn;
                        return $"{toggle.name} {(toggle.isOn ? "on" : "off")}";
                    }
                case "key":
                    // The key name is parsed ignoring case, so "escape" works; an unknown name
                    // throws ArgumentException.
                    Engine.PressKey((KeyCode)Enum.Parse(typeof(KeyCode), rest, true));
                    return "";
                case "mouse":
                    // The press always lands at the centre of the screen.
                    Engine.PressMouseButton(int.Parse(rest), new Vector2(Screen.width / 2f, Screen.height / 2f));
                    return "";
                case "wheel":
                    Engine.SetAxis("Mouse ScrollWheel", float.Parse(rest, CultureInfo.InvariantCulture));
                    return "";
                case "axis":
                    {
                        var (name, value) = SplitLast(rest, true);
                        Engine.SetAxis(name, float.Parse(value, CultureInfo.InvariantCulture));
                        return "";
                    }
                case "drop":
                    PhotonNetwork.StandInDrop();
                    return PhotonNetwork.NickName + " dropped";
                case "rejoin":
                    PhotonNetwork.StandInRestore();
                    return PhotonNetwork.NickName + " may reconnect";
                case "log":
                    // Math.Max keeps the skip count at zero when fewer than 30 lines exist: with
                    // 12 lines, all 12 are returned.
                    return string.Join("\n", _log.Skip(Math.Max(0, _log.Count - 30)));
                default:
                    throw new ArgumentException($"unknown command '{words[0]}' (type 'help')");
            }
        }

        /// <summary>
        /// lastWord picks the last space, otherwise the first is used; with no space the whole text
        /// is the first part and the second is "".
        /// </summary>
        private static (string, string) SplitLast(string text, bool lastWord)
        {
            int space = lastWord ? text.LastIndexOf(' ') : text.IndexOf(' ');
            return space < 0 ? (text, "") : (text.Substring(0, space), text.Substring(space + 1));
        }

        /// <summary>
        /// Object matches win over GUI buttons, which are checked only when TryFind finds nothing.
        /// A disabled Button is reported rather than throwing.
        /// </summary>
        private string Click(string name)
        {
            GameObject target = TryFind(name);
            if (target == null)
            {
                if (Engine.GuiButtonsDrawn.Contains(name))
                {
                    Engine.ClickGuiButton(name);
                    return $"clicked {name}";
                }
                throw new ArgumentException($"nothing named '{name}' on screen");
            }
            string clicked = $"clicked {target.name}";
            Button button = target.GetComponent<Button>();
            // This uses Unity's bool conversion, so a missing Button counts as false and the
            // toggle and pointer handlers are tried next.
            if (button)
            {
                if (!button.interactable)
                {
                    return $"{target.name} is not interactable";
                }
                button.onClick.Invoke();
                return clicked;
            }
            Toggle toggle = target.GetComponent<Toggle>();
            if (toggle)
            {
                toggle.isOn = !toggle.isOn;
                return $"{target.name} {(toggle.isOn ? "on" : "off")}";
            }
            // Other objects get pointer-down and then pointer-click with a fresh event on the
            // current EventSystem. An object with neither handler is still reported as clicked.
            var pointer = new PointerEventData(EventSystem.current);
            foreach (IPointerDownHandler handler in target.GetComponents<IPointerDownHandler>())
            {
                handler.OnPointerDown(pointer);
            }
            foreach (IPointerClickHandler handler in target.GetComponents<IPointerClickHandler>())
            {
                handler.OnPointerClick(pointer);
            }
            return clicked;
        }

        private GameObject Find(string name)
        {
            // This is the throwing form used by type, slide and toggle. Click calls TryFind itself
            // so it can fall back to GUI buttons.
            return TryFind(name) ?? throw new ArgumentException($"nothing named '{name}' on screen");
        }

        /// <summary>
        /// An active object by name, or by the text it shows; "NAME#k" picks the k-th match.
        /// </summary>
        private static GameObject TryFind(string name)
        {
            int index = 1;
            int hash = name.LastIndexOf('#');
            // The suffix is taken only when # is not the first character and the rest parses as an
            // int: "Card#2" becomes index 2 and name "Card", while "A#b" stays a literal name.
            if (hash > 0 && int.TryParse(name.Substring(hash + 1), out int k))
            {
                index = k;
                name = name.Substring(0, hash);
            }
            // Objects are collected depth-first in hierarchy order, starting from active roots. A
            // child under an inactive parent is never reached, because Active stops descending
            // there.
            List<GameObject> all = Engine.RootObjects().Where(root => root.activeSelf).SelectMany(root => Active(root.transform)).ToList();
            List<GameObject> matches = all.Where(go => string.Equals(go.name, name, StringComparison.OrdinalIgnoreCase)).ToList();
            if (matches.Count == 0)
            {
                // Text matching is a fallback used only when no name matches, and only on
                // interactive objects. A button whose child label says "Start" is found, but the
                // label object itself is not.
                matches = all.Where(go => IsInteractive(go) && Texts(go).Any(text => string.Equals(text, name, StringComparison.OrdinalIgnoreCase))).ToList();
            }
            // The index is 1-based, and too few matches give null.
            return matches.Count >= index ? matches[index - 1] : null;
        }

        private static IEnumerable<GameObject> Active(Transform transform)
        {
            yield return transform.gameObject;
            foreach (Transform child in transform)
            {
                if (child.gameObject.activeSelf)
                {
                    foreach (GameObject go in Active(child))
                    {
                        yield return go;
                    }
                }
            }
        }

        private static bool IsInteractive(GameObject go)
        {
            // Selectable covers the Button, Toggle, Slider and input-field cases; the interface
            // lookups catch custom clickable scripts.
            return go.GetComponent<Selectable>() || go.GetComponent<IPointerClickHandler>() != null || go.GetComponent<IPointerDownHandler>() != null;
        }

        /// <summary>
        /// The texts an object shows, its own and its children's.
        /// </summary>
        private static List<string> Texts(GameObject go)
        {
            // GetComponentsInChildren includes the object itself and skips inactive children. TMP
            // texts come before legacy Text ones, and empty strings are dropped.
            return go.GetComponentsInChildren<TMP_Text>().Select(text => text.text)
                .Concat(go.GetComponentsInChildren<Text>().Select(text => text.text))
                .Where(text => !string.IsNullOrEmpty(text)).ToList();
        }

        private static string Label(GameObject go)
        {
            return string.Join(" | ", Texts(go));
        }

        /// <summary>
        /// The screen as an indented tree of the active objects that show something: texts, buttons,
        /// toggles, sliders, fields and clickable objects, under the panels that hold them.
        /// </summary>
        public string Show()
        {
            var output = new StringBuilder();
            // The header and status lines come first, then the object tree, then the GUI buttons
            // drawn. TrimEnd removes the final newline.
            output.AppendLine($"[{PhotonNetwork.NickName}] scene {SceneManager.GetActiveScene().name}");
            foreach (Func<string> status in StatusLines)
            {
                output.AppendLine(status());
            }
            foreach (GameObject root in Engine.RootObjects())
            {
                if (root.activeSelf)
                {
                    Describe(root.transform, 0, output);
                }
            }
            foreach (string label in Engine.GuiButtonsDrawn)
            {
                output.AppendLine($"[gui button] {label}");
            }
            return output.ToString().TrimEnd();
        }

        /// <summary>
        /// Child lines go into a separate buffer first, so a subtree that shows nothing can be
        /// dropped whole. An object is printed if it has a description, printed children, or a
        /// panel-like name; otherwise it is skipped and false is returned.
        /// </summary>
        private static bool Describe(Transform transform, int depth, StringBuilder output)
        {
            GameObject go = transform.gameObject;
            string indent = new string(' ', depth * 2);
            string line = DescribeOne(go);
            var children = new StringBuilder();
            // A described Selectable is not descended into, so a button's own label text does not
            // appear again beneath it. A described non-Selectable clickable still lists its
            // children.
            if (line == null || !go.GetComponent<Selectable>())
            {
                foreach (Transform child in transform)
                {
                    if (child.gameObject.activeSelf)
                    {
                        Describe(child, depth + 1, children);
                    }
                }
            }
            if (line == null && children.Length == 0 && !IsPanel(go.name))
            {
                return false;
            }
            // Objects kept only as containers print their bare name, with their children indented
            // two spaces deeper.
            output.AppendLine(indent + (line ?? go.name));
            output.Append(children);
            return true;
        }

        private static bool IsPanel(string name)
        {
            // This is a case-sensitive substring test, so "MainCanvas" and "SettingsScreen" both
            // count as panels.
            return name.Contains("Panel") || name.Contains("Screen") || name.Contains("Canvas");
        }

        /// <summary>
        /// The first matching kind wins, in this order: button, toggle, slider, field, clickable,
        /// TMP text, legacy text. Anything else gives null.
        /// </summary>
        private static string DescribeOne(GameObject go)
        {
            if (go.GetComponent<Button>() is Button button)
            {
                return $"[button] {go.name}{Quoted(Label(go))}{(button.interactable ? "" : " (disabled)")}";
            }
            if (go.GetComponent<Toggle>() is Toggle toggle)
            {
                return $"[toggle] {go.name} {(toggle.isOn ? "on" : "off")}{(toggle.interactable ? "" : " (disabled)")}";
            }
            if (go.GetComponent<Slider>() is Slider slider)
            {
                return $"[slider] {go.name} {slider.value} ({slider.minValue}..{slider.maxValue})";
            }
            if (go.GetComponent<TMP_InputField>() is TMP_InputField field)
            {
                return $"[field] {go.name} \"{field.text}\"";
            }
            if (go.GetComponent<IPointerClickHandler>() != null || go.GetComponent<IPointerDownHandler>() != null)
            {
                return $"[clickable] {go.name}{Quoted(Label(go))}";
            }
            TMP_Text tmp = go.GetComponent<TMP_Text>();
            if (tmp && !string.IsNullOrEmpty(tmp.text))
            {
                return $"{go.name}: \"{tmp.text}\"";
            }
            Text text = go.GetComponent<Text>();
            if (text && !string.IsNullOrEmpty(text.text))
            {
                return $"{go.name}: \"{text.text}\"";
            }
            return null;
        }

        private static string Quoted(string label)
        {
            // An empty label adds nothing, so an unlabelled button prints as "[button] Name".
            return string.IsNullOrEmpty(label) ? "" : $" \"{label}\"";
        }
    }
}
