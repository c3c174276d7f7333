/*
 * The host's part and no more: builds a small galaxy in the game stand-in, places a living player
 * near a planet on a 1920x1080 screen, loads OverviewPlugin as the loader does, runs one frame,
 * prints each star-map label after its update, and unloads the plugin.
 */
using System;
using System.Reflection;
using EveNavD.Overview;
using UnityEngine;
using UnityEngine.UI;

public static class Program
{
    static void Main()
    {
        BuildGalaxy();

        // The screen, the game's UI canvas, and the mouse away from the panel.
        Screen.width = 1920;
        Screen.height = 1080;
        UIRoot.instance = new UIRoot { overlayCanvas = new Canvas { scaleFactor = 1f } };
        Input.mousePosition = new Vector3(200f, 200f, 0f);

        // Loaded as the loader does it: constructed, then Awake called by name, as Unity does.
        var plugin = new OverviewPlugin();
        Call(plugin, "Awake");

        // One frame: Update, then OnGUI for a Layout and a Repaint event.
        Time.frameCount = 1;
        Call(plugin, "Update");
        Event.current = new Event { type = EventType.Layout };
        Call(plugin, "OnGUI");
        Event.current = new Event { type = EventType.Repaint };
        Call(plugin, "OnGUI");

        // The star map updates each star's label.
        foreach (var star in GameMain.data.galaxy.stars)
        {
            var label = new UIStarmapStar { star = star, nameText = new Text() };
            label._OnLateUpdate();
            Console.WriteLine("Star label: " + label.nameText.text);
        }

        Call(plugin, "OnDestroy");
    }

    /// The game data the host feeds: a living player near the first planet of the local star.
    public static void BuildGalaxy()
    {
        // A G main-sequence local star with three planets, one of them a moon, and a second star
        // four light years off. Astro ids index the galaxy astro table.
        var sun = new StarData { id = 1, astroId = 100, index = 0, displayName = "Aurelia", typeString = "G-type star", type = EStarType.MainSeqStar, spectr = ESpectrType.G, luminosity = 1.049f, viewRadius = 1600f };
        var far = new StarData { id = 2, astroId = 200, index = 1, displayName = "Vesper", typeString = "Red giant", type = EStarType.GiantStar, spectr = ESpectrType.M, luminosity = 3.2f, viewRadius = 4000f, uPosition = new VectorLF3(9.6e6, 0, 0) };
        var ocean = new PlanetData { id = 101, displayName = "Aurelia I", typeString = "Ocean world", star = sun, realRadius = 200f };
        var giant = new PlanetData { id = 102, displayName = "Aurelia II", typeString = "Gas giant", star = sun, realRadius = 800f };
        var moon = new PlanetData { id = 103, displayName = "Aurelia II-a", typeString = "Barren rock", star = sun, orbitAroundPlanet = giant, realRadius = 80f };
        sun.planets = new[] { ocean, giant, moon };

        var astros = new AstroData[400];
        astros[100] = Astro(100, 1600f, new VectorLF3(0, 0, 0));
        astros[200] = Astro(200, 4000f, far.uPosition);
        astros[101] = Astro(101, 200f, new VectorLF3(80000, 0, 0));
        astros[102] = Astro(102, 800f, new VectorLF3(-200000, 0, 0));
        astros[103] = Astro(103, 80f, new VectorLF3(-200000, 0, 6000));

        // One Dark Fog hive, in the sector astro table as astro 1000005.
        var sectorAstros = new AstroData[8];
        sectorAstros[5] = Astro(1000005, 300f, new VectorLF3(0, 0, 300000));
        var hive = new EnemyDFHiveSystem { hiveAstroId = 1000005, displayName = "Hive Alpha", starData = sun, hasAnyStructureOrUnit = true };

        GameMain.data = new GameData
        {
            galaxy = new GalaxyData { stars = new[] { sun, far }, astrosData = astros },
            spaceSector = new SpaceSector { astros = sectorAstros, dfHives = new[] { hive, null } },
            localStar = sun,
            mainPlayer = new Player { isAlive = true, uPosition = new VectorLF3(80000, 0, 1000) },
        };
    }

    static AstroData Astro(int id, float radius, VectorLF3 pos)
    {
        return new AstroData { id = id, uRadius = radius, uPos = pos, uPosNext = pos };
    }

    public static void Call(object plugin, string method)
    {
        plugin.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(plugin, null);
    }
}
