using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using EveNavD.Core;
using EveNavD.Overview;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// The plugin's state is static, so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace EveNavD.Tests
{
    /// One draw call as the stand-in GUI printed it: Label, Texture or Sprite.
    sealed class Drawn
    {
        public string Kind, Text;
        public Rect Rect;
        public string Angle;
    }

    /// Plays the host for one test: a fresh working directory for the config file, the example's
    /// galaxy, the plugin loaded as the loader does, and frames run as Unity runs them.
    sealed class Host : IDisposable
    {
        public readonly string Dir = Directory.CreateTempSubdirectory("evenavd").FullName;
        public readonly StarData Sun, Far;
        /// What the last load or frame printed.
        public string Output;
        private OverviewPlugin _plugin;

        public Host(bool load = true)
        {
            Directory.SetCurrentDirectory(Dir);
            Program.BuildGalaxy();
            Sun = GameMain.data.galaxy.stars[0];
            Far = GameMain.data.galaxy.stars[1];
            Screen.width = 1920;
            Screen.height = 1080;
            UIRoot.instance = new UIRoot { overlayCanvas = new Canvas { scaleFactor = 1f } };
            UICursor.locked = VFInput.inFullscreenGUI = Localization.isZHCN = Localization.isCJK = false;
            Input.SetMouseButton(0, false);
            Input.SetMouseButton(1, false);
            OverviewApi.RowContextMenu = null;
            OverviewApi.ActiveTargetAstroId = null;
            OverviewApi.AfterPanelDraw = null;
            OverviewApi.ForeignPanels = new Func<Rect>[0];
            Ui.PointerBlock = null;
            // The panel's state outlives a plugin instance: start each test from a fresh one.
            var overview = typeof(OverviewPlugin).Assembly.GetType("EveNavD.Overview.Overview");
            foreach (var (field, value) in new (string, object)[] { ("_systemId", int.MinValue), ("_hiveSpriteLoaded", false),
                ("_dragging", false), ("_resizing", false), ("_edgeResize", 0), ("_colDrag", -1), ("_scrollDrag", false) })
                overview.GetField(field, Flags).SetValue(null, value);
            if (load) Load();
        }

        /// Numbers are formatted as in an invariant-culture game.
        [System.Runtime.CompilerServices.ModuleInitializer]
        internal static void InvariantCulture() { CultureInfo.DefaultThreadCurrentCulture = CultureInfo.InvariantCulture; }

        private const System.Reflection.BindingFlags Flags = System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static;

        public string ConfigPath => Path.Combine(Dir, "BepInEx", "config", OverviewPlugin.Guid + ".cfg");

        /// Constructs the plugin and calls its Awake, as the loader and Unity do.
        public void Load()
        {
            Output = Capture(() =>
            {
                _plugin = new OverviewPlugin();
                Program.Call(_plugin, "Awake");
            });
        }

        public void Unload()
        {
            Output = Capture(() => Program.Call(_plugin, "OnDestroy"));
            _plugin = null;
        }

        /// One frame with the mouse at a GUI point: Update, then OnGUI on a Repaint event.
        public List<Drawn> Frame(float x = 0f, float y = 0f, bool left = false, bool right = false, float wheel = 0f)
        {
            Time.frameCount++;
            Input.mousePosition = new Vector3(x, Screen.height - y, 0f);
            Input.SetMouseButton(0, left);
            Input.SetMouseButton(1, right);
            Input.mouseScrollDelta = new Vector2(0f, wheel);
            Event.current = new Event { type = EventType.Repaint };
            Output = Capture(() =>
            {
                Program.Call(_plugin, "Update");
                Program.Call(_plugin, "OnGUI");
            });
            return Parse(Output);
        }

        /// Presses the left button at one point, drags it to the next ones and releases it there.
        public List<Drawn> Drag(params float[] points)
        {
            for (int i = 0; i < points.Length; i += 2) Frame(points[i], points[i + 1], true);
            return Frame(points[^2], points[^1]);
        }

        /// The label's text after a star-map label update.
        public static string StarLabel(StarData star)
        {
            var label = new UIStarmapStar { star = star, nameText = new Text() };
            label._OnLateUpdate();
            return label.nameText.text;
        }

        /// "Section.Key" to value, as saved in the config file.
        public Dictionary<string, string> Config()
        {
            var saved = new Dictionary<string, string>();
            string section = "";
            foreach (string line in File.ReadAllLines(ConfigPath))
            {
                if (line.StartsWith("[")) section = line.Trim('[', ']');
                else if (!line.StartsWith("#") && line.Contains(" = ")) saved[section + "." + line.Substring(0, line.IndexOf(" = "))] = line.Substring(line.IndexOf(" = ") + 3);
            }
            return saved;
        }

        public static List<string> Texts(List<Drawn> drawn) => drawn.Where(d => d.Kind == "Label").Select(d => d.Text).ToList();

        public static Drawn Find(List<Drawn> drawn, string text) => drawn.First(d => d.Kind == "Label" && d.Text == text);

        /// The rows' name labels: those below the name header and in line with it.
        public static string[] Names(List<Drawn> drawn, string header = "Name")
        {
            var head = Find(drawn, header);
            return drawn.Where(d => d.Kind == "Label" && d.Rect.x == head.Rect.x && d.Rect.y > head.Rect.y).Select(d => d.Text).ToArray();
        }

        public static string Capture(Action action)
        {
            var old = Console.Out;
            var writer = new StringWriter();
            Console.SetOut(writer);
            try { action(); }
            finally { Console.SetOut(old); }
            return writer.ToString();
        }

        public static List<Drawn> Parse(string output)
        {
            var drawn = new List<Drawn>();
            foreach (Match m in Regex.Matches(output, @"^(Label|Texture|Sprite) \((\S+), (\S+), (\S+), (\S+)\)(?: angle (\S+))? (.*?)\r?$", RegexOptions.Multiline))
            {
                float F(int g) => float.Parse(m.Groups[g].Value, CultureInfo.InvariantCulture);
                drawn.Add(new Drawn { Kind = m.Groups[1].Value, Rect = new Rect(F(2), F(3), F(4), F(5)), Angle = m.Groups[6].Value, Text = m.Groups[7].Value });
            }
            return drawn;
        }

        public void Dispose()
        {
            if (_plugin != null) Unload();
            Directory.SetCurrentDirectory(Path.GetTempPath());
            Directory.Delete(Dir, true);
        }
    }
}
