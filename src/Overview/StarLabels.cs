/*
 * Rewrites star-map labels on every label update. The Harmony postfix calls Apply, and Apply
 * builds the string through BuildText, which takes the tag from TypeTag and the colour from
 * SpectralColor. Apply writes the string only when it differs from the label's current text. The
 * postfix swallows any exception, including one from reading the config before it is bound.
 */
using HarmonyLib;
using UnityEngine;
using UnityEngine.UI;
using EveNavD.Core;

namespace EveNavD.Overview
{
    /// Rewrites the galaxy map system labels to "<name>  [<type>] <luminosity>", with the type
    /// and luminosity coloured by the star's spectral class.
    ///
    /// Runs as a Harmony postfix on UIStarmapStar._OnLateUpdate(), after the label has been
    /// set up for this frame. Display only, no game state is changed. Labels without a star
    /// or with an inactive name text are left alone.
    internal static class StarLabels
    {
        public static void Apply(UIStarmapStar label)
        {
            if (label == null || !BaseCfg.StarmapStarLabels.Value) return;

            StarData star = label.star;
            Text text = label.nameText;
            if (star == null || text == null || !text.gameObject.activeSelf) return;

            string s = BuildText(star);
            // An unchanged label returns here, so the rich-text flag and the width are not touched
            // again on later frames.
            if (text.text == s) return;

            // The colour tag is markup and only renders as colour when rich text is on.
            if (!text.supportRichText) text.supportRichText = true;
            text.text = s;

            // The longer line would overflow the label, so widen it to the rendered width.
            text.rectTransform.sizeDelta = new Vector2(text.preferredWidth, text.rectTransform.sizeDelta.y);
        }

        // ---------------- formatting (pure, runs only from the postfix above) ----------------

        /// "<name>  [<type>] <luminosity>" — the type tag and the luminosity number take the
        /// star's spectral colour; the name keeps the label's own colour.
        private static string BuildText(StarData star)
        {
            string name = star.displayName;
            string tag = TypeTag(star);
            // With no tag, for example when TypeTag caught an exception, the plain name is
            // returned without colour markup.
            if (string.IsNullOrEmpty(tag)) return name;

            // ToHtmlStringRGB gives six hex digits without alpha. Example: a G main-sequence star
            // with luminosity 1.049 becomes "Name  <color=#......>[G] 1.05</color>".
            string hex = ColorUtility.ToHtmlStringRGB(SpectralColor(star));
            return name + "  <color=#" + hex + ">[" + tag + "] " + star.luminosity.ToString("0.00") + "</color>";
        }

        private static string TypeTag(StarData star)
        {
            try
            {
                // Main-sequence stars are tagged with the spectral letter from the enum name, and
                // every other type with the game's typeString.
                return star.type == EStarType.MainSeqStar ? star.spectr.ToString() : star.typeString;
            }
            catch { return ""; }
        }

        private static Color SpectralColor(StarData star)
        {
            // Remnant types are checked first, so their spectral class never decides the colour.
            switch (star.type)
            {
                case EStarType.WhiteDwarf: return new Color(0.86f, 0.92f, 1.00f);
                case EStarType.NeutronStar: return new Color(0.66f, 0.84f, 1.00f);
                case EStarType.BlackHole: return new Color(0.62f, 0.45f, 0.80f);
            }
            switch (star.spectr)
            {
                case ESpectrType.O: return new Color(0.58f, 0.68f, 1.00f);
                case ESpectrType.B: return new Color(0.68f, 0.78f, 1.00f);
                case ESpectrType.A: return new Color(0.80f, 0.86f, 1.00f);
                case ESpectrType.F: return new Color(0.96f, 0.96f, 1.00f);
                case ESpectrType.G: return new Color(1.00f, 0.92f, 0.70f);
                case ESpectrType.K: return new Color(1.00f, 0.80f, 0.52f);
                case ESpectrType.M: return new Color(1.00f, 0.62f, 0.42f);
                default: return new Color(0.88f, 0.88f, 0.88f);
            }
        }
    }

    [HarmonyPatch(typeof(UIStarmapStar), "_OnLateUpdate")]
    internal static class Patch_StarmapStarLabel
    {
        /// <summary>
        /// Harmony matches this method by its name and passes the patched label as __instance.
        /// </summary>
        private static void Postfix(UIStarmapStar __instance)
        {
            try { StarLabels.Apply(__instance); }
            catch { /* a display label must never break the UI */ }
        }
    }
}
