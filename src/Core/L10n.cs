/*
 * Chooses Chinese or English UI strings. T returns its first argument when Zh holds and its second
 * otherwise, and Zh reads the game's Localization flags on every access without caching.
 */
namespace EveNavD.Core
{
    /// <summary>UI text language, following the game's own setting: Chinese / CJK builds get
    /// Chinese strings, everything else gets the English ones.</summary>
    public static class L10n
    {
        /// <summary>True when the game reports zhCN or a CJK language. Probed defensively because a
        /// missing Localization member would take down the whole UI.</summary>
        public static bool Zh
        {
            get
            {
                try { return Localization.isZHCN || Localization.isCJK; }
                catch { return false; }
            }
        }

        public static string T(string zh, string en) { return Zh ? zh : en; }
    }
}
