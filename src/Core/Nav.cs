/*
 * Models stars, planets and Dark Fog hives as NavTarget objects, and holds OverviewApi, the static
 * hooks sibling plugins set for row menus, active-target highlighting, after-draw callbacks and
 * their own panel rects. The From* factories copy names and ids once, then call Refresh, which
 * reads position and velocity from the galaxy or sector astro table. Later updates need another
 * Refresh call. Hook calls are wrapped, so a failing handler yields a neutral value or a log
 * entry.
 */
namespace EveNavD.Core
{
    public sealed class NavTarget
    {
        /// <summary>
        /// Refresh treats this as an index into the galaxy astro table, or as a sector astro id
        /// that it offsets by 1000000.
        /// </summary>
        public int astroId;
        public NavTargetKind kind;
        public string name = "";
        public string typeText = "";
        /// <summary>
        /// starIndex and orbitCenterId stay -1 when the game data has no star or parent for the
        /// object.
        /// </summary>
        public int starIndex = -1;
        public int orbitCenterId = -1;
        /// <summary>
        /// SurfaceDistance subtracts this value. Refresh replaces a value of 0 or below with the
        /// astro's uRadius when that exceeds 1.
        /// </summary>
        public double radius;

        public VectorLF3 pos;
        public VectorLF3 vel;
        /// <summary>
        /// False until Refresh finds a live astro entry. When a later Refresh fails, pos and vel
        /// keep their previous values.
        /// </summary>
        public bool valid;

        public static NavTarget FromStar(StarData s)
        {
            var t = new NavTarget
            {
                astroId = s.astroId,
                kind = NavTargetKind.Star,
                name = SafeName(s.displayName, "Star " + s.id),
                typeText = SafeType(s.typeString),
                starIndex = s.index,
                radius = s.viewRadius
            };
            // Unlike FromHive, stars and planets are returned even when this Refresh leaves valid
            // false.
            t.Refresh();
            return t;
        }

        public static NavTarget FromPlanet(PlanetData p)
        {
            var t = new NavTarget
            {
                astroId = p.id,
                kind = NavTargetKind.Planet,
                name = SafeName(p.displayName, "Planet " + p.id),
                typeText = SafeType(p.typeString),
                starIndex = p.star != null ? p.star.index : -1,
                orbitCenterId = p.orbitAroundPlanet != null ? p.orbitAroundPlanet.id : (p.star != null ? p.star.id : -1),
                radius = p.realRadius
            };
            t.Refresh();
            return t;
        }

        /// Dark Fog hive orbiting a star. Returns null when the hive has no astro id or its
        /// astro data is not valid.
        public static NavTarget FromHive(EnemyDFHiveSystem hive)
        {
            if (hive == null || hive.hiveAstroId <= 0) return null;
            var t = new NavTarget
            {
                astroId = hive.hiveAstroId,
                kind = NavTargetKind.Hive,
                name = SafeName((hive.displayName ?? "").Trim(), "Hive " + hive.hiveAstroId),
                typeText = L10n.T("黑雾巢穴", "Dark Fog hive"),
                starIndex = hive.starData != null ? hive.starData.index : -1,
                orbitCenterId = hive.starData != null ? hive.starData.id : -1,
                radius = 0
            };
            // Radius starts at 0, so this Refresh fills it from uRadius when that exceeds 1. A
            // hive whose astro entry cannot be read is discarded.
            t.Refresh();
            return t.valid ? t : null;
        }

        private static string SafeName(string s, string fallback) { return string.IsNullOrEmpty(s) ? fallback : s; }
        private static string SafeType(string s) { return string.IsNullOrEmpty(s) ? "-" : s; }

        public void Refresh()
        {
            // Cleared first, so every early return below leaves the target marked invalid.
            valid = false;
            GameData data = GameMain.data;
            if (data == null) return;

            AstroData ad;
            if (SpaceSector.IsSectorAstro(astroId))
            {
                SpaceSector ss = data.spaceSector;
                if (ss == null || ss.astros == null) return;
                // Example: astroId 1000005 maps to ss.astros[5]; an offset outside the array
                // returns early.
                int si = astroId - 1000000;
                if (si < 0 || si >= ss.astros.Length) return;
                ad = ss.astros[si];
            }
            else
            {
                AstroData[] arr = data.galaxy == null ? null : data.galaxy.astrosData;
                if (arr == null) return;
                // Index 0 and anything past the array end are rejected before reading.
                if (astroId <= 0 || astroId >= arr.Length) return;
                ad = arr[astroId];
            }

            if (ad.id == 0) return;

            pos = ad.uPos;
            // Velocity is the step from uPos to uPosNext scaled by 60, so a step of (0.5, 0, 0)
            // gives (30, 0, 0).
            vel = (ad.uPosNext - ad.uPos) * 60.0;
            if (ad.uRadius > 1f && radius <= 0) radius = ad.uRadius;
            valid = true;
        }

        public double CenterDistance(VectorLF3 p) { return (pos - p).magnitude; }
        public double SurfaceDistance(VectorLF3 p)
        {
            // Example: a centre 1000 away with radius 200 gives 800, and a point inside the radius
            // clamps to 0.
            double d = (pos - p).magnitude - radius;
            return d < 0 ? 0 : d;
        }
    }

    /// <summary>
    /// Each hook is copied into a local before it is checked, so the value that was checked is the
    /// one that gets called.
    /// </summary>
    public static class OverviewApi
    {
        /// <summary>Right-click hook for overview rows: the handler receives the row's target and
        /// the point it came from. Null when no handler is assigned.</summary>
        public static System.Action<NavTarget, UnityEngine.Vector2> RowContextMenu;

        /// <summary>Asks the owning plugin which astro it counts as the active target, so the
        /// overview can highlight that row. Kernel astro ids.</summary>
        public static System.Func<int> ActiveTargetAstroId;

        /// <summary>Handler for drawing after the overview panel, given the GUI zoom.
        /// DrawnFrame holds the frame the panel was last drawn in.</summary>
        public static System.Action<float> AfterPanelDraw;
        public static int DrawnFrame;

        /// <summary>Rect providers (GUI-pixel screen rects) of other overview windows owned by
        /// sibling plugins.</summary>
        public static System.Func<UnityEngine.Rect>[] ForeignPanels = new System.Func<UnityEngine.Rect>[0];

        /// <summary>The non-empty rects of the other overview windows (GUI px), or null when there
        /// are none.</summary>
        public static UnityEngine.Rect[] ForeignRects()
        {
            var src = ForeignPanels;
            if (src == null || src.Length == 0) { return null; }
            // Sized for the worst case, then trimmed. With three providers, where one throws and
            // one returns a zero-width rect, n ends at 1 and a one-element array is returned.
            var tmp = new UnityEngine.Rect[src.Length];
            int n = 0;
            for (int i = 0; i < src.Length; i++)
            {
                try
                {
                    var f = src[i];
                    if (f == null) { continue; }
                    var r = f();
                    if (r.width < 1f || r.height < 1f) { continue; }
                    tmp[n++] = r;
                }
                catch { /* a sibling's rect must never break ours */ }
            }
            if (n == 0) { return null; }
            var result = new UnityEngine.Rect[n];
            System.Array.Copy(tmp, result, n);
            return result;
        }

        /// True while the overview is enabled (config).
        public static bool IsVisible
        {
            // Before BaseCfg.Bind runs the entry is null, and the catch turns that into false.
            get { try { return BaseCfg.ShowOverview.Value; } catch { return false; } }
        }

        internal static void InvokeRowMenu(NavTarget target, UnityEngine.Vector2 guiPoint)
        {
            var h = RowContextMenu;
            if (h == null) return;
            // A throwing handler is logged rather than passed on to the caller.
            try { h(target, guiPoint); }
            catch (System.Exception ex) { Log.Error("Row menu handler failed: " + ex); }
        }

        /// The kernel astro id highlighted in the overview list as the active target (0 = none).
        public static int ActiveAstroId()
        {
            var f = ActiveTargetAstroId;
            if (f == null) { return 0; }
            // A missing provider and a throwing one both map to 0, the "none" value.
            try { return f(); } catch { return 0; }
        }

        /// Overview panel rect in virtual GUI pixels (0-size when it cannot be read).
        public static UnityEngine.Rect PanelRect
        {
            get
            {
                try { return Overview.Overview.PanelRect; }
                catch { return new UnityEngine.Rect(0, 0, 0, 0); }
            }
        }

        /// Hit-test the overview panel at a virtual GUI point (false when it cannot be tested).
        public static bool BlocksPointer(UnityEngine.Vector2 virtualPoint)
        {
            try { return Overview.Overview.BlocksPointer(virtualPoint); }
            catch { return false; }
        }
    }
}
