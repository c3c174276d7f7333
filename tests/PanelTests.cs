/*
 * Drives the overview panel frame by frame through Host and checks what the GUI calls printed:
 * label texts and rects, fill colours, the config file and the state OverviewApi publishes. The
 * tests cover which bodies and hives are listed and in what order, and when the panel hides. They
 * cover how dragging the title, edges, grip and column dividers moves and resizes it, with
 * snapping and minimums. They also cover scrolling, the row menu and highlights, the hooks for
 * sibling plugins, restoring the layout after a reload, scaling, and Chinese headings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EveNavD.Core;
using UnityEngine;
using Xunit;

namespace EveNavD.Tests
{
    /// The overview panel, driven through OverviewPlugin as the host runs it.
    public class PanelTests
    {
        /// <summary>
        /// Printed colours of the hovered-row fill, the active-row fill and the scrollbar thumb. A
        /// Drawn's Text is matched against them to find those fills.
        /// </summary>
        private const string Hover = "RGBA(0.12, 0.22, 0.3, 0.45)", Active = "RGBA(0.16, 0.34, 0.46, 0.55)", Thumb = "RGBA(0.55, 0.75, 1, 0.55)";

        [Fact]
        public void ListsTheStarFirstThenTheBodiesByDistance_RefreshedAsThePlayerMoves()
        {
            using var host = new Host();
            var moon = host.Sun.planets[2];
            // With its name and type cleared, the third body is shown as Planet 103 with a dash
            // for its type.
            moon.displayName = "";
            moon.typeString = null;
            // The header is the title, the row count and the column heads. Each row is an icon,
            // name, type and distance, with the star first and the rest nearest first. Types that
            // are too long end in an ellipsis, as the hive's does.
            Assert.Equal(new[] { "OVERVIEW", "5", "Name", "Type", "Dist",
                "★", "Aurelia", "G-type star", "1.96 AU", "●", "Aurelia I", "Ocean world", "800 m",
                "●", "Aurelia II", "Gas giant", "6.98 AU", "●", "Planet 103", "-", "7.00 AU",
                "▲", "Hive Alpha", "Dark Fog hi…", "7.73 AU" }, Host.Texts(host.Frame()));

            // Moving the player changes the distances, and the very next frame re-sorts the rows
            // behind the star and shows a new 200 m distance.
            GameMain.mainPlayer.uPosition = new VectorLF3(-200000, 0, 1000);
            var drawn = host.Frame();
            Assert.Equal(new[] { "Aurelia", "Aurelia II", "Planet 103", "Aurelia I", "Hive Alpha" }, Host.Names(drawn));
            Assert.Contains("200 m", Host.Texts(drawn));
        }

        [Fact]
        public void BetweenSystemsTheNearestStarIsListedWithoutHives()
        {
            using var host = new Host();
            // With no local star, the star nearest the player is used, the title is marked, and
            // that star's bodies are listed without hives.
            GameMain.data.localStar = null;
            GameMain.mainPlayer.uPosition = new VectorLF3(1e6, 0, 0);
            var drawn = host.Frame();
            Assert.Equal("OVERVIEW (nearest)", Host.Texts(drawn)[0]);
            Assert.Equal(new[] { "Aurelia", "Aurelia I", "Aurelia II", "Aurelia II-a" }, Host.Names(drawn));

            // Further along the axis the other star is nearer, so the list switches to it.
            GameMain.mainPlayer.uPosition = new VectorLF3(9e6, 0, 0);
            Assert.Equal(new[] { "Vesper" }, Host.Names(host.Frame()));
        }

        [Fact]
        public void HivesAreFilteredDrawnWithTheGameSprite_RebuiltWhenTheChainOrSystemChanges()
        {
            using var host = new Host();
            var sector = GameMain.data.spaceSector;
            sector.astros[6] = new AstroData { id = 1000006, uPos = new VectorLF3(0, 0, 200000) };
            var tail = sector.dfHives[0];
            // Each chained hive fails one condition the list needs: it is empty, preview only, has
            // nothing built, belongs to another star, or has no astro id. The count therefore
            // stays at 5.
            foreach (var skipped in new[]
            {
                new EnemyDFHiveSystem { hiveAstroId = 1000006, starData = host.Sun, hasAnyStructureOrUnit = true, isEmpty = true },
                new EnemyDFHiveSystem { hiveAstroId = 1000006, starData = host.Sun, hasAnyStructureOrUnit = true, isPreview = true },
                new EnemyDFHiveSystem { hiveAstroId = 1000006, starData = host.Sun },
                new EnemyDFHiveSystem { hiveAstroId = 1000006, starData = host.Far, hasAnyStructureOrUnit = true },
                new EnemyDFHiveSystem { hiveAstroId = 0, starData = host.Sun, hasAnyStructureOrUnit = true },
            })
            {
                tail.nextSibling = skipped;
                tail = skipped;
            }
            var atlas = new Texture2D(256, 256, TextureFormat.RGBA32, false);
            // With the space guide's hive sprite available, hives are drawn with it instead of the
            // text triangle. The sprite's rect 128,0,64,64 in a 256 atlas gives the printed uv
            // 0.5, 0, 0.25, 0.25.
            UIRoot.instance.uiGame = new UIGame { spaceGuide = new UISpaceGuide { entryPrefab = new UISpaceGuideEntry { hiveSprite = Sprite.Create(atlas, new Rect(128, 0, 64, 64), Vector2.zero) } } };
            var drawn = host.Frame();
            Assert.Equal("5", Host.Texts(drawn)[1]);
            Assert.Equal("RGBA(1, 0.3, 0.3, 1) uv (0.5, 0, 0.25, 0.25)", Assert.Single(drawn, d => d.Kind == "Sprite").Text);
            Assert.DoesNotContain("▲", Host.Texts(drawn));

            // A hive that comes keeps the scroll; a new system resets it.
            BaseCfg.OverviewHeight.Value = 150f;
            // A height of 150 shows fewer rows than the list holds, so the wheel can scroll.
            host.Frame();
            var p = OverviewApi.PanelRect;
            host.Frame(p.x + 100, p.y + 100, wheel: -1);
            // A new active hive on the same star raises the count to 6. The names still start at
            // Aurelia I, so the scroll offset was kept.
            sector.astros[7] = new AstroData { id = 1000007, uPos = new VectorLF3(0, 0, 400000) };
            tail.nextSibling = new EnemyDFHiveSystem { hiveAstroId = 1000007, displayName = "Hive Beta", starData = host.Sun, hasAnyStructureOrUnit = true };
            drawn = host.Frame();
            Assert.Equal("6", Host.Texts(drawn)[1]);
            Assert.Equal(new[] { "Aurelia I", "Aurelia II", "Aurelia II-a", "Hive Alpha" }, Host.Names(drawn));
            // A hive that empties leaves the list, and comes back when it is active again.
            tail.nextSibling.isEmpty = true;
            Assert.Equal("5", Host.Texts(host.Frame())[1]);
            tail.nextSibling.isEmpty = false;
            Assert.Equal("6", Host.Texts(host.Frame())[1]);

            var astros = GameMain.data.galaxy.astrosData;
            astros[300] = astros[100];
            astros[300].id = 300;
            // A different local star counts as a new system. It reuses an astro entry under id 300
            // and lists the sun's planets twice, so 7 rows are the star and six bodies with no
            // hive. Nova coming first shows that the scroll went back to the top.
            GameMain.data.localStar = new StarData { id = 3, astroId = 300, index = 0, displayName = "Nova", planets = host.Sun.planets.Concat(host.Sun.planets).ToArray() };
            drawn = host.Frame();
            Assert.Equal("7", Host.Texts(drawn)[1]);
            Assert.Equal("Nova", Host.Names(drawn)[0]);
        }

        [Fact]
        public void HiddenStatesDrawNothingAndSaveADragTheyCutShort_ALockedCursorIsIgnored()
        {
            using var host = new Host();
            // Each pair hides the panel one way and then restores the state; rebuilding the galaxy
            // covers the game-data and empty-galaxy cases.
            var hidden = new (Action hide, Action show)[]
            {
                (() => GameMain.data = null, Program.BuildGalaxy),
                (() => GameMain.data.mainPlayer = null, Program.BuildGalaxy),
                (() => GameMain.mainPlayer.isAlive = false, Program.BuildGalaxy),
                (() => BaseCfg.ShowOverview.Value = false, () => BaseCfg.ShowOverview.Value = true),
                (() => VFInput.inFullscreenGUI = true, () => VFInput.inFullscreenGUI = false),
                (() => { GameMain.data.localStar = null; GameMain.data.galaxy.stars = new StarData[0]; }, Program.BuildGalaxy),
            };
            for (int i = 0; i < hidden.Length; i++)
            {
                host.Frame();
                var p = OverviewApi.PanelRect;
                // a resize 40 wider, by the grip or by the left edge, cut short
                float x = i % 2 == 0 ? p.xMax - 12 : p.x + 1;
                host.Frame(x, p.yMax - 12, left: true);
                host.Frame(x + (i % 2 == 0 ? 40 : -40), p.yMax - 12, left: true);
                hidden[i].hide();
                // The hidden frame draws nothing and clears PanelRect, yet the width from the
                // interrupted drag is already saved.
                Assert.Empty(host.Frame(x + 40, p.yMax - 12, left: true));
                Assert.Equal(Rect.zero, OverviewApi.PanelRect);
                Assert.Equal(p.width + 40, BaseCfg.OverviewWidth.Value);
                hidden[i].show();
            }

            // With the cursor locked, a press on the title followed by a move 350 left does not
            // drag: the panel still draws and keeps its rect.
            UICursor.locked = true;
            host.Frame();
            var q = OverviewApi.PanelRect;
            host.Frame(q.x + 50, q.y + 10, left: true);
            Assert.Contains("OVERVIEW", Host.Texts(host.Frame(q.x - 300, q.y + 10, left: true)));
            Assert.Equal(q, OverviewApi.PanelRect);
        }

        [Fact]
        public void DraggingTheTitleMovesThePanel_SnappedToTheMarginsAndForeignPanels()
        {
            using var host = new Host();
            host.Frame();
            var p = OverviewApi.PanelRect;
            // Dropped with the left edge 6 from the margin of 4.
            host.Drag(p.x + 50, p.y + 10, 60, 310);
            Assert.Equal(new Rect(4, 300, p.width, p.height), OverviewApi.PanelRect);
            Assert.Equal(("4", "300"), (host.Config()["UI.OverviewX"], host.Config()["UI.OverviewTop"]));

            // Dropped with the bottom 5 above a foreign panel and the left edge 30 right of it.
            var foreign = new Rect(600, 500, 300, 200);
            OverviewApi.ForeignPanels = new Func<Rect>[] { () => foreign };
            // The grab is 56,10 from the corner, so the corner lands at 630 and the bottom at 495.
            // Snapping aligns the left edge with the foreign panel at 600 and leaves the bottom 2
            // above its top.
            host.Drag(60, 310, 630 + 56, 495 - p.height + 10);
            Assert.Equal(new Rect(600, 500 - 2 - p.height, p.width, p.height), OverviewApi.PanelRect);

            // Dropped with the left edge 100 past the screen's left edge: it stays at the margin.
            host.Drag(650, 324 + 10, -50, 310);
            // Checking after a plain frame, and again after Unload and Load, shows that the
            // clamped x is the one kept in the config.
            host.Frame();
            Assert.Equal(4, OverviewApi.PanelRect.x);
            host.Unload();
            host.Load();
            host.Frame();
            Assert.Equal(4, OverviewApi.PanelRect.x);
        }

        [Fact]
        public void TheGripEdgesAndCornersResizeWithinLimits_TheCursorFollowsTheHover()
        {
            using var host = new Host();
            // At the default size of 380 by 174, the grip drag of 40 right and 30 down gives 420
            // by 204.
            BaseCfg.OverviewX.Value = 300f;
            BaseCfg.OverviewTop.Value = 200f;
            host.Frame();
            var p = OverviewApi.PanelRect;
            host.Drag(p.xMax - 12, p.yMax - 12, p.xMax + 28, p.yMax + 18);
            Assert.Equal(new Rect(300, 200, 420, 204), OverviewApi.PanelRect);
            Assert.Equal(("420", "204"), (host.Config()["UI.OverviewWidth"], host.Config()["UI.OverviewHeight"]));

            // The left edge: the right edge stays.
            host.Drag(302, 280, 202, 280);
            Assert.Equal(new Rect(200, 200, 520, 204), OverviewApi.PanelRect);
            // The top-left corner, dragged past the minimum size.
            host.Drag(201, 201, 1201, 1001);
            Assert.Equal(new Rect(408, 254, 312, 150), OverviewApi.PanelRect);
            // The right edge, dropped 5 short of the screen margin.
            host.Drag(719, 270, 1910, 270);
            Assert.Equal(new Rect(408, 254, 1508, 150), OverviewApi.PanelRect);
            Assert.Equal("1508", host.Config()["UI.OverviewWidth"]);

            // The private cursor mode is read after a hover frame. It is 1 on the right edge and
            // on a column divider, 2 on the bottom edge, 3 at the bottom-right corner, and 0
            // inside.
            var mode = typeof(Ui).GetField("_cursorMode", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static);
            var typeX = Host.Find(host.Frame(), "Type").Rect.x;
            foreach (var (x, y, shape) in new[] { (1915f, 330f, 1), (900f, 403f, 2), (1915f, 403f, 3), (900f, 330f, 0), (typeX, 330f, 1) })
            {
                host.Frame(x, y);
                Assert.Equal(shape, mode.GetValue(null));
            }
        }

        [Fact]
        public void DividersTradeColumnWidthWithinBounds_LongTextIsCut()
        {
            using var host = new Host();
            // The long name is cut in the middle and keeps its ending, while the long type is cut
            // at its end.
            host.Sun.planets[0].displayName = "Aurelia Prime Colony Station IV号星";
            host.Sun.planets[0].typeString = "Ocean world with floating reefs";
            var drawn = host.Frame();
            Assert.Contains("Aurelia…IV号星", Host.Texts(drawn));
            Assert.Contains("Ocean world…", Host.Texts(drawn));

            // The name/type divider, dragged 50 right: the type column stops at its minimum.
            var name = Host.Find(drawn, "Name").Rect;
            var type = Host.Find(drawn, "Type").Rect;
            // Dragging the type header's left edge moves the divider. Only 34 of the 50 get
            // through before the type width reaches 70: 128 + 34 = 162 and 104 - 34 = 70.
            host.Drag(type.x, type.y + 5, type.x + 50, type.y + 5);
            Assert.Equal(("162", "70"), (host.Config()["UI.OverviewNameW"], host.Config()["UI.OverviewTypeW"]));
            Assert.Equal(name.x + 162, Host.Find(host.Frame(), "Type").Rect.x);

            // The type/distance divider, dragged 300 right: the distance column keeps its minimum.
            var dist = Host.Find(host.Frame(), "Dist").Rect;
            // The full 300 goes to the type column, from 70 to 370, and the distance column then
            // sits 96 wide, 8 inside the panel's right edge.
            host.Drag(dist.x, dist.y + 5, dist.x + 300, dist.y + 5);
            Assert.Equal("370", host.Config()["UI.OverviewTypeW"]);
            dist = Host.Find(host.Frame(), "Dist").Rect;
            Assert.Equal((96f, OverviewApi.PanelRect.xMax - 8), (dist.width, dist.xMax));
        }

        [Fact]
        public void TheWheelAndTheScrollbarScroll_TheVisibleRowsFillTheRowAreaFromTheTop()
        {
            using var host = new Host();
            BaseCfg.OverviewHeight.Value = 150f;
            host.Frame();
            var p = OverviewApi.PanelRect;
            // Rows start 46 below the panel top, and the first name label sits 1 lower.
            float rowsTop = p.y + 46;

            host.Frame(p.x + 100, p.y + 100, wheel: -1);
            AssertScrolledToTheEnd(host.Frame());
            host.Frame(p.x + 100, p.y + 100, wheel: 1);
            Assert.Equal("Aurelia", Host.Names(host.Frame())[0]);
            // Dragging the scrollbar from the top of the row area to the panel bottom scrolls to
            // the end, as one wheel notch down did.
            host.Drag(p.xMax - 3, rowsTop + 2, p.xMax - 3, p.yMax - 2);
            AssertScrolledToTheEnd(host.Frame());

            // Skip(1) drops the header. At the end the last four rows fill the area from its top,
            // the last one fits in the panel, and the thumb reaches the panel bottom.
            void AssertScrolledToTheEnd(List<Drawn> drawn)
            {
                var nameX = Host.Find(drawn, "Name").Rect.x;
                var names = drawn.Where(d => d.Kind == "Label" && d.Rect.x == nameX).Skip(1).ToList();
                Assert.Equal(new[] { "Aurelia I", "Aurelia II", "Aurelia II-a", "Hive Alpha" }, names.Select(d => d.Text));
                Assert.Equal(rowsTop + 1, names[0].Rect.y);
                Assert.True(names[^1].Rect.yMax <= p.yMax);
                Assert.Equal(p.yMax, drawn.Single(d => d.Text == Thumb).Rect.yMax, 2);
            }
        }

        [Fact]
        public void RightClickOpensTheRowMenu_TheActiveAndHoveredRowsAreHighlighted()
        {
            using var host = new Host();
            host.Frame();
            var p = OverviewApi.PanelRect;
            // Rows are 24 high, below the 46 taken by the title and header.
            float Row(int i) => p.y + 46 + i * 24;
            NavTarget target = null;
            Vector2 point = default;
            OverviewApi.RowContextMenu = (t, at) => { target = t; point = at; };
            // A right press on row 1 hands its target, astro 101, and the mouse point to the menu
            // hook, and records this frame as the last click frame.
            host.Frame(p.x + 100, Row(1) + 5, right: true);
            Assert.Equal((101, new Vector2(p.x + 100, Row(1) + 5)), (target.astroId, point));
            Assert.Equal(Time.frameCount, Ui.LastClickFrame);

            OverviewApi.RowContextMenu = (t, at) => throw new InvalidOperationException("menu");
            // Releasing first makes the next frame a new right press, whose thrown exception is
            // logged rather than escaping.
            host.Frame(p.x + 100, Row(1) + 5);
            host.Frame(p.x + 100, Row(1) + 5, right: true);
            Assert.Contains("Row menu handler failed: System.InvalidOperationException: menu", host.Output);

            // Astro 102 in row 2 is active. Hovering row 1 draws both fills, while hovering the
            // active row draws only the active fill.
            OverviewApi.ActiveTargetAstroId = () => 102;
            var drawn = host.Frame(p.x + 100, Row(1) + 5);
            Assert.Equal((Row(1), Row(2)), (drawn.Single(d => d.Text == Hover).Rect.y, drawn.Single(d => d.Text == Active).Rect.y));
            drawn = host.Frame(p.x + 100, Row(2) + 5);
            Assert.DoesNotContain(drawn, d => d.Text == Hover);
            Assert.Equal(Row(2), drawn.Single(d => d.Text == Active).Rect.y);
        }

        [Fact]
        public void SiblingPluginsSeeThePanel()
        {
            using var host = new Host();
            float zoom = 0f;
            // The hook gets the zoom, 1 at default scale, and DrawnFrame records the frame drawn.
            OverviewApi.AfterPanelDraw = z => zoom = z;
            host.Frame();
            var p = OverviewApi.PanelRect;
            Assert.Equal((1f, Time.frameCount), (zoom, OverviewApi.DrawnFrame));
            // Default placement: x 1528 plus width 380 puts the right edge at 1908, 12 from the
            // screen edge, with the top at the default 104.
            Assert.Equal(new Rect(1528, 104, 380, 174), p);
            Assert.True(OverviewApi.IsVisible);
            Assert.True(OverviewApi.BlocksPointer(new Vector2(p.x + 10, p.y + 10)));
            Assert.False(OverviewApi.BlocksPointer(new Vector2(p.x - 10, p.y + 10)));

            OverviewApi.AfterPanelDraw = z => throw new InvalidOperationException("hook");
            host.Frame();
            Assert.Contains("Overview after-panel draw failed: System.InvalidOperationException: hook", host.Output);

            BaseCfg.ShowOverview.Value = false;
            host.Frame();
            Assert.False(OverviewApi.IsVisible);
            Assert.Equal(Rect.zero, OverviewApi.PanelRect);
            Assert.False(OverviewApi.BlocksPointer(new Vector2(p.x + 10, p.y + 10)));

            var panel = new Rect(10, 20, 30, 40);
            // Null entries, throwing entries and rects without width are skipped. When nothing is
            // left, the result is null rather than an empty array.
            OverviewApi.ForeignPanels = new Func<Rect>[] { null, () => throw new InvalidOperationException(), () => new Rect(5, 5, 0, 10), () => panel };
            Assert.Equal(new[] { panel }, OverviewApi.ForeignRects());
            OverviewApi.ForeignPanels = new Func<Rect>[] { null };
            Assert.Null(OverviewApi.ForeignRects());
        }

        [Fact]
        public void TheSavedLayoutComesBackAfterARestart_TheZoomFollowsUiScaleAndTheCanvas()
        {
            using var host = new Host();
            host.Frame();
            var p = OverviewApi.PanelRect;
            // Moves the panel to 300,200, widens it by 40 and 30 to 420 by 204, and then widens
            // the name column by 20.
            host.Drag(p.x + 50, p.y + 10, 350, 210);
            host.Drag(668, 362, 708, 392);
            var type = Host.Find(host.Frame(), "Type").Rect;
            host.Drag(type.x, type.y + 5, type.x + 20, type.y + 5);
            var saved = OverviewApi.PanelRect;
            type = Host.Find(host.Frame(), "Type").Rect;

            host.Unload();
            host.Load();
            var drawn = host.Frame();
            Assert.Equal(new Rect(300, 200, 420, 204), OverviewApi.PanelRect);
            Assert.Equal((saved, type), (OverviewApi.PanelRect, Host.Find(drawn, "Type").Rect));

            BaseCfg.UiScale.Value = 1.5f;
            drawn = host.Frame();
            // At UiScale 1.5, the background texture is the layout rect times 1.5, and the title
            // font of 18 at scale 1 becomes 27.
            Assert.Equal(new Rect(450, 300, 630, 306), drawn.First(d => d.Kind == "Texture").Rect);
            Assert.Equal((1.5f, 27, 22, 22), (Ui.PxScale, Ui.StyleTitle.fontSize, Ui.StyleLabelDim.fontSize, Ui.StyleLabelRed.fontSize));
            BaseCfg.UiScale.Value = 1f;
            // The canvas scale factor counts too: UiScale 1 on a canvas of 2 gives PxScale 2 and a
            // title size of 36.
            UIRoot.instance.overlayCanvas.scaleFactor = 2f;
            host.Frame();
            Assert.Equal((2f, 36), (Ui.PxScale, Ui.StyleTitle.fontSize));
        }

        [Fact]
        public void HeadingsAreChineseWhenTheGameSaysSo()
        {
            // Each pass sets only one flag after its host loads. Both expect Chinese headings and
            // hive type, so either isZHCN or isCJK is enough.
            foreach (bool zhcn in new[] { true, false })
            {
                using var host = new Host();
                Localization.isZHCN = zhcn;
                Localization.isCJK = !zhcn;
                var texts = Host.Texts(host.Frame());
                Assert.Equal(new[] { "总览", "5", "名称", "类型", "距离" }, texts.Take(5));
                Assert.Contains("黑雾巢穴", texts);
            }
        }
    }
}
