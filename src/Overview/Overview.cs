/*
 * Draws a movable, resizable overlay that lists the current star system's star, planets and active
 * hives with live surface distances. Each frame `Update` runs first: it rebuilds the rows only
 * when the system or its hive set changes, refreshes distances, sorts, computes every rectangle in
 * `Layout`, and then handles mouse input. `Draw` runs afterwards and paints only from the
 * rectangles and the `_layoutValid` flag that `Update` left behind, so it never recomputes
 * geometry. All state is static and shared between the two passes. Position, size and column
 * widths are written to `BaseCfg` when a drag ends, or continuously while the title bar is
 * dragged.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using EveNavD.Core;
using UnityEngine;

namespace EveNavD.Overview
{
    internal static class Overview
    {
        private const float Pad = 8f;
        private const float TitleH = 26f;
        private const float HeaderH = 20f;
        private const float RowH = 24f;
        private const float GlyphW = 20f;
        private const float DistW = 96f;
        private const float MinTypeW = 70f;
        private const float MinDistW = 96f;
        private const float MinNameW = 110f;
        /// <summary>
        /// Smallest panel width that still fits every column at its minimum: 8 + 20 + 110 + 70 + 96
        /// + 8 = 312.
        /// </summary>
        private const float MinWidth = Pad + GlyphW + MinNameW + MinTypeW + MinDistW + Pad;
        private const float DefaultWidth = 380f;
        private const float SnapDist = 12f;
        private const float SnapMargin = 4f;
        private const float SnapGap = 2f;
        private const float AlignDist = 64f;
        private const float MinHeight = 150f;
        private const float GripSize = 14f;
        private const float DividerPick = 5f;

        private static readonly List<Row> _rows = new List<Row>();
        /// <summary>
        /// `int.MinValue` never matches a real id or the -1 used for "no star", so the first
        /// `BuildRowsIfNeeded` call always rebuilds.
        /// </summary>
        private static int _systemId = int.MinValue;

        private const float EdgePick = 6f;
        /// <summary>
        /// Bit flags that are OR-ed together, so a corner grab sets two bits at once (for example
        /// left plus top is 5).
        /// </summary>
        private const int EdgeLeft = 1, EdgeRight = 2, EdgeTop = 4, EdgeBottom = 8;
        /// <summary>
        /// Non-zero while an edge drag is in progress and holds that drag's edge bits. `_edgeHover`
        /// holds only what is under the cursor, for the cursor shape.
        /// </summary>
        private static int _edgeResize;
        private static int _edgeHover;
        private static bool _scrollDrag;
        private static Rect _edgeStart;
        /// <summary>
        /// Working rectangle during a move, grip resize or edge resize. While any of these is
        /// active, `Layout` uses it in place of the saved config values.
        /// </summary>
        private static Rect _liveRect;
        private static Vector2 _edgeMouse;
        /// <summary>
        /// Last result of `HiveSignature`, compared each frame to detect hives appearing or
        /// disappearing without a system change.
        /// </summary>
        private static long _hiveSig;

        private static bool _layoutValid;
        private static Rect _panel, _titleRect, _headerRect, _rowsRect, _gripRect;
        private static int _scrollRow;
        /// <summary>
        /// Only ever grown, never shrunk, with room for at least 8 rows. It is indexed by the row's
        /// absolute position in `_rows`.
        /// </summary>
        private static Rect[] _rowRects = Array.Empty<Rect>();
        /// <summary>
        /// `_divX0` and `_divX1` are the screen x of the name/type and type/distance column
        /// dividers. They match `_typeX` and `_distX`, and both drawing and hit-testing read them.
        /// </summary>
        private static float _nameX, _typeX, _distX, _divX0, _divX1, _distW = DistW;
        /// <summary>
        /// -1 means no divider. 0 is the name/type divider and 1 is the type/distance divider.
        /// </summary>
        private static int _colHover = -1, _colDrag = -1;
        private static int _hoverRow = -1;

        private static bool _dragging;
        private static Vector2 _dragGrab;
        private static bool _resizing;
        private static Vector2 _resizeGrab;
        private static float _resizeW, _resizeH;
        /// <summary>
        /// For divider 0 these hold the starting name and type widths. For divider 1 they hold the
        /// starting type and distance widths.
        /// </summary>
        private static float _colDragStartX, _colDragStartW, _colDragStartW2;
        /// <summary>
        /// True when there is no local star and the nearest star was chosen instead. In that case
        /// hives are skipped and the title is marked.
        /// </summary>
        private static bool _nearestFallback;
        private static Sprite _hiveSprite;
        private static bool _hiveSpriteLoaded;

        /// <summary>
        /// Returns `Rect.zero` when the panel was not laid out this frame, so callers never get a
        /// stale rectangle.
        /// </summary>
        internal static Rect PanelRect => _layoutValid ? _panel : Rect.zero;

        /// <summary>
        /// True only when the panel was laid out this frame and the point, in virtual (scaled)
        /// coordinates, lies inside it.
        /// </summary>
        internal static bool BlocksPointer(Vector2 virtualPoint)
        {
            return _layoutValid && _panel.Contains(virtualPoint);
        }

        /// <summary>
        /// Every early exit calls `ResetInteraction` and clears `_layoutValid`, so a drag cut short
        /// by death, hiding or a fullscreen UI is saved. `Draw` then skips the panel.
        /// </summary>
        public static void Update(float scale)
        {
            var p = GameMain.mainPlayer;
            if (GameMain.data == null || p == null || !p.isAlive)
            {
                ResetInteraction();
                _layoutValid = false;
                return;
            }

            if (!BaseCfg.ShowOverview.Value)
            {
                ResetInteraction();
                _layoutValid = false;
                return;
            }

            bool inFull = false;
            // Any exception from reading `inFullscreenGUI` is swallowed and treated as "not
            // fullscreen".
            try { inFull = VFInput.inFullscreenGUI; } catch { }
            if (inFull)
            {
                ResetInteraction();
                _layoutValid = false;
                return;
            }

            BuildRowsIfNeeded(p);

            if (_rows.Count == 0)
            {
                ResetInteraction();
                _layoutValid = false;
                return;
            }

            // The order matters: distances must be current before sorting, and `Layout` needs the
            // final row count for the default height and scroll clamp.
            RefreshDistances(p);
            SortRows();

            Layout(scale);

            bool cursorFree = Ui.CursorFree;
            Vector2 m = Ui.MouseToVirtual(scale);
            // While the cursor is captured, hover state is cleared so no stale highlight is drawn,
            // but the layout stays valid and the panel still renders.
            if (!cursorFree)
            {
                ResetInteraction();
                _hoverRow = -1;
                _colHover = -1;
                return;
            }
            HandleInput(scale, m);
        }

        /// <summary>
        /// Ends any drag that is in progress and persists its current result. A title drag saves
        /// the last laid-out position, a grip resize saves `_resizeW`/`_resizeH`, an edge resize
        /// saves its live rectangle, and a column drag saves its column width.
        /// </summary>
        private static void ResetInteraction()
        {
            if (_dragging)
            {
                BaseCfg.OverviewX.Value = _panel.x;
                BaseCfg.OverviewTop.Value = _panel.y;
                _dragging = false;
            }
            if (_resizing)
            {
                BaseCfg.OverviewWidth.Value = _resizeW;
                BaseCfg.OverviewHeight.Value = _resizeH;
                _resizing = false;
            }
            if (_edgeResize != 0)
            {
                BaseCfg.OverviewX.Value = _liveRect.x;
                BaseCfg.OverviewTop.Value = _liveRect.y;
                BaseCfg.OverviewWidth.Value = _liveRect.width;
                BaseCfg.OverviewHeight.Value = _liveRect.height;
                _edgeResize = 0;
            }
            if (_colDrag >= 0)
            {
                SaveColumnWidth(_colDrag);
                _colDrag = -1;
            }
        }

        /// <summary>
        /// Divider 0 saves the clamped name width. Any other value saves the type width. During a
        /// divider-0 drag the type width has already been written live.
        /// </summary>
        private static void SaveColumnWidth(int divider)
        {
            if (divider == 0)
                BaseCfg.OverviewNameW.Value = NameW();
            else
                BaseCfg.OverviewTypeW.Value = TypeW();
        }

        /// <summary>
        /// Name width comes from config, kept within 110–400. `Layout` may narrow it further to fit
        /// the panel.
        /// </summary>
        private static float NameW()
        {
            return Mathf.Clamp(BaseCfg.OverviewNameW.Value, MinNameW, 400f);
        }

        private static float TypeW()
        {
            return Mathf.Clamp(BaseCfg.OverviewTypeW.Value, 50f, 400f);
        }

        /// <summary>
        /// When `GameMain.localStar` is null, it picks the galaxy star nearest the player by
        /// `uPosition` distance, so the panel still has content between systems.
        /// </summary>
        private static void BuildRowsIfNeeded(Player p)
        {
            var star = GameMain.localStar;
            if (star == null && GameMain.galaxy != null && GameMain.galaxy.stars != null && GameMain.mainPlayer != null)
            {
                double best = double.MaxValue;
                var pos = GameMain.mainPlayer.uPosition;
                for (int i = 0; i < GameMain.galaxy.stars.Length; i++)
                {
                    var s = GameMain.galaxy.stars[i];
                    if (s == null) continue;
                    double d = (s.uPosition - pos).magnitude;
                    if (d < best) { best = d; star = s; }
                }
            }

            int id = star == null ? -1 : star.id;
            var sector = GameMain.spaceSector;
            long sig = HiveSignature(star, sector);
            bool changed = id != _systemId;
            // Rebuilds only when the star id or the hive signature changed. Otherwise the existing
            // rows and their cached names are kept.
            if (!changed && sig == _hiveSig)
                return;

            _hiveSig = sig;
            _nearestFallback = star != null && GameMain.localStar == null;
            _systemId = id;
            _rows.Clear();
            // Scroll resets only on a system change, so hive arrivals in the same system keep the
            // user's scroll position.
            if (changed) _scrollRow = 0;
            if (star == null) return;

            // Rows are added star, then planets, then hives. `SortRows` later reorders everything
            // except the star's leading place.
            Add(NavTarget.FromStar(star), "★");

            if (star.planets != null)
            {
                for (int i = 0; i < star.planets.Length; i++)
                {
                    var pl = star.planets[i];
                    if (pl != null) Add(NavTarget.FromPlanet(pl), "●");
                }
            }

            // Hives are only listed for the real local system, never for the nearest-star fallback.
            if (_nearestFallback || sector == null || sector.dfHives == null || star.index < 0 || star.index >= sector.dfHives.Length)
                return;

            // Hives for a star form a linked list through `nextSibling`, starting at
            // `dfHives[star.index]`. Entries are listed only if they belong to this star, have a
            // positive astro id, and are not empty, not a preview, and have a structure or unit.
            for (var h = sector.dfHives[star.index]; h != null; h = h.nextSibling)
            {
                if (h.starData != star) continue;
                if (h.hiveAstroId <= 0 || IsInactive(h)) continue;
                Add(NavTarget.FromHive(h), "▲");
            }
        }

        /// <summary>
        /// Folds the astro id of every hive in the star's chain into a 17/31 rolling hash, in list
        /// order, negated for a hive that `BuildRowsIfNeeded` would skip as empty, a preview or
        /// without structure or unit. For example, no hives gives 17 and a single active hive with
        /// id 5 gives 17·31+5 = 532, so any chain or state change forces a rebuild. Overflow wraps
        /// silently under default unchecked arithmetic.
        /// </summary>
        private static long HiveSignature(StarData star, SpaceSector sec)
        {
            long sig = 17;
            if (star == null || sec == null || sec.dfHives == null)
                return sig;
            if (star.index < 0 || star.index >= sec.dfHives.Length)
                return sig;
            for (var h = sec.dfHives[star.index]; h != null; h = h.nextSibling)
            {
                if (h.starData != star) continue;
                sig = sig * 31 + (IsInactive(h) ? -h.hiveAstroId : h.hiveAstroId);
            }
            return sig;
        }

        /// <summary>
        /// Empty, a preview, or without structure or unit: the rows skip such a hive and the
        /// signature negates its id.
        /// </summary>
        private static bool IsInactive(EnemyDFHiveSystem h)
        {
            return h.isEmpty || h.isPreview || !h.hasAnyStructureOrUnit;
        }

        /// <summary>
        /// Null or invalid targets are dropped here, so every stored row starts with a non-null,
        /// valid target. Name and type text are copied once, at build time.
        /// </summary>
        private static void Add(NavTarget t, string glyph)
        {
            if (t == null || !t.valid) return;
            _rows.Add(new Row { target = t, name = t.name, type = t.typeText, glyph = glyph });
        }

        /// <summary>
        /// Runs every frame. A row whose target has turned invalid keeps its last distance and text
        /// instead of being removed.
        /// </summary>
        private static void RefreshDistances(Player p)
        {
            var pos = p.uPosition;
            for (int i = 0; i < _rows.Count; i++)
            {
                var row = _rows[i];
                if (row.target == null) continue;
                row.target.Refresh();
                if (row.target.valid)
                {
                    row.distance = row.target.SurfaceDistance(pos);
                    row.distanceText = Ui.FmtDist(row.distance);
                }
            }
        }

        /// <summary>
        /// The star row always sorts ahead of everything else. All other rows are ordered by
        /// ascending distance, nearest first.
        /// </summary>
        private static void SortRows()
        {
            _rows.Sort((a, b) =>
            {
                bool aStar = a.target != null && a.target.kind == NavTargetKind.Star;
                bool bStar = b.target != null && b.target.kind == NavTargetKind.Star;
                if (aStar != bStar) return aStar ? -1 : 1;
                return a.distance.CompareTo(b.distance);
            });
        }

        private static void Layout(float scale)
        {
            float sw = Screen.width / scale;
            float sh = Screen.height / scale;
            float nameW = NameW();
            float typeW = TypeW();
            // A width of 0 or less in config means "not set yet" and falls back to 380. The result
            // is kept between 312 and the screen width minus 24.
            float w = BaseCfg.OverviewWidth.Value > 0 ? BaseCfg.OverviewWidth.Value : DefaultWidth;
            w = Mathf.Clamp(w, MinWidth, Mathf.Max(MinWidth, sw - 24f));

            float maxH = TitleH + HeaderH + _rows.Count * RowH + 8f;
            // With no saved height, the panel is sized to fit every row, at least 150 and at most
            // the screen height minus 140. For example, 5 rows gives 26 + 20 + 120 + 8 = 174.
            float h = BaseCfg.OverviewHeight.Value > 0 ? BaseCfg.OverviewHeight.Value : Mathf.Min(Mathf.Max(maxH, MinHeight), sh - 140f);
            h = Mathf.Clamp(h, MinHeight, Mathf.Max(MinHeight, sh - 40f));

            // A negative saved x means "not set yet", which docks the panel 12 units from the
            // right screen edge.
            float x = BaseCfg.OverviewX.Value >= 0 ? BaseCfg.OverviewX.Value : sw - w - SnapDist;
            float y = BaseCfg.OverviewTop.Value;
            x = Mathf.Clamp(x, 4f, Mathf.Max(4f, sw - w - 4f));
            y = Mathf.Clamp(y, 4f, Mathf.Max(4f, sh - h - 4f));
            // During live edits `_liveRect` wins over config, so the panel follows the mouse
            // before anything is saved. It is still clamped to stay 4 units inside the screen.
            if (_dragging || _resizing || _edgeResize != 0)
            {
                x = Mathf.Clamp(_liveRect.x, 4f, Mathf.Max(4f, sw - _liveRect.width - 4f));
                y = Mathf.Clamp(_liveRect.y, 4f, Mathf.Max(4f, sh - _liveRect.height - 4f));
                w = Mathf.Clamp(_liveRect.width, MinWidth, Mathf.Max(MinWidth, sw - x - 4f));
                h = Mathf.Clamp(_liveRect.height, MinHeight, Mathf.Max(MinHeight, sh - y - 4f));
            }
            _panel = new Rect(x, y, w, h);
            _titleRect = new Rect(x, y, w, TitleH);
            _headerRect = new Rect(x + Pad, y + TitleH, w - Pad * 2, HeaderH);
            _rowsRect = new Rect(x + 1f, y + TitleH + HeaderH, w - 2f, h - TitleH - HeaderH);
            _gripRect = new Rect(x + w - GripSize - 2f, y + h - GripSize - 2f, GripSize, GripSize);

            // the distance column takes the width left over after the name and type columns
            float colW = w - Pad * 2 - GlyphW;
            float nw = Mathf.Clamp(nameW, MinNameW, Mathf.Max(MinNameW, colW - MinTypeW - MinDistW));
            float tw = Mathf.Clamp(typeW, MinTypeW, Mathf.Max(MinTypeW, colW - nw - MinDistW));
            float distW = colW - nw - tw;
            // if the distance column is still too narrow, shave type, then name
            if (distW < MinDistW)
            {
                float need = MinDistW - distW;
                float fromT = Mathf.Min(need, Mathf.Max(0f, tw - MinTypeW));
                tw -= fromT;
                need -= fromT;
                float fromN = Mathf.Min(need, Mathf.Max(0f, nw - MinNameW));
                nw -= fromN;
                distW = colW - nw - tw;
            }

            _nameX = x + Pad + GlyphW;
            _typeX = _nameX + nw;
            _divX0 = _typeX;
            _divX1 = _typeX + tw;
            _distX = _divX1;
            _distW = Mathf.Max(MinDistW, distW);

            // At least one row always counts as visible. The scroll position is then clamped so
            // the last page is full whenever there are enough rows.
            int visible = Mathf.Max(1, Mathf.FloorToInt(_rowsRect.height / RowH));
            if (_scrollRow > Mathf.Max(0, _rows.Count - visible))
                _scrollRow = Mathf.Max(0, _rows.Count - visible);
            if (_scrollRow < 0) _scrollRow = 0;

            if (_rowRects.Length < _rows.Count) _rowRects = new Rect[Mathf.Max(_rows.Count, 8)];
            for (int s = 0; s < _rows.Count; s++)
                _rowRects[s] = new Rect(x + 1f, _rowsRect.y + (s - _scrollRow) * RowH, w - 2f, RowH);

            _layoutValid = true;
        }

        /// <summary>
        /// Left-press priority is scrollbar, then window edge, then grip, then column divider, then
        /// title bar. The first match starts its drag and returns, so one press never starts two
        /// modes. Each handled press stamps `Ui.LastClickFrame` with the current frame.
        /// </summary>
        private static void HandleInput(float scale, Vector2 m)
        {
            _hoverRow = -1;
            _colHover = -1;
            // Divider hover is tested only when nothing else is being dragged and the cursor is
            // not on the grip. The hit zone is ±5 units around the divider, from the header down
            // to the panel bottom.
            if (_colDrag < 0 && !_dragging && !_resizing && !_gripRect.Contains(m))
            {
                if (Mathf.Abs(m.x - _divX0) <= DividerPick && m.y >= _headerRect.y && m.y <= _panel.yMax) _colHover = 0;
                else if (Mathf.Abs(m.x - _divX1) <= DividerPick && m.y >= _headerRect.y && m.y <= _panel.yMax) _colHover = 1;
            }
            // An edge drag already in progress keeps its edges. A new edge is probed only when no
            // other drag is active.
            int hitEdge = _edgeResize;
            if (hitEdge == 0 && _colDrag < 0 && !_dragging && !_resizing)
                hitEdge = HitEdge(m);
            if (hitEdge == 0 && !_dragging && !_resizing)
                _edgeHover = 0;
            else if (!_dragging && !_resizing)
                _edgeHover = hitEdge;

            if (_rowsRect.Contains(m))
            {
                // The hovered row index is the scroll offset plus how many 24-unit rows the cursor
                // is below the top of the row area. Indices past the last row are ignored.
                int r = _scrollRow + Mathf.FloorToInt((m.y - _rowsRect.y) / RowH);
                if (r >= _scrollRow && r < _rows.Count) _hoverRow = r;
            }

            if (_scrollDrag)
            {
                if (Input.GetMouseButton(0)) ApplyScrollbarDrag(m);
                else _scrollDrag = false;
            }

            // The wheel works anywhere over the panel, one row per notch. A positive delta (wheel
            // up) scrolls toward the top of the list.
            float wheel = Input.mouseScrollDelta.y;
            if (Mathf.Abs(wheel) > 0.01f && _panel.Contains(m))
            {
                _scrollRow -= Mathf.RoundToInt(wheel);
                int visible = Mathf.Max(1, Mathf.FloorToInt(_rowsRect.height / RowH));
                _scrollRow = Mathf.Clamp(_scrollRow, 0, Mathf.Max(0, _rows.Count - visible));
            }

            // A right-click on a row with a valid target opens the row menu through `OverviewApi`
            // and skips all left-button handling for that frame.
            if (Input.GetMouseButtonDown(1) && _hoverRow >= 0)
            {
                var row = _rows[_hoverRow];
                if (row.target != null && row.target.valid)
                {
                    Ui.LastClickFrame = Time.frameCount;
                    OverviewApi.InvokeRowMenu(row.target, m);
                }
                return;
            }

            if (Input.GetMouseButtonDown(0))
            {
                // A scrollbar press is accepted only when the rows overflow the view. Otherwise
                // the press falls through to the edge and grip checks.
                if (ScrollbarRect().Contains(m) && _rows.Count > VisibleRows())
                {
                    _scrollDrag = true;
                    ApplyScrollbarDrag(m);
                    Ui.LastClickFrame = Time.frameCount;
                    return;
                }
                if (hitEdge != 0)
                {
                    _edgeResize = hitEdge;
                    _edgeStart = _panel;
                    _edgeMouse = m;
                    _liveRect = _panel;
                    Ui.LastClickFrame = Time.frameCount;
                    return;
                }
                if (_gripRect.Contains(m))
                {
                    _resizing = true;
                    _resizeGrab = m;
                    _resizeW = _panel.width;
                    _resizeH = _panel.height;
                    _edgeStart = _panel;
                    _liveRect = _panel;
                    Ui.LastClickFrame = Time.frameCount;
                    return;
                }
                if (_colHover >= 0)
                {
                    _colDrag = _colHover;
                    _colDragStartX = m.x;
                    _colDragStartW = _colHover == 0 ? NameW() : TypeW();
                    _colDragStartW2 = _colHover == 0 ? TypeW() : _distW;
                    Ui.LastClickFrame = Time.frameCount;
                    return;
                }
                if (_titleRect.Contains(m))
                {
                    _dragging = true;
                    _dragGrab = m - new Vector2(_panel.x, _panel.y);
                    _liveRect = _panel;
                    Ui.LastClickFrame = Time.frameCount;
                    return;
                }
                // A press anywhere else on the panel starts no drag but is still stamped as
                // handled.
                if (_panel.Contains(m)) Ui.LastClickFrame = Time.frameCount;
            }

            if (_edgeResize != 0)
            {
                if (Input.GetMouseButton(0))
                {
                    float sw = Screen.width / scale;
                    float sh = Screen.height / scale;
                    Vector2 d = m - _edgeMouse;
                    float nx = _edgeStart.x, ny = _edgeStart.y, nw = _edgeStart.width, nh = _edgeStart.height;
                    // Left and top drags move the origin and keep the opposite edge fixed. For
                    // example, x = 100 and width 380 give xMax = 480. Dragging 200 left clamps nx
                    // to 4, so nw = 476. Width can never go below 312 because nx is capped at xMax
                    // − 312.
                    if ((_edgeResize & EdgeLeft) != 0)
                    {
                        nx = Mathf.Clamp(_edgeStart.x + d.x, 4f, _edgeStart.xMax - MinWidth);
                        nw = _edgeStart.xMax - nx;
                    }
                    if ((_edgeResize & EdgeRight) != 0)
                        nw = Mathf.Clamp(_edgeStart.width + d.x, MinWidth, sw - nx - 4f);
                    if ((_edgeResize & EdgeTop) != 0)
                    {
                        ny = Mathf.Clamp(_edgeStart.y + d.y, 4f, _edgeStart.yMax - MinHeight);
                        nh = _edgeStart.yMax - ny;
                    }
                    if ((_edgeResize & EdgeBottom) != 0)
                        nh = Mathf.Clamp(_edgeStart.height + d.y, MinHeight, sh - ny - 4f);
                    _liveRect = new Rect(nx, ny, nw, nh);
                    // Snapping runs on the resized rectangle against the screen and the rectangles
                    // `OverviewApi.ForeignRects` returns. Only the dragged edges are passed in.
                    _liveRect = Ui.SnapEdge(_liveRect, _edgeResize, sw, sh, OverviewApi.ForeignRects(), SnapDist, SnapMargin, SnapGap);
                }
                else
                {
                    _edgeResize = 0;
                    BaseCfg.OverviewX.Value = _liveRect.x;
                    BaseCfg.OverviewTop.Value = _liveRect.y;
                    BaseCfg.OverviewWidth.Value = _liveRect.width;
                    BaseCfg.OverviewHeight.Value = _liveRect.height;
                }
            }

            // While the title is dragged, the panel is placed at the mouse minus the grab offset
            // and snapped with alignment. Position is written to config on every frame, not just
            // on release. A drop past the left screen edge saves the left margin, as a negative x
            // would dock the panel right.
            if (_dragging && Input.GetMouseButton(0))
            {
                _liveRect = new Rect(m.x - _dragGrab.x, m.y - _dragGrab.y, _liveRect.width, _liveRect.height);
                float sw = Screen.width / scale;
                float sh = Screen.height / scale;
                _liveRect = Ui.SnapRect(_liveRect, sw, sh, OverviewApi.ForeignRects(), SnapDist, SnapMargin, SnapGap, AlignDist);
                BaseCfg.OverviewX.Value = Mathf.Max(4f, _liveRect.x);
                BaseCfg.OverviewTop.Value = _liveRect.y;
            }
            else if (_dragging) _dragging = false;

            if (_resizing && Input.GetMouseButton(0))
            {
                // A grip resize grows from the press-time size by the mouse delta, keeping the
                // top-left corner fixed. It has lower limits only here; `Layout` applies the
                // screen-edge limits.
                _resizeW = Mathf.Max(MinWidth, _edgeStart.width + (m.x - _resizeGrab.x));
                _resizeH = Mathf.Max(MinHeight, _edgeStart.height + (m.y - _resizeGrab.y));
                _liveRect = new Rect(_liveRect.x, _liveRect.y, Mathf.Max(MinWidth, _resizeW), Mathf.Max(MinHeight, _resizeH));
            }
            else if (_resizing)
            {
                _resizing = false;
                BaseCfg.OverviewWidth.Value = _liveRect.width;
                BaseCfg.OverviewHeight.Value = _liveRect.height;
            }

            if (_colDrag >= 0)
            {
                float delta = m.x - _colDragStartX;
                if (_colDrag == 0)
                {
                    // moving divider 0 trades width between the name and type columns
                    float maxGrow = _colDragStartW2 - MinTypeW;
                    float maxShrink = _colDragStartW - MinNameW;
                    // Example: name 150 and type 100 give maxGrow = 30 and maxShrink = 40, so
                    // delta is kept within −40..30. Dragging 50 right therefore yields name 180
                    // and type 70. The 400 terms stop either column passing its upper bound.
                    delta = Mathf.Clamp(delta, -Mathf.Min(maxShrink, 400f - _colDragStartW2), Mathf.Min(maxGrow, 400f - _colDragStartW));
                    BaseCfg.OverviewNameW.Value = Mathf.Clamp(_colDragStartW + delta, MinNameW, 400f);
                    BaseCfg.OverviewTypeW.Value = Mathf.Clamp(_colDragStartW2 - delta, MinTypeW, 400f);
                }
                else BaseCfg.OverviewTypeW.Value = Mathf.Clamp(_colDragStartW + delta, MinTypeW, 400f);
                if (!Input.GetMouseButton(0))
                {
                    SaveColumnWidth(_colDrag);
                    _colDrag = -1;
                }
            }
        }

        private static int VisibleRows()
        {
            return Mathf.Max(1, Mathf.FloorToInt(_rowsRect.height / RowH));
        }

        /// <summary>
        /// The scrollbar hit zone is 10 units wide at the panel's right edge, wider than the 3-unit
        /// bar `Draw` paints inside it.
        /// </summary>
        private static Rect ScrollbarRect()
        {
            return new Rect(_panel.xMax - 10f, _rowsRect.y, 10f, _rowsRect.height);
        }

        /// <summary>
        /// Maps the cursor to a scroll row so that the thumb's centre follows the mouse. Example:
        /// row area 240 high, 20 rows, 10 visible. Then thumb = 120, track = 120 and maxScroll =
        /// 10. A cursor 120 below the top gives t = (120 − 60) / 120 = 0.5, which is row 5.
        /// </summary>
        private static void ApplyScrollbarDrag(Vector2 m)
        {
            int visible = VisibleRows();
            int maxScroll = _rows.Count - visible;
            if (maxScroll <= 0)
            {
                _scrollRow = 0;
                return;
            }
            float total = _rowsRect.height;
            float thumb = Mathf.Max(18f, total * visible / _rows.Count);
            float track = Mathf.Max(1f, total - thumb);
            float t = Mathf.Clamp01((m.y - _rowsRect.y - thumb * 0.5f) / track);
            _scrollRow = Mathf.Clamp(Mathf.RoundToInt(t * maxScroll), 0, maxScroll);
        }

        /// <summary>
        /// Returns 0 unless the cursor is within 6 units of the panel's bounds. Otherwise it sets
        /// one horizontal and one vertical bit for any border within 6 units, so corners return two
        /// bits. Left wins over right, and top over bottom.
        /// </summary>
        private static int HitEdge(Vector2 m)
        {
            bool inX = m.x >= _panel.x - EdgePick && m.x <= _panel.xMax + EdgePick;
            bool inY = m.y >= _panel.y - EdgePick && m.y <= _panel.yMax + EdgePick;
            if (!inX || !inY) return 0;
            int edge = 0;
            if (Mathf.Abs(m.x - _panel.x) <= EdgePick) edge |= EdgeLeft;
            else if (Mathf.Abs(m.x - _panel.xMax) <= EdgePick) edge |= EdgeRight;
            if (Mathf.Abs(m.y - _panel.y) <= EdgePick) edge |= EdgeTop;
            else if (Mathf.Abs(m.y - _panel.yMax) <= EdgePick) edge |= EdgeBottom;
            return edge;
        }

        /// <summary>
        /// Repeats `Update`'s visibility checks and also requires a valid layout from this frame.
        /// On every bail-out it clears the resize cursor so it is not left stuck.
        /// </summary>
        public static void Draw(float scale)
        {
            var p = GameMain.mainPlayer;
            if (GameMain.data == null || p == null || !p.isAlive) { Ui.SetResizeCursor(false); return; }
            if (!BaseCfg.ShowOverview.Value) { Ui.SetResizeCursor(false); return; }
            bool inFull = false;
            try { inFull = VFInput.inFullscreenGUI; } catch { }
            if (inFull) { Ui.SetResizeCursor(false); return; }
            if (!_layoutValid) { Ui.SetResizeCursor(false); return; }

            Ui.PrepareDraw(scale);
            // An active edge drag decides the cursor shape. Otherwise the hovered edge decides it.
            // Column dividers always show the horizontal resize cursor.
            int dispEdge = _edgeResize != 0 ? _edgeResize : _edgeHover;
            bool ew = (_colDrag >= 0 || _colHover >= 0 || (dispEdge & (EdgeLeft | EdgeRight)) != 0);
            bool ns = (dispEdge & (EdgeTop | EdgeBottom)) != 0;
            Ui.SetResizeCursor(ew, ns);

            var panel = _panel;
            Ui.Fill(panel, new Color(0.020f, 0.040f, 0.060f, 0.82f));
            bool liveEdit = _dragging || _resizing || _edgeResize != 0;
            Ui.BorderThick(panel, liveEdit ? new Color(0.70f, 0.92f, 1.0f, 0.98f) : new Color(0.50f, 0.78f, 0.98f, 0.85f));

            var title = _titleRect;
            Ui.Fill(title, _dragging ? new Color(0.26f, 0.50f, 0.68f, 0.98f) : new Color(0.130f, 0.240f, 0.330f, 0.95f));
            Ui.Fill(new Rect(title.x, title.y, title.width, 1f), new Color(0.60f, 0.86f, 1f, 0.55f));
            string heading = L10n.T("总览", "OVERVIEW");
            if (_nearestFallback) heading += L10n.T("（最近星系）", " (nearest)");
            Ui.Lbl(new Rect(panel.x + Pad, panel.y + 3f, panel.width - Pad * 2 - 70f, 22f), heading, Ui.StyleTitle);
            // The right end of the title bar shows the total row count, not just the visible rows.
            Ui.Lbl(new Rect(panel.x + panel.width - 70f, panel.y + 4f, 62f, 20f), _rows.Count.ToString(), Ui.StyleLabelRight);

            var header = _headerRect;
            Ui.Fill(header, new Color(0.050f, 0.100f, 0.140f, 0.92f));
            float hy = header.y;
            Ui.Lbl(new Rect(_nameX, hy, Mathf.Max(10f, _divX0 - _nameX - 4f), 20f), L10n.T("名称", "Name"), Ui.StyleLabelDim);
            Ui.Lbl(new Rect(_typeX, hy, Mathf.Max(10f, _divX1 - _typeX - 4f), 20f), L10n.T("类型", "Type"), Ui.StyleLabelDim);
            Ui.Lbl(new Rect(_distX, hy, _distW, 20f), L10n.T("距离", "Dist"), Ui.StyleLabelDim);
            DrawColumnDivider(_divX0, 0);
            DrawColumnDivider(_divX1, 1);

            int activeAstro = OverviewApi.ActiveAstroId();
            int visible = Mathf.Max(1, Mathf.FloorToInt(_rowsRect.height / RowH));
            int end = Mathf.Min(_rows.Count, _scrollRow + visible);
            for (int i = _scrollRow; i < end; i++)
            {
                var row = _rows[i];
                var rr = _rowRects[i];
                // An active astro id of 0 means nothing is selected. The selected highlight takes
                // precedence over the hover highlight.
                bool isSelected = row.target != null && activeAstro != 0 && row.target.astroId == activeAstro;
                bool isHover = i == _hoverRow;
                if (isSelected) Ui.Fill(rr, new Color(0.160f, 0.340f, 0.460f, 0.55f));
                else if (isHover) Ui.Fill(rr, new Color(0.120f, 0.220f, 0.300f, 0.45f));
                GUIStyle st = (isSelected || isHover) ? Ui.StyleLabelActive : Ui.StyleLabel;
                // hives use the game's sprite icon when available; everything else draws its glyph
                DrawRowGlyph(rr, row);
                float nameColW = Mathf.Max(10f, _divX0 - _nameX - 6f);
                float typeColW = Mathf.Max(10f, _divX1 - _typeX - 6f);
                Ui.Lbl(new Rect(_nameX, rr.y + 1f, nameColW, 22f), FitName(row.name, nameColW), st);
                Ui.Lbl(new Rect(_typeX, rr.y + 1f, typeColW, 22f), Fit(row.type, typeColW), Ui.StyleLabelDim);
                Ui.Lbl(new Rect(_distX, rr.y + 1f, _distW, 22f), row.distanceText, Ui.StyleLabelRight);
                Ui.Fill(new Rect(rr.x, rr.yMax - 1f, rr.width, 1f), new Color(1f, 1f, 1f, 0.05f));
            }
            if (_rows.Count > visible)
            {
                float total = _rowsRect.height;
                float thumb = Mathf.Max(18f, total * visible / _rows.Count);
                float maxScroll = _rows.Count - visible;
                // `maxScroll` is a float, so this is a true fraction from 0 to 1 that places the
                // thumb along the track. For example, row 5 of a maximum 10 puts the thumb halfway
                // down.
                float offset = maxScroll > 0 ? (_scrollRow / maxScroll) : 0f;
                float thumbY = _rowsRect.y + (total - thumb) * offset;
                Ui.Fill(new Rect(panel.xMax - 5f, _rowsRect.y, 3f, total), new Color(1f, 1f, 1f, 0.06f));
                Ui.Fill(new Rect(panel.xMax - 5f, thumbY, 3f, thumb), new Color(0.55f, 0.75f, 1f, 0.55f));
            }
            DrawGrip(panel);

            // Records that the panel was drawn this frame, then runs the optional after-draw hook.
            // An exception from the hook is logged and not rethrown, so it cannot break the
            // panel's drawing.
            OverviewApi.DrawnFrame = Time.frameCount;
            var afterDraw = OverviewApi.AfterPanelDraw;
            if (afterDraw != null)
            {
                try { afterDraw(scale); }
                catch (Exception ex) { Log.Error("Overview after-panel draw failed: " + ex); }
            }
        }

        /// <summary>
        /// Each divider runs from the header top to the panel bottom and is highlighted while
        /// hovered or dragged.
        /// </summary>
        private static void DrawColumnDivider(float x, int which)
        {
            var c = (_colHover == which || _colDrag == which) ? new Color(0.55f, 0.85f, 1f, 0.95f) : new Color(1f, 1f, 1f, 0.14f);
            Ui.Fill(new Rect(x, _headerRect.y, 1f, _panel.yMax - _headerRect.y), c);
        }

        // Trim the name and keep a trailing Roman-numeral suffix (e.g. "…星 IV号星")
        // so the orbital index survives.
        private static string FitName(string text, float width)
        {
            // Text that already fits is returned unchanged. Otherwise it removes one character at
            // a time from the end of the text before the suffix, and the first candidate that fits
            // wins. If nothing fits, only the ellipsis and suffix remain.
            if (string.IsNullOrEmpty(text)) return "";
            if (Ui.EstimateTextWidth(text, 14f) <= width) return text;
            string tail = "";
            var m = Regex.Match(text, "([IVXLC]+号星)$");
            if (m.Success) tail = m.Groups[1].Value;
            for (int n = text.Length - 1; n > 0; n--)
            {
                string cand = text.Substring(0, n).TrimEnd() + "…" + tail;
                if (Ui.EstimateTextWidth(cand, 14f) <= width) return cand;
            }
            return "…" + tail;
        }

        private static string Fit(string text, float width)
        {
            if (string.IsNullOrEmpty(text)) return "";
            // Columns of 8 units or less show nothing. Unlike `FitName`, no suffix is kept and
            // trailing spaces are not trimmed.
            if (width <= 8f) return "";
            if (Ui.EstimateTextWidth(text, 14f) <= width) return text;
            for (int n = text.Length - 1; n > 0; n--)
            {
                string c = text.Substring(0, n) + "…";
                if (Ui.EstimateTextWidth(c, 14f) <= width) return c;
            }
            return "…";
        }

        private static readonly Color DfRed = new Color(1f, 0.30f, 0.30f, 1f);
        /// <summary>
        /// The hive icon is drawn tinted red in a 14-unit square. Without the sprite, the hive's
        /// glyph is drawn as red text, and every other kind is drawn dim.
        /// </summary>
        private static void DrawRowGlyph(Rect rr, Row row)
        {
            var slot = new Rect(rr.x + Pad * 0.5f, rr.y + 5f, 14f, 14f);
            if (row.target != null && row.target.kind == NavTargetKind.Hive)
            {
                var sprite = HiveSprite();
                if (sprite != null) Ui.Sprite(slot, sprite, DfRed);
                else Ui.Lbl(new Rect(rr.x + Pad * 0.5f, rr.y + 1f, GlyphW, 22f), row.glyph, Ui.StyleLabelRed);
                return;
            }
            Ui.Lbl(new Rect(rr.x + Pad * 0.5f, rr.y + 1f, GlyphW, 22f), row.glyph, Ui.StyleLabelDim);
        }

        /// <summary>
        /// The sprite is looked up only once. A null result or an exception is remembered too, so a
        /// failed lookup is never retried and the red glyph is used from then on.
        /// </summary>
        private static Sprite HiveSprite()
        {
            if (_hiveSpriteLoaded) return _hiveSprite;
            _hiveSpriteLoaded = true;
            try
            {
                var ur = UIRoot.instance;
                var guide = (ur != null && ur.uiGame != null) ? ur.uiGame.spaceGuide : null;
                if (guide != null && guide.entryPrefab != null) _hiveSprite = guide.entryPrefab.hiveSprite;
            }
            catch { _hiveSprite = null; }
            return _hiveSprite;
        }

        /// <summary>
        /// Paints three short dashes 4 units apart at the bottom-right corner, brighter while
        /// resizing. The clickable area is `_gripRect`, not these dashes.
        /// </summary>
        private static void DrawGrip(Rect panel)
        {
            var gc = _resizing ? new Color(0.55f, 0.85f, 1f, 0.9f) : new Color(1f, 1f, 1f, 0.25f);
            for (int n = 0; n < 3; n++)
            {
                float o = n * 4f;
                Ui.Fill(new Rect(panel.xMax - 5f - o, panel.yMax - 4f, 3f, 1.5f), gc);
            }
        }

        /// <summary>
        /// Name, type and glyph are fixed when the row is built. Distance and its formatted text
        /// are overwritten every frame by `RefreshDistances`.
        /// </summary>
        private sealed class Row
        {
            public NavTarget target;
            public string name;
            public string type;
            public string glyph;
            public double distance;
            public string distanceText;
        }
    }
}
