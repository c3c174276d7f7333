/*
 * Declares the shared EVE-NAV-D settings as static BepInEx config entries. Bind creates them all
 * in one ConfigFile, under the sections "UI" and "Starmap". Readers elsewhere go through each
 * entry's Value, so reading one before Bind throws a NullReferenceException, which callers such as
 * OverviewApi.IsVisible catch.
 */
using BepInEx.Configuration;

namespace EveNavD.Core
{
    /// Config entries shared by every EVE-NAV-D plugin. OverviewPlugin binds them in Awake, so
    /// until that runs the static fields below are still null.
    public static class BaseCfg
    {
        public static ConfigEntry<bool> ShowOverview;
        public static ConfigEntry<bool> ShowOrbits;
        public static ConfigEntry<float> OverviewX;
        public static ConfigEntry<float> OverviewTop;
        public static ConfigEntry<float> OverviewWidth;
        public static ConfigEntry<float> OverviewHeight;
        public static ConfigEntry<float> OverviewNameW;
        public static ConfigEntry<float> OverviewTypeW;
        public static ConfigEntry<float> UiScale;
        public static ConfigEntry<bool> StarmapStarLabels;

        public static void Bind(ConfigFile cfg)
        {
            // The section and key strings are what the config file stores, so renaming them drops
            // saved values, while the C# field names can change freely.
            ShowOverview = cfg.Bind("UI", "ShowOverview", true,
                "Draw the EVE-style overview panel while flying in space.");
            // X, width and height default to -1, so the negative meaning given in their
            // descriptions applies until a value is saved.
            OverviewX = cfg.Bind("UI", "OverviewX", -1f,
                "Saved left edge of the overview panel in UI units (negative = dock to the right edge).");
            OverviewTop = cfg.Bind("UI", "OverviewTop", 104f,
                "Saved top edge of the overview panel in UI units.");
            OverviewWidth = cfg.Bind("UI", "OverviewWidth", -1f,
                "Saved width of the overview panel (negative = automatic).");
            OverviewHeight = cfg.Bind("UI", "OverviewHeight", -1f,
                "Saved height of the overview panel (negative = fit content).");
            OverviewNameW = cfg.Bind("UI", "OverviewNameW", 128f,
                "Width of the overview name column in UI units (drag the divider between the columns).");
            OverviewTypeW = cfg.Bind("UI", "OverviewTypeW", 104f,
                "Width of the overview body-type column in UI units.");
            ShowOrbits = cfg.Bind("UI", "ShowOrbits", false,
                "Draw the orbital path of every body listed in the overview as a thin blue line "
                + "(toggled by the checkbox at the bottom of the panel).");
            UiScale = cfg.Bind("UI", "UiScale", 1f,
                "Extra scale factor for every EVE-NAV-D window (1 = match the game's UI scale).");
            // This entry's key is "StarLabels" in section "Starmap", not the field name.
            // StarLabels.Apply reads its Value on every label update, so a changed Value is seen
            // on the next update.
            StarmapStarLabels = cfg.Bind("Starmap", "StarLabels", true,
                "Colour the star map system names by spectral class and append the star type and "
                + "luminosity (e.g. 'G型恒星 1.05L'). Only labels the game itself displays are touched.");
        }
    }
}
