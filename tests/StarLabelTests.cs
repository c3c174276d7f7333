/*
 * Tests that a star-map label update appends the star's spectral tag and luminosity, coloured by
 * class, to the star's name and widens the text box. Each test builds a Host whose Sun is named
 * Aurelia with luminosity 1.05, and disposes of it when the test ends.
 */
using EveNavD.Core;
using EveNavD.Overview;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace EveNavD.Tests
{
    /// The star-map labels, run through the Harmony patch on UIStarmapStar._OnLateUpdate.
    public class StarLabelTests
    {
        [Fact]
        public void ALabelUpdateShowsTheTypeAndLuminosityInTheStarsColour_WidenedWithRichText()
        {
            using var host = new Host();
            var label = new UIStarmapStar { star = host.Sun, nameText = new Text { supportRichText = false } };
            label.nameText.rectTransform.sizeDelta = new Vector2(50f, 20f);
            label._OnLateUpdate();
            Assert.Equal("Aurelia  <color=#FFEBB2>[G] 1.05</color>", label.nameText.text);
            Assert.True(label.nameText.supportRichText);
            // The width is 7 per character of the visible text, without markup: "Aurelia  [G]
            // 1.05" has 17 characters, so the width is 119 and the height stays 20.
            Assert.Equal(new Vector2("Aurelia  [G] 1.05".Length * 7f, 20f), label.nameText.rectTransform.sizeDelta);

            // Unchanged, the label is not written again.
            label.nameText.supportRichText = false;
            // If supportRichText stays false, Apply did not write again, because the text already
            // equals the computed label.
            StarLabels.Apply(label);
            Assert.False(label.nameText.supportRichText);
        }

        [Fact]
        public void TheTagAndColourFollowTheSpectralClass_RemnantsHaveTheirOwn()
        {
            using var host = new Host();
            var star = host.Sun;
            foreach (var (spectr, hex) in new[] { (ESpectrType.O, "94ADFF"), (ESpectrType.B, "ADC7FF"), (ESpectrType.A, "CCDBFF"),
                (ESpectrType.F, "F5F5FF"), (ESpectrType.K, "FFCC85"), (ESpectrType.M, "FF9E6B"), (ESpectrType.X, "E0E0E0") })
            {
                star.spectr = spectr;
                Assert.Equal("Aurelia  <color=#" + hex + ">[" + spectr + "] 1.05</color>", Host.StarLabel(star));
            }
            // The spectral class is held at O, so each case in the next loop shows that the star
            // type picks the tag and colour. GiantStar happens to share O's colour.
            star.spectr = ESpectrType.O;
            foreach (var (type, hex) in new[] { (EStarType.GiantStar, "94ADFF"), (EStarType.WhiteDwarf, "DBEBFF"), (EStarType.NeutronStar, "A8D6FF"), (EStarType.BlackHole, "9E73CC") })
            {
                star.type = type;
                star.typeString = type.ToString();
                Assert.Equal("Aurelia  <color=#" + hex + ">[" + type + "] 1.05</color>", Host.StarLabel(star));
            }
        }

        [Fact]
        public void TheLabelIsLeftAloneWhenOffWithoutAStarOrWithAnInactiveText()
        {
            using var host = new Host();
            BaseCfg.StarmapStarLabels.Value = false;
            Assert.Equal("Aurelia", Host.StarLabel(host.Sun));
            // The switch is turned back on before the cases below, which it would otherwise skip
            // as well.
            BaseCfg.StarmapStarLabels.Value = true;

            var inactive = new UIStarmapStar { star = host.Sun, nameText = new Text() };
            inactive.nameText.gameObject.SetActive(false);
            inactive._OnLateUpdate();
            Assert.Equal("Aurelia", inactive.nameText.text);
            // There is no star, so the text keeps its preset value.
            var starless = new UIStarmapStar { nameText = new Text { text = "Unknown" } };
            starless._OnLateUpdate();
            Assert.Equal("Unknown", starless.nameText.text);
        }
    }
}
