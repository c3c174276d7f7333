/*
 * Runs the shared Core helpers against the game and engine stubs: projection through the player
 * frame and the pinhole camera, number formatting, zoomed drawing read back from the stub GUI's
 * console lines, snapping, input hooks, language choice, logging, and navigation targets built
 * from the astro tables. Several tests open a Host in a using block so it is disposed when the
 * test ends. Others set static stub state directly, such as Screen, Input, Localization or
 * Console.Out.
 */
using System;
using System.IO;
using System.Linq;
using BepInEx.Logging;
using EveNavD.Core;
using UnityEngine;
using Xunit;

namespace EveNavD.Tests
{
    /// The Core calls of the sibling plugins, with the game and engine state set as the game sets it.
    public class CoreTests
    {
        [Fact]
        public void ProjectionGoesThroughThePlayerFrameAndTheCamera()
        {
            using var host = new Host();
            var cam = new Camera();
            GameMain.data.relativePos = new VectorLF3(1000, 0, 0);
            // The frame turned 90 degrees about y.
            GameMain.data.relativeRot = new Quaternion(0f, (float)Math.Sqrt(0.5), 0f, (float)Math.Sqrt(0.5));
            // An offset along +x and up lies ahead and above.
            float halfFovTan = (float)Math.Tan(Math.PI / 6);
            // Less relativePos the offset is (100, 100, 0), and Maths.QInvRotateLF turns it into
            // (0, 100, 100). That puts it 100 ahead on the axis and 100 up. The stub camera's
            // focal length, 540 / tan 30° ≈ 935.3, places it that far above centre, with y counted
            // from the top of the 1080 screen.
            Assert.True(Ui.ProjectLocalUPos(new VectorLF3(1100, 100, 0), cam, 1080f, out var at));
            Assert.Equal(960f, at.x, 2);
            Assert.Equal(540f - 540f / halfFovTan, at.y, 2);
            // (900, 0, 0) becomes (0, 0, -100), which is behind the camera, so no point is
            // expected.
            Assert.False(Ui.ProjectLocalUPos(new VectorLF3(900, 0, 0), cam, 1080f, out _));

            GameMain.data.relativeRot = Quaternion.identity;
            // Within 1.5 radii the body fills the screen.
            Assert.True(Ui.ProjectUPos(new VectorLF3(1000, 0, 120), 100, cam, halfFovTan, 1080f, out at, out float px));
            // The test expects the screen centre and the full 1080-pixel height, since 120 is less
            // than 1.5 × 100.
            Assert.Equal((new Vector2(960f, 540f), 1080f), (at, px));
            // The larger of the scene and angular estimates: the scene one with the camera at the
            // player, the angular one with the camera 1000 behind.
            Assert.True(Ui.ProjectUPos(new VectorLF3(1000, 0, 2000), 1000, cam, halfFovTan, 1080f, out at, out px));
            Assert.Equal((467.65f, new Vector2(960f, 540f)), ((float)Math.Round(px, 2), at));
            cam.transform.position = new Vector3(0f, 0f, -1000f);
            Assert.True(Ui.ProjectUPos(new VectorLF3(1000, 0, 2000), 1000, cam, halfFovTan, 1080f, out at, out px));
            // 467.65 is 1000/2000 of the 935.31-pixel focal length. With the camera 1000 further
            // back, the same scene ratio gives only about 311.77. The expected 433.65 equals
            // 935.31 × atan(0.5), the angular figure.
            Assert.Equal(433.65f, (float)Math.Round(px, 2));
            // A far body is mapped into the scene: the same size at a thousand times the distance.
            cam.transform.position = new Vector3(0f, 0f, 0f);
            Assert.True(Ui.ProjectUPos(new VectorLF3(1000, 0, 2e6), 1e6, cam, halfFovTan, 1080f, out at, out px));
            Assert.Equal(467.65f, (float)Math.Round(px, 2));

            // A body behind the camera, or no camera at all, is expected to give no projection.
            Assert.False(Ui.ProjectUPos(new VectorLF3(1000, 0, -2e6), 1000, cam, halfFovTan, 1080f, out _, out _));
            Assert.False(Ui.ProjectUPos(new VectorLF3(1000, 0, 2000), 1000, null, halfFovTan, 1080f, out _, out _));
            // With GameMain.data cleared, both calls are expected to return false rather than
            // throw.
            GameMain.data = null;
            Assert.False(Ui.ProjectLocalUPos(new VectorLF3(1100, 0, 0), cam, 1080f, out _));
            Assert.False(Ui.ProjectUPos(new VectorLF3(1000, 0, 2000), 1000, cam, halfFovTan, 1080f, out _, out _));
        }

        [Fact]
        public void DistancesSpeedsAndTextWidthsAreFormatted()
        {
            // The expected strings imply 40000 m to 1 AU and 2.4e6 m to 1 ly. So 2.4e6 − 1 shows
            // as 60.00 AU and a negative distance shows as 0 m. The preset format stays in AU at
            // 9.6e6, which is four light years.
            Assert.Equal(new[] { "0 m", "39,999 m", "1.00 AU", "60.00 AU", "1.000 ly" },
                new[] { -5, 39999, 40000, 2.4e6 - 1, 2.4e6 }.Select(Ui.FmtDist));
            Assert.Equal(new[] { "39,999 m", "240.00 AU" }, new[] { 39999, 9.6e6 }.Select(Ui.FmtPreset));
            Assert.Equal("1,234 m/s", Ui.FmtSpeed(1234.4));
            Assert.Equal(33.92f, Ui.EstimateTextWidth("AB星", 16f), 3);
            Assert.Equal(0f, Ui.EstimateTextWidth(null, 16f));
        }

        [Fact]
        public void DrawingScalesVirtualUnitsByTheZoom()
        {
            var red = new Color(1f, 0f, 0f);
            var atlas = new Texture2D(256, 256, TextureFormat.RGBA32, false);
            // Host.Capture collects the stub GUI's console lines, and Host.Parse gives each its
            // kind, rect, angle and text, in draw order.
            var drawn = Host.Parse(Host.Capture(() =>
            {
                Ui.PrepareDraw(2f);
                Ui.Fill(new Rect(10, 20, 100, 30), red);
                Ui.Border(new Rect(0, 0, 10, 10), red);
                Ui.BorderThick(new Rect(0, 0, 1, 1), red);
                Ui.Line(new Vector2(10, 10), new Vector2(10, 10.2f), red, 1f);
                Ui.Line(new Vector2(5, 0), new Vector2(5, 50), red, 0.2f);
                Ui.Sprite(new Rect(1, 2, 7, 7), Sprite.Create(atlas, new Rect(128, 0, 64, 64), Vector2.zero), red);
                Ui.Lbl(new Rect(1, 2, 3, 4), "hi", Ui.StyleLabel);
            }));
            // At zoom 2, (10, 20, 100, 30) is expected at (20, 40, 200, 60).
            Assert.Equal(new Rect(20, 40, 200, 60), drawn[0].Rect);
            // The 10-unit border is expected as four 2-pixel strips: top, bottom, left and right.
            Assert.Equal(new[] { new Rect(0, 0, 20, 2), new Rect(0, 18, 20, 2), new Rect(0, 0, 2, 20), new Rect(18, 0, 2, 20) },
                drawn.Skip(1).Take(4).Select(d => d.Rect));
            // Entries 5 to 12 come from BorderThick, eight rects for the 1-unit box.
            Assert.Equal(new Rect(2, 2, 0, 2), drawn[9].Rect);
            // The short line is skipped; the other is rotated and one pixel thick.
            Assert.Equal(("Texture", new Rect(10, -0.5f, 100, 1), "90"), (drawn[13].Kind, drawn[13].Rect, drawn[13].Angle));
            // The 64-pixel cell at x 128 of the 256-pixel atlas gives uv (0.5, 0, 0.25, 0.25).
            Assert.Equal(("Sprite", new Rect(2, 4, 14, 14), "RGBA(1, 0, 0, 1) uv (0.5, 0, 0.25, 0.25)"), (drawn[14].Kind, drawn[14].Rect, drawn[14].Text));
            Assert.Equal(("", new Rect(2, 4, 6, 8), "hi"), (drawn[15].Angle, drawn[15].Rect, drawn[15].Text));
            Assert.Equal(16, drawn.Count);
            // The tinted draws are expected to leave GUI.color back at white.
            Assert.Equal(Color.white, GUI.color);
        }

        [Fact]
        public void SnapsPullToTheMarginsAndNeighbours()
        {
            Rect[] none = null;
            var f = new Rect(200, 200, 300, 100);
            Rect Snap(Rect r, params Rect[] others) => Ui.SnapRect(r, 1000, 800, others, 12, 8, 2, 64);
            // On the 1000x800 screen, the expected results sit 8 from the screen edges: 15 moves
            // to 8, and a right side at 987 moves to 992, which is 1000 − 8.
            Assert.Equal(new Rect(8, 8, 100, 50), Snap(new Rect(15, 15, 100, 50), none));
            Assert.Equal(new Rect(892, 742, 100, 50), Snap(new Rect(887, 737, 100, 50), none));
            // The bottom at 195 moves to 198, 2 above f's top at 200, and x 210 aligns with f's
            // left at 200.
            Assert.Equal(new Rect(200, 148, 100, 50), Snap(new Rect(210, 145, 100, 50), f));
            // 505 lands 2 right of f's right edge at 500, and 228 becomes 225, which puts the
            // rect's middle on f's middle at 250.
            Assert.Equal(new Rect(502, 225, 100, 50), Snap(new Rect(505, 228, 100, 50), f));
            // A zero-width neighbour is expected to pull nothing.
            Assert.Equal(new Rect(210, 145, 100, 50), Snap(new Rect(210, 145, 100, 50), new Rect(200, 200, 0, 100)));

            Rect Edge(Rect r, int edge, params Rect[] others) => Ui.SnapEdge(r, edge, 1000, 800, others, 12, 8, 2);
            // In these cases edge 1 moves the left side, 2 the right, 4 the top and 8 the bottom,
            // and the opposite side stays put. For example, x going from 505 to 502 widens 200 to
            // 203.
            Assert.Equal(new Rect(100, 100, 892, 50), Edge(new Rect(100, 100, 885, 50), 2, none));
            Assert.Equal(new Rect(502, 100, 203, 50), Edge(new Rect(505, 100, 200, 50), 1, new Rect(200, 0, 300, 400)));
            Assert.Equal(new Rect(0, 100, 50, 98), Edge(new Rect(0, 100, 50, 95), 8, new Rect(0, 200, 100, 100)));
            Assert.Equal(new Rect(0, 8, 50, 102), Edge(new Rect(0, 10, 50, 100), 4, none));
            // Edge 9 against a zero-size neighbour is expected to leave the rect unchanged.
            Assert.Equal(new Rect(505, 100, 200, 95), Edge(new Rect(505, 100, 200, 95), 9, new Rect(200, 200, 0, 0)));

            Screen.height = 1080;
            Input.mousePosition = new Vector3(300f, 1000f, 0f);
            var m = Ui.MouseToVirtual(1.5f);
            // Mouse y 1000 from the bottom is 80 from the top of the 1080 screen. Divided by 1.5,
            // that gives 53.33, and x 300 gives 200.
            Assert.Equal((200f, 53.33f), (m.x, (float)Math.Round(m.y, 2)));
        }

        [Fact]
        public void InputHooksAreReadSafely_APanelClickIsStamped()
        {
            using var host = new Host();
            Assert.True(Ui.CursorFree);
            UICursor.locked = true;
            Assert.False(Ui.CursorFree);
            UICursor.locked = false;

            Assert.False(Ui.PointerBlocked);
            Ui.PointerBlock = () => true;
            Assert.True(Ui.PointerBlocked);
            // A hook that throws is expected to read as not blocked rather than let the exception
            // out.
            Ui.PointerBlock = () => throw new InvalidOperationException();
            Assert.False(Ui.PointerBlocked);

            host.Frame();
            var p = OverviewApi.PanelRect;
            // A left click 100 and 60 inside OverviewApi.PanelRect is expected to record the
            // current frame number.
            host.Frame(p.x + 100, p.y + 60, left: true);
            Assert.Equal(Time.frameCount, Ui.LastClickFrame);
        }

        [Fact]
        public void LanguageFollowsTheGameFlags_TipsReachTheGame()
        {
            // Either game flag selects the first (Chinese) string; with both off the English one
            // is used.
            Localization.isZHCN = Localization.isCJK = false;
            Assert.Equal("en", L10n.T("中", "en"));
            Localization.isZHCN = true;
            Assert.Equal("中", L10n.T("中", "en"));
            Localization.isZHCN = false;
            Localization.isCJK = true;
            Assert.Equal("中", L10n.T("中", "en"));
            Localization.isCJK = false;
            // The \r is removed so the comparison holds where Console.WriteLine ends lines with
            // \r\n.
            Assert.Equal("Tip Autopilot on\n", Host.Capture(() => Ui.Tip("Autopilot on")).Replace("\r", ""));
        }

        /// Throws on the first line written to it.
        private sealed class FailingOnce : StringWriter
        {
            private bool _failed;
            public override void WriteLine(string value)
            {
                // Only WriteLine(string) is overridden; ManualLogSource.Log passes one string to
                // Console.WriteLine, which reaches this writer through Console.Out.
                if (!_failed) { _failed = true; throw new IOException("closed"); }
                base.WriteLine(value);
            }
        }

        [Fact]
        public void LogWritesOnceToEachSourceAndSkipsAFailingOne()
        {
            var a = new ManualLogSource("A");
            var b = new ManualLogSource("B");
            Log.Add(a);
            // a is added twice, yet each message is expected exactly once per source.
            Log.Add(a);
            Log.Add(b);
            var old = Console.Out;
            var writer = new FailingOnce();
            Console.SetOut(writer);
            // A's warning is the first write and throws, yet B's warning is still expected, so one
            // failing source does not stop the others. The finally block restores Console.Out for
            // later tests.
            try { Log.Warn("first"); Log.Error("second"); }
            finally { Console.SetOut(old); }
            string output = writer.ToString();
            Assert.Contains("[Warning: B] first", output);
            Assert.Single(output.Split('\n'), l => l.StartsWith("[Error: A] second"));
            Assert.Single(output.Split('\n'), l => l.StartsWith("[Error: B] second"));
        }

        [Fact]
        public void TargetsCopyTheGameDataAndReadTheAstroTables()
        {
            using var host = new Host();
            var astros = GameMain.data.galaxy.astrosData;
            // uPosNext is 0.5 past uPos, and the expected vel.x of 30 is that step times 60.
            astros[101].uPosNext = new VectorLF3(80000.5, 0, 0);
            var planets = host.Sun.planets;
            // realRadius is zeroed, yet the expected radius is 200, the uRadius of astro 101.
            planets[0].realRadius = 0f;
            var ocean = NavTarget.FromPlanet(planets[0]);
            Assert.Equal((101, NavTargetKind.Planet, "Aurelia I", "Ocean world", 0, 1, 200.0), (ocean.astroId, ocean.kind, ocean.name, ocean.typeText, ocean.starIndex, ocean.orbitCenterId, ocean.radius));
            Assert.Equal((80000.0, 30.0, true), (ocean.pos.x, ocean.vel.x, ocean.valid));
            // planets[2] is the moon, so it is expected to orbit astro 102, its gas giant.
            Assert.Equal(102, NavTarget.FromPlanet(planets[2]).orbitCenterId);
            // Planet 500 has no filled astro entry, so the target is expected to be invalid.
            Assert.False(NavTarget.FromPlanet(new PlanetData { id = 500, realRadius = 1f }).valid);

            host.Sun.displayName = null;
            host.Sun.typeString = "";
            var star = NavTarget.FromStar(host.Sun);
            // A null name is expected to fall back to "Star" plus the id, and an empty type to
            // "-".
            Assert.Equal((100, "Star 1", "-", 1600.0, true), (star.astroId, star.name, star.typeText, star.radius, star.valid));

            var hive = GameMain.data.spaceSector.dfHives[0];
            hive.displayName = "  ";
            var target = NavTarget.FromHive(hive);
            // A blank hive name falls back to "Hive" plus its astro id; radius 300 and z 300000
            // come from sector slot 5.
            Assert.Equal(("Hive 1000005", "Dark Fog hive", 0, 1, 300.0, 300000.0), (target.name, target.typeText, target.starIndex, target.orbitCenterId, target.radius, target.pos.z));
            // 0 is below the 1000000 sector range, slot 6 is empty, and 99 lies past an eight-slot
            // table like Program.BuildGalaxy's.
            foreach (int id in new[] { 0, 1000006, 1000099 })
            {
                hive.hiveAstroId = id;
                Assert.Null(NavTarget.FromHive(hive));
            }
            Assert.Null(NavTarget.FromHive(null));

            // The centre lies 80000 from the origin, less the 200 radius at the surface. At 80100
            // the point is within the radius, which is expected to give 0.
            Assert.Equal((80000.0, 79800.0), (ocean.CenterDistance(new VectorLF3(0, 0, 0)), ocean.SurfaceDistance(new VectorLF3(0, 0, 0))));
            Assert.Equal(0.0, ocean.SurfaceDistance(new VectorLF3(80100, 0, 0)));
        }
    }
}
