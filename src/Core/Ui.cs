/*
 * Keeps the overlay's drawing in virtual coordinates that are multiplied by one shared scale
 * factor before reaching IMGUI. CurrentScale works out that factor from the canvas or the screen
 * height and the user setting, and PrepareDraw stores it in _px and resizes the cached styles.
 * Only after that should Fill, Border, Line, Sprite and Lbl run each frame. The styles and the 1x1
 * white texture are built lazily on first use by EnsureStyles. The remaining helpers turn mouse
 * and world positions into screen points, format distances and speeds, and snap moved or resized
 * panel rectangles to viewport margins and neighbouring panels.
 */
using System;
using UnityEngine;

namespace EveNavD.Core
{
    /// <summary>
    /// 设备渲染层：物理像素适配 & 样式主题。
    /// </summary>
    public static class Ui
    {
        // 概览基础字号（virtual），物理字号由 PrepareDraw 按缩放计算。
        private const float BaseTitle = 18f;
        /// <summary>
        /// Label, item, hint and input sizes all scale by the same factor in PrepareDraw and each
        /// has its own minimum pixel size there.
        /// </summary>
        private const float BaseLabel = 15f;
        private const float BaseItem = 16f;
        private const float BaseHint = 12f;
        private const float BaseInput = 16f;

        // ---------- 渲染缩放（物理像素适配） ----------
        private static float _px = 1f;
        /// <summary>
        /// A value of -1 can never match a real scale, so the first PrepareDraw call always
        /// computes font sizes.
        /// </summary>
        private static float _fontPx = -1f;

        /// <summary>
        /// A shared 1x1 white texture that GUI.color tints to draw every filled box and line.
        /// </summary>
        private static Texture2D _white;
        /// <summary>
        /// The cursor textures are built on first use and then kept for later calls.
        /// </summary>
        private static Texture2D _resizeCursorV;
        private static Texture2D _resizeCursorD;
        private static Texture2D _resizeCursor;

        /// <summary>
        /// Holds the factor from the last PrepareDraw call, or 1 before any call.
        /// </summary>
        public static float PxScale { get { return _px; } }

        /// <summary>
        /// 当前缩放 = OverlayCanvas.scaleFactor（不在 0.5~4 之间时回退为 Screen.height / 1080），
        /// 限制到 0.8~2.5 后乘以 UiScale 配置值（最小 0.5）。
        /// </summary>
        public static float CurrentScale()
        {
            // Starting at 0 means that a missing UIRoot or canvas falls into the screen-height
            // fallback below.
            float scale = 0f;
            float user = 1f;
            try
            {
                UIRoot root = UIRoot.instance;
                if (root != null && root.overlayCanvas != null)
                    scale = root.overlayCanvas.scaleFactor;
            }
            catch { }

            // For example, on a 1440-pixel-high screen with no canvas the factor becomes 1440/1080
            // = 1.333, which the clamp leaves as it is.
            if (scale < 0.5f || scale > 4f)
                scale = Screen.height / 1080f;
            scale = Mathf.Clamp(scale, 0.8f, 2.5f);

            try
            {
                // Any exception from reading the setting leaves user at 1.
                user = BaseCfg.UiScale.Value;
            }
            catch { /* init 阶段或 BepInEx 未就绪 → 1x */ }
            // With the 1.333 base and a user value of 1.5 the result is 2.0, and a user value of
            // 0.3 is raised to 0.5.
            return scale * Mathf.Max(0.5f, user);
        }

        /// <summary>
        /// 绘制前调用一次。设置当前缩放（限制在 0.4~4），缩放变化时按基础字号重算各样式字号。
        /// </summary>
        public static void PrepareDraw(float scale)
        {
            // The 0.4 lower bound matches the smallest value CurrentScale can return, 0.8 × 0.5.
            if (scale < 0.4f) scale = 0.4f;
            if (scale > 4f) scale = 4f;
            // _px is updated on every call, even when the font sizes below are left alone.
            _px = scale;
            EnsureStyles();
            // Changes smaller than 0.01 skip the font update, so small jitter in the scale does
            // not reassign every fontSize each frame.
            if (Math.Abs(_fontPx - scale) < 0.01f) return;
            _fontPx = scale;
            // At scale 2 the title becomes 36 and labels 30, while at scale 0.4 the title's 7.2
            // rounds to 7 and is raised to the minimum of 8.
            _title.fontSize = Mathf.Max(8, Mathf.RoundToInt(BaseTitle * scale));
            _label.fontSize = Mathf.Max(7, Mathf.RoundToInt(BaseLabel * scale));
            _labelRight.fontSize = Mathf.Max(7, Mathf.RoundToInt(BaseLabel * scale));
            _labelActive.fontSize = Mathf.Max(7, Mathf.RoundToInt(BaseLabel * scale));
            _labelDim.fontSize = Mathf.Max(7, Mathf.RoundToInt(BaseLabel * scale));
            _labelRed.fontSize = Mathf.Max(7, Mathf.RoundToInt(BaseLabel * scale));
            _item.fontSize = Mathf.Max(7, Mathf.RoundToInt(BaseItem * scale));
            _itemHover.fontSize = Mathf.Max(7, Mathf.RoundToInt(BaseItem * scale));
            _itemDisabled.fontSize = Mathf.Max(7, Mathf.RoundToInt(BaseItem * scale));
            // Hints have the smallest minimum, so at 0.4 the computed 4.8 rounds to 5 and is
            // raised to 6.
            _hint.fontSize = Mathf.Max(6, Mathf.RoundToInt(BaseHint * scale));
            _hintLeft.fontSize = Mathf.Max(6, Mathf.RoundToInt(BaseHint * scale));
            _hintRight.fontSize = Mathf.Max(6, Mathf.RoundToInt(BaseHint * scale));
            _inputStyle.fontSize = Mathf.Max(7, Mathf.RoundToInt(BaseInput * scale));
        }

        /// <summary>缩放矩形到 GUI 物理像素坐标。</summary>
        public static Rect Px(Rect r)
        {
            // All four fields are multiplied, so a rect (10, 20, 100, 30) at scale 1.5 becomes
            // (15, 30, 150, 45).
            return new Rect(r.x * _px, r.y * _px, r.width * _px, r.height * _px);
        }

        /// <summary>填充矩形（virtual 坐标，内部缩放）。</summary>
        public static void Fill(Rect r, Color c)
        {
            // The white texture is rebuilt here if Unity has destroyed it.
            if (_white == null) EnsureStyles();
            // GUI.color is saved and restored so the tint does not leak into later IMGUI draws.
            Color old = GUI.color;
            GUI.color = c;
            GUI.DrawTexture(Px(r), _white);
            GUI.color = old;
        }

        /// <summary>矩形描边 1px（virtual 坐标）。</summary>
        public static void Border(Rect r, Color c)
        {
            // Each strip is one virtual unit thick, so on screen it is _px pixels, and the four
            // strips overlap at the corners.
            Fill(new Rect(r.x, r.y, r.width, 1f), c);
            Fill(new Rect(r.x, r.yMax - 1f, r.width, 1f), c);
            Fill(new Rect(r.x, r.y, 1f, r.height), c);
            Fill(new Rect(r.xMax - 1f, r.y, 1f, r.height), c);
        }

        /// <summary>线段端点为 virtual 坐标，内部 ×_px 转物理 GUI 坐标。</summary>
        public static void Line(Vector2 a, Vector2 b, Color color, float width)
        {
            if (_white == null) EnsureStyles();
            Vector2 pa = a * _px;
            Vector2 pb = b * _px;
            // The length is measured after scaling, so segments shorter than half a physical pixel
            // are skipped.
            float len = (pb - pa).magnitude;
            if (len < 0.5f) return;
            // The thickness never drops below one physical pixel, so width 1.5 at scale 0.5 gives
            // 1 rather than 0.75.
            float w = Mathf.Max(1f, width * _px);
            float ang = Mathf.Atan2(pb.y - pa.y, pb.x - pa.x) * Mathf.Rad2Deg;
            Matrix4x4 oldMat = GUI.matrix;
            Color oldColor = GUI.color;
            try
            {
                // The GUI matrix is rotated about the start point, so a horizontal rect starting
                // at pa lines up with the segment, and the finally block restores the matrix even
                // if drawing throws.
                GUIUtility.RotateAroundPivot(ang, pa);
                GUI.color = color;
                // The rect is centred vertically on pa, so the thickness spreads evenly on both
                // sides of the segment.
                GUI.DrawTexture(new Rect(pa.x, pa.y - w * 0.5f, len, w), _white);
            }
            finally
            {
                GUI.color = oldColor;
                GUI.matrix = oldMat;
            }
        }

        /// <summary>
        /// 绘制 Unity Sprite：按 sprite.textureRect 取子图（atlas 子 sprite 需要），目标矩形为 virtual 坐标。
        /// </summary>
        public static void Sprite(Rect dest, Sprite sprite, Color tint)
        {
            if (sprite == null) return;
            Texture2D tex = sprite.texture;
            if (tex == null) return;
            // textureRect 单位是 pixel；DrawTextureWithTexCoords 要求 0~1 UV range。
            // 把子 sprite 矩形映射到 texture 的归一化坐标。
            Rect sr = sprite.textureRect;
            // For example, a 64×64 sub-sprite at (128, 0) in a 256×256 atlas gives the UV rect
            // (0.5, 0, 0.25, 0.25).
            Rect uvRect = new Rect(
                sr.x / tex.width,
                sr.y / tex.height,
                sr.width / tex.width,
                sr.height / tex.height);
            Color old = GUI.color;
            GUI.color = tint;
            try
            {
                // The final true argument draws with alpha blending, so the transparent parts of
                // the sprite show what lies underneath.
                GUI.DrawTextureWithTexCoords(Px(dest), tex, uvRect, true);
            }
            finally
            {
                GUI.color = old;
            }
        }

        /// <summary>
        /// 设置横向拉伸光标；false 恢复默认光标。
        /// </summary>
        public static void SetResizeCursor(bool on) { SetResizeCursor(on, false); }

        /// <summary>方向版本：仅横向=⇔ / 仅纵向=⇕ / 两者=对角；纵向与对角素材由横向素材旋转得到。</summary>
        public static void SetResizeCursor(bool horizontal, bool vertical)
        {
            // The mode encodes the arguments as a bit sum: 0 means none, 1 horizontal, 2 vertical,
            // 3 both, and it is compared against _cursorMode.
            int mode = (horizontal ? 1 : 0) + (vertical ? 2 : 0);
            // The cursor is set only when the mode changes, and because _cursorMode starts at -1
            // even a first request for mode 0 goes through.
            if (mode == _cursorMode) return;
            _cursorMode = mode;
            try
            {
                if (mode == 0)
                {
                    // Passing a null texture makes Unity restore the default system cursor.
                    Cursor.SetCursor(null, Vector2.zero, CursorMode.Auto);
                    return;
                }
                if (mode == 1)
                {
                    if (_resizeCursor == null) _resizeCursor = BuildResizeCursor();
                    // The hotspot (16, 16) is the centre of the 32×32 texture, where the arrow
                    // shaft runs.
                    Cursor.SetCursor(_resizeCursor, new Vector2(16f, 16f), CursorMode.Auto);
                }
                else if (mode == 2)
                {
                    if (_resizeCursorV == null) _resizeCursorV = BuildResizeCursorVertical();
                    Cursor.SetCursor(_resizeCursorV, new Vector2(16f, 16f), CursorMode.Auto);
                }
                else
                {
                    if (_resizeCursorD == null) _resizeCursorD = BuildResizeCursorDiagonal();
                    Cursor.SetCursor(_resizeCursorD, new Vector2(16f, 16f), CursorMode.Auto);
                }
            }
            catch { }
        }

        private static Texture2D BuildResizeCursorVertical()
        {
            return RotateTexture(BuildResizeCursor());
        }

        /// <summary>
        /// 对角光标素材：横向箭头绕中心旋转 45°（左上—右下）。
        /// </summary>
        private static Texture2D BuildResizeCursorDiagonal()
        {
            Texture2D t = BuildResizeCursor();
            Color[] srcPx = t.GetPixels();
            Color[] px = new Color[srcPx.Length];
            // Each pixel reads the horizontal arrow an eighth of a turn back round the centre
            // (15.5, 15.5); a point that falls outside the source stays transparent.
            for (int i = 0; i < px.Length; i++)
            {
                float dx = i % 32 - 15.5f, dy = i / 32 - 15.5f;
                int sx = Mathf.RoundToInt(15.5f + (dx - dy) * 0.7071f), sy = Mathf.RoundToInt(15.5f + (dx + dy) * 0.7071f);
                if (sx >= 0 && sx < 32 && sy >= 0 && sy < 32) px[i] = srcPx[sy * 32 + sx];
            }
            t.SetPixels(px);
            t.Apply();
            return t;
        }

        /// <summary>
        /// The code assumes a 32×32 source texture and returns a new texture each time, leaving the
        /// source unchanged.
        /// </summary>
        private static Texture2D RotateTexture(Texture2D src)
        {
            Texture2D dst = new Texture2D(32, 32, TextureFormat.RGBA32, false);
            dst.hideFlags = HideFlags.HideAndDontSave;
            Color[] srcPx = src.GetPixels();
            Color[] dstPx = new Color[srcPx.Length];
            for (int y = 0; y < 32; y++)
                for (int x = 0; x < 32; x++)
                    dstPx[x * 32 + (31 - y)] = srcPx[y * 32 + x];
            dst.SetPixels(dstPx);
            dst.Apply();
            return dst;
        }

        private static Texture2D BuildResizeCursor()
        {
            // The texture starts fully transparent, and only the shaft and the two arrowheads are
            // painted.
            Texture2D t = new Texture2D(32, 32, TextureFormat.RGBA32, false);
            Color none = new Color(0f, 0f, 0f, 0f);
            Color[] px = new Color[32 * 32];
            for (int i = 0; i < px.Length; i++) px[i] = none;
            Color edge = new Color(0.05f, 0.05f, 0.05f, 0.95f);
            Color fill = Color.white;
            // The shaft covers columns 6–25 and rows 14–17, with dark rows 14 and 17 outlining
            // white rows 15 and 16.
            for (int x = 6; x < 26; x++)
                for (int y = 14; y <= 17; y++)
                    px[y * 32 + x] = (y == 14 || y == 17) ? edge : fill;
            // Each step d moves one column further out and shrinks by one row on each side, so the
            // columns nearest the shaft are tallest and the heads narrow toward the tips.
            for (int d = 0; d < 7; d++)
            {
                int half = 7 - d;
                for (int y = 16 - half; y <= 16 + half; y++)
                {
                    // At d = 6 the columns are -1 and 32, which the bounds checks drop, so the
                    // outermost painted columns are 0 and 31, spanning rows 14–18.
                    int xl = 5 - d;
                    int xr = 26 + d;
                    if (xl >= 0 && xl < 32 && y >= 0 && y < 32) px[y * 32 + xl] = fill;
                    if (xr >= 0 && xr < 32 && y >= 0 && y < 32) px[y * 32 + xr] = fill;
                }
            }
            t.SetPixels(px);
            t.Apply();
            t.hideFlags = HideFlags.HideAndDontSave;
            return t;
        }

        /// <summary>字号在 PrepareDraw 中统一设置。</summary>
        public static void Lbl(Rect r, string text, GUIStyle style)
        {
            // The rect is scaled, but the text is not wrapped or clipped because of
            // ApplyTextFitting, so long text runs past the rect.
            GUI.Label(Px(r), text, style);
        }

        /// <summary>样式统一：IMGUI 中文需字体。</summary>
        public static GUIStyle StyleTitle { get { EnsureStyles(); return _title; } }
        /// <summary>
        /// Each getter calls EnsureStyles, so the first access builds every style.
        /// </summary>
        public static GUIStyle StyleLabel { get { EnsureStyles(); return _label; } }
        public static GUIStyle StyleLabelRight { get { EnsureStyles(); return _labelRight; } }
        public static GUIStyle StyleLabelActive { get { EnsureStyles(); return _labelActive; } }
        public static GUIStyle StyleLabelDim { get { EnsureStyles(); return _labelDim; } }
        public static GUIStyle StyleLabelRed { get { EnsureStyles(); return _labelRed; } }
        public static GUIStyle StyleItem { get { EnsureStyles(); return _item; } }
        public static GUIStyle StyleItemHover { get { EnsureStyles(); return _itemHover; } }
        public static GUIStyle StyleItemDisabled { get { EnsureStyles(); return _itemDisabled; } }
        public static GUIStyle StyleHint { get { EnsureStyles(); return _hint; } }
        public static GUIStyle StyleHintLeft { get { EnsureStyles(); return _hintLeft; } }
        public static GUIStyle StyleHintRight { get { EnsureStyles(); return _hintRight; } }
        public static GUIStyle StyleInput { get { EnsureStyles(); return _inputStyle; } }

        /// <summary>
        /// These styles and the three above them are all built together in EnsureStyles and never
        /// rebuilt once _stylesReady is set.
        /// </summary>
        private static GUIStyle _title, _label, _labelRight, _item, _itemHover, _itemDisabled, _hint, _inputStyle;
        private static GUIStyle _labelActive;          // active 焦点行标签：高亮色 + 加粗
        private static GUIStyle _labelDim;             // 暗色标签
        private static GUIStyle _labelRed;             // 红色标签
        private static GUIStyle _hintLeft, _hintRight; // 左对齐 + 右对齐的 footer 提示
        /// <summary>
        /// Set only at the very end of EnsureStyles, so an exception partway through means
        /// construction is tried again on the next call.
        /// </summary>
        private static bool _stylesReady;

        private static void EnsureStyles()
        {
            // 白色 1x1 texture — 供 Fill / Line 使用；被销毁后重新生成。
            if (_white == null)
            {
                _white = new Texture2D(1, 1, TextureFormat.RGBA32, false);
                _white.SetPixel(0, 0, Color.white);
                _white.Apply();
                _white.hideFlags = HideFlags.HideAndDontSave;
            }

            // The white texture check runs before this early return, so a destroyed texture is
            // recreated even after the styles are ready.
            if (_stylesReady) return;

            // 字体与样式只构造一次，字号随后由 PrepareDraw 按当前缩放校正。
            try { _font = Font.CreateDynamicFontFromOSFont(new string[]{"Microsoft YaHei UI","Microsoft YaHei","SimHei","Segoe UI","Arial"}, 16); }
            catch { _font = null; }

            // GUI.skin can only be read inside OnGUI, so the first call that builds styles has to
            // come from a GUI pass.
            _title = new GUIStyle(GUI.skin.label);
            _label = new GUIStyle(GUI.skin.label);
            _labelRight = new GUIStyle(GUI.skin.label);
            _item = new GUIStyle(GUI.skin.label);
            _itemHover = new GUIStyle(GUI.skin.label);
            _hint = new GUIStyle(GUI.skin.label);
            _inputStyle = new GUIStyle(GUI.skin.label);
            _labelActive = new GUIStyle(GUI.skin.label);
            _labelDim = new GUIStyle(GUI.skin.label);
            _labelRed = new GUIStyle(GUI.skin.label);
            _hintLeft = new GUIStyle(GUI.skin.label);
            _hintRight = new GUIStyle(GUI.skin.label);
            // If no font could be created, the styles keep the skin's default font.
            if (_font != null)
            {
                _title.font = _font; _label.font = _font; _labelRight.font = _font; _item.font = _font;
                _itemHover.font = _font; _hint.font = _font; _inputStyle.font = _font;
                _labelActive.font = _font; _labelDim.font = _font; _labelRed.font = _font;
                _hintLeft.font = _font; _hintRight.font = _font;
            }
            // These sizes are only provisional, because PrepareDraw replaces them with scaled
            // values for every style it covers.
            _title.fontSize = 17; _title.fontStyle = FontStyle.Bold;
            _label.fontSize = 14; _labelRight.fontSize = 14; _labelRight.alignment = TextAnchor.MiddleRight;
            _item.fontSize = 15; _itemHover.fontSize = 15;
            _hint.fontSize = 11; _hint.alignment = TextAnchor.LowerCenter;
            _inputStyle.fontSize = 15;
            _labelActive.fontSize = 14; _labelDim.fontSize = 14; _labelRed.fontSize = 14;
            _hintLeft.fontSize = 11; _hintLeft.alignment = TextAnchor.LowerLeft;
            _hintRight.fontSize = 11; _hintRight.alignment = TextAnchor.LowerRight;
            ApplyTextFitting(_title, TextAnchor.MiddleLeft);
            ApplyTextFitting(_label, TextAnchor.MiddleLeft);
            ApplyTextFitting(_labelActive, TextAnchor.MiddleLeft);
            ApplyTextFitting(_labelDim, TextAnchor.MiddleLeft);
            ApplyTextFitting(_labelRed, TextAnchor.MiddleLeft);
            ApplyTextFitting(_item, TextAnchor.MiddleLeft);
            ApplyTextFitting(_itemHover, TextAnchor.MiddleLeft);
            ApplyTextFitting(_inputStyle, TextAnchor.MiddleLeft);
            ApplyTextFitting(_hint, TextAnchor.LowerCenter);
            ApplyTextFitting(_hintLeft, TextAnchor.LowerLeft);
            ApplyTextFitting(_hintRight, TextAnchor.LowerRight);
            ApplyTextFitting(_labelRight, TextAnchor.MiddleRight);
            Color textIdle = new Color(0.93f, 0.96f, 1f, 1f);
            _title.normal.textColor = textIdle;
            _label.normal.textColor = new Color(0.8f, 0.88f, 0.95f, 1f);
            _labelRight.normal.textColor = new Color(0.62f, 0.8f, 0.92f, 1f);
            _item.normal.textColor = textIdle;
            _itemHover.normal.textColor = Color.white;
            _hint.normal.textColor = new Color(0.55f, 0.62f, 0.7f, 1f);
            _inputStyle.normal.textColor = new Color(0.95f, 0.98f, 1f, 1f);
            _labelActive.normal.textColor = new Color(0.7f, 0.96f, 1f, 1f);
            _labelDim.normal.textColor = new Color(0.62f, 0.72f, 0.8f, 1f);
            _labelRed.normal.textColor = new Color(1f, 0.3f, 0.3f, 1f);
            _labelActive.fontStyle = FontStyle.Bold;
            _hintLeft.normal.textColor = new Color(0.55f, 0.62f, 0.7f, 1f);
            _hintRight.normal.textColor = new Color(0.55f, 0.62f, 0.7f, 1f);
            // _itemDisabled is copied from _item after _item's font, size and alignment are set,
            // so it inherits them and only its colour differs.
            _itemDisabled = new GUIStyle(_item);
            _itemDisabled.normal.textColor = new Color(0.45f, 0.48f, 0.52f, 1f);
            ApplyTextFitting(_itemDisabled, TextAnchor.MiddleLeft);

            _stylesReady = true;
        }

        private static Font _font;
        /// <summary>
        /// With Overflow clipping and no word wrap, text stays on one line past its rect, and with
        /// rich text off any markup tags are drawn as literal text.
        /// </summary>
        private static void ApplyTextFitting(GUIStyle style, TextAnchor anchor)
        {
            style.alignment = anchor;
            style.clipping = TextClipping.Overflow;
            style.wordWrap = false;
            style.richText = false;
        }

        /// <summary>光标是否释放（可交互）。查 UICursor.locked。</summary>
        public static bool CursorFree
        {
            // If reading the lock flag throws, the cursor is treated as locked, so panels stop
            // responding to the mouse.
            get { try { return !UICursor.locked; } catch { return false; } }
        }

        /// <summary>
        /// 轮询式命中检测用的鼠标位置，换算到虚拟坐标（÷ scale，左上原点）。
        /// 用 Input.mousePosition（像素，左下原点）直接换算，不依赖 GUI.matrix。
        /// </summary>
        public static Vector2 MouseToVirtual(float scale)
        {
            Vector3 p = Input.mousePosition;
            // The y value is flipped from the bottom-left origin of Input; for example, at screen
            // height 1080, mouse (300, 1000) and scale 1.5 the result is (200, 53.33).
            return new Vector2(p.x / scale, (Screen.height - p.y) / scale);
        }

        private static int _cursorMode = -1; // -1=未初始化 / 0=默认 / 1=横向 / 2=纵向 / 3=对角
        public static int LastClickFrame = -1;

        /// <summary>
        /// A hook set from outside this class; PointerBlocked calls it on each read.
        /// </summary>
        public static System.Func<bool> PointerBlock;

        /// <summary>外部注入的指针屏蔽判定；未设置或出错时为 false。</summary>
        public static bool PointerBlocked
        {
            // A missing delegate or one that throws counts as not blocked.
            get { try { return PointerBlock != null && PointerBlock(); } catch { return false; } }
        }

        /// <summary>距离格式化：&lt;40000 按 m，&lt;2.4e6 按 AU（40000 = 1 AU），否则按 ly（2.4e6 = 1 ly）。负值按 0。</summary>
        public static string FmtDist(double u)
        {
            // With metres below 40000: 60000 prints as "1.50 AU" and 4.8e6 as "2.000 ly"; N0 adds
            // the current culture's group separators and drops the decimals.
            if (u < 0) u = 0;
            if (u < 40000.0) return u.ToString("N0") + " m";
            if (u < 2.4e6) return (u / 40000.0).ToString("0.00") + " AU";
            return (u / 2.4e6).ToString("0.000") + " ly";
        }

        public static string FmtPreset(double u)
        {
            // This uses the same metre and AU thresholds as FmtDist but never switches to ly and
            // does not clamp negatives, so 9.6e6 prints as "240.00 AU".
            if (u < 40000.0) return u.ToString("N0") + " m";
            return (u / 40000.0).ToString("0.00") + " AU";
        }

        public static string FmtSpeed(double s)
        {
            return s.ToString("N0") + " m/s";
        }

        // ------------------------------------------------------------------
        // 布局工具：估算文本宽度
        // 0x2E80 以下字符按半宽 (0.56 × fontSize)，其余（CJK 等）按全宽 (1.0 × fontSize)。
        // ------------------------------------------------------------------
        public static float EstimateTextWidth(string s, float fontSize)
        {
            if (string.IsNullOrEmpty(s)) return 0f;
            float w = 0f;
            for (int i = 0; i < s.Length; i++)
            {
                char c = s[i];
                // Characters below 0x2E80 count as 0.56 of the font size and all others as 1.0, so
                // "AB" followed by one CJK character at size 16 estimates (0.56 × 2 + 1) × 16 =
                // 33.92.
                w += c < 0x2E80 ? 0.56f : 1.0f;
            }
            return w * fontSize;
        }

        /// <summary>
        /// 把 upos 转到相对玩家的本地坐标后直接投影到屏幕（GUI 坐标，左上原点）。数据或相机缺失、在相机背后返回 false。
        /// </summary>
        public static bool ProjectLocalUPos(VectorLF3 upos, Camera cam, float screenH, out Vector2 guiPoint)
        {
            guiPoint = Vector2.zero;
            GameData gd = GameMain.data;
            if (gd == null || cam == null) return false;
            // Subtracting relativePos and applying the inverse of relativeRot expresses the point
            // in the player-relative frame the camera renders in, before narrowing to float.
            VectorLF3 uLocal = Maths.QInvRotateLF(gd.relativeRot, upos - gd.relativePos);
            Vector3 vLocal = new Vector3((float)uLocal.x, (float)uLocal.y, (float)uLocal.z);
            Vector3 sp = cam.WorldToScreenPoint(vLocal);
            // A zero or negative depth means the point is at or behind the camera plane, where the
            // x and y values are meaningless.
            if (sp.z <= 0f) return false;
            // Screen y grows upward while GUI y grows downward, so the caller-supplied screenH
            // flips it.
            guiPoint = new Vector2(sp.x, screenH - sp.y);
            return true;
        }

        /// <summary>
        /// 经虚拟映射投影 upos 并估算屏幕半径：距离 ≤ 1.5 倍半径时居中、半径取屏幕高度；
        /// 否则半径取角直径估算与场景尺寸估算的较大者。
        /// </summary>
        public static bool ProjectUPos(VectorLF3 upos, double uRadius,
            Camera cam, float halfFovTan, float screenH,
            out Vector2 guiPoint, out float pixRadius)
        {
            guiPoint = Vector2.zero;
            pixRadius = 0f;
            GameData gd = GameMain.data;
            if (gd == null || cam == null) return false;
            VectorLF3 uLocal = Maths.QInvRotateLF(gd.relativeRot, upos - gd.relativePos);
            double uDist = uLocal.magnitude;
            // A distance below 1 is raised to 1, which keeps the angle formula below away from a
            // zero or tiny distance.
            if (uDist < 1.0) uDist = 1.0;
            // Once inside 1.5 radii of the body, the body is treated as filling the view, centred
            // with a radius equal to the screen height.
            if (uDist <= uRadius * 1.5)
            {
                guiPoint = new Vector2(Screen.width * 0.5f, screenH * 0.5f);
                pixRadius = screenH;
                return true;
            }
            Vector3 virtualPos; float virtualDist;
            // The player-local offset is mapped through UniverseSimulator.VirtualMapping, and the
            // projection and scene radius below use the returned position and virtualDist.
            UniverseSimulator.VirtualMapping(uLocal.x, uLocal.y, uLocal.z, cam.transform.position, out virtualPos, out virtualDist, 1.0E+4);
            Vector3 sp = cam.WorldToScreenPoint(virtualPos);
            if (sp.z <= 0f) return false;
            guiPoint = new Vector2(sp.x, screenH - sp.y);
            // For small angles the angle is close to its tangent, so this gives the radius in
            // pixels; for example, radius 100 at distance 10000 with halfFovTan 0.5 and a 1080
            // screen gives 0.01 / 0.5 × 540 ≈ 10.8 px.
            double anglePx = System.Math.Atan2(uRadius, uDist) / halfFovTan * (screenH * 0.5);
            float sceneRadius = (float)(uRadius * virtualDist);
            float cameraDist = (virtualPos - cam.transform.position).magnitude;
            // The 1e-3 guard avoids dividing by a near-zero camera distance, and in that case this
            // estimate is 0, leaving the angular one.
            double scalePx = cameraDist > 1e-3f
                ? sceneRadius / cameraDist * (screenH * 0.5) / halfFovTan
                : 0.0;
            // The larger of the two estimates is used, so neither can shrink the marker below the
            // other.
            pixRadius = (float)System.Math.Max(anglePx, scalePx);
            return true;
        }
        /// <summary>
        /// 磁吸：窗口边缘距视口边距 &lt; dist 时吸附到边距；贴近其他窗口（others）边缘时以 gap 相邻贴靠，
        /// 并沿另一轴在 alignDist 内对齐（起点 / 终点 / 居中）。纯函数，无状态。
        /// </summary>
        public static Rect SnapRect(Rect r, float vw, float vh, Rect[] others, float dist, float margin, float gap, float alignDist)
        {
            // o keeps the unsnapped rect, so alignment along the other axis is measured from where
            // the user dragged and not from a position already snapped.
            Rect o = r;
            // The left and top margins are tested first, so when a panel is close to both edges it
            // goes to the left or top; for example, with margin 8 and dist 12, x = 15 snaps to 8.
            if (Mathf.Abs(r.x - margin) < dist) r.x = margin;
            else if (Mathf.Abs(vw - r.xMax - margin) < dist) r.x = vw - margin - r.width;
            if (Mathf.Abs(r.y - margin) < dist) r.y = margin;
            else if (Mathf.Abs(vh - r.yMax - margin) < dist) r.y = vh - margin - r.height;
            if (others == null) return r;
            for (int i = 0; i < others.Length; i++)
            {
                Rect f = others[i];
                // Rects narrower or shorter than 1 are skipped, so empty placeholders never
                // attract the panel.
                if (f.width < 1f || f.height < 1f) continue;
                // Checks use the rect as already snapped, only one of the four sides can match per
                // neighbour, and a later neighbour can override an earlier one; for example, a
                // bottom at 195 near f.y = 200 puts the bottom at 200 − gap.
                if (Mathf.Abs(r.yMax - f.y) < dist) { r.y = f.y - gap - r.height; r.x = AlignAxis(o.x, r.width, f.x, f.width, alignDist, r.x); }
                else if (Mathf.Abs(r.y - f.yMax) < dist) { r.y = f.yMax + gap; r.x = AlignAxis(o.x, r.width, f.x, f.width, alignDist, r.x); }
                else if (Mathf.Abs(r.xMax - f.x) < dist) { r.x = f.x - gap - r.width; r.y = AlignAxis(o.y, r.height, f.y, f.height, alignDist, r.y); }
                else if (Mathf.Abs(r.x - f.xMax) < dist) { r.x = f.xMax + gap; r.y = AlignAxis(o.y, r.height, f.y, f.height, alignDist, r.y); }
            }
            return r;
        }

        /// <summary>
        /// 拉伸时的边缘磁吸：只吸附正在被拖拽的边，另一边坐标不变。
        /// edge 位标志表明当前正在被拖拽的边（1=left/2=right/4=top/8=bottom）。
        /// 候选为视口边距与其他窗口的边（相邻时留 gap），取 dist 阈值内最近者。
        /// </summary>
        public static Rect SnapEdge(Rect r, int edge, float vw, float vh, Rect[] others,
            float dist, float margin, float gap)
        {
            // X 轴：右边（edge & 2）→ x + width = snapped。
            if ((edge & 2) != 0)
            {
                // The right edge starts as the best choice, and bestD starts at dist, so only
                // candidates strictly closer than dist can replace it.
                float origX = r.xMax;
                float bestX = origX;
                float bestD = dist;
                float d = Mathf.Abs(vw - margin - origX);
                if (d < bestD) { bestD = d; bestX = vw - margin; }
                if (others != null)
                {
                    for (int i = 0; i < others.Length; i++)
                    {
                        Rect f = others[i];
                        if (f.width < 1f) continue;
                        // The two candidates are stopping gap short of a neighbour's left side, or
                        // lining up with its right side; for example, x 100, width 200, f.x 310
                        // and gap 4 give 306 at distance 6, so the width becomes 206.
                        TryCandidate(origX, f.x - gap, ref bestD, ref bestX);
                        TryCandidate(origX, f.xMax, ref bestD, ref bestX);
                    }
                }
                // Only the width changes, so r.x stays fixed, and the width never drops below 1.
                r.width = Mathf.Max(1f, bestX - r.x);
            }
            // X 轴：左边（edge & 1）。
            if ((edge & 1) != 0)
            {
                // The right edge is saved first, so moving x below keeps it fixed while the width
                // absorbs the change.
                float origX = r.xMax;
                float bestX = r.x;
                float bestD = dist;
                float d = Mathf.Abs(margin - r.x);
                if (d < bestD) { bestD = d; bestX = margin; }
                if (others != null)
                {
                    for (int i = 0; i < others.Length; i++)
                    {
                        Rect f = others[i];
                        if (f.width < 1f) continue;
                        // These candidates mirror the right-edge case: sitting gap past a
                        // neighbour's right side, or lining up with its left side.
                        TryCandidate(r.x, f.xMax + gap, ref bestD, ref bestX);
                        TryCandidate(r.x, f.x, ref bestD, ref bestX);
                    }
                }
                r.x = bestX;
                r.width = Mathf.Max(1f, origX - bestX);
            }
            // Y 轴：底边（edge & 8）。
            if ((edge & 8) != 0)
            {
                // The bottom edge is handled like the right edge, with vh and the neighbours' top
                // and bottom sides.
                float origY = r.yMax;
                float bestY = origY;
                float bestD = dist;
                float d = Mathf.Abs(vh - margin - origY);
                if (d < bestD) { bestD = d; bestY = vh - margin; }
                if (others != null)
                {
                    for (int i = 0; i < others.Length; i++)
                    {
                        Rect f = others[i];
                        if (f.height < 1f) continue;
                        TryCandidate(origY, f.y - gap, ref bestD, ref bestY);
                        TryCandidate(origY, f.yMax, ref bestD, ref bestY);
                    }
                }
                r.height = Mathf.Max(1f, bestY - r.y);
            }
            // Y 轴：顶边（edge & 4）。
            if ((edge & 4) != 0)
            {
                // The top edge is handled like the left edge, keeping the bottom fixed through
                // origY.
                float origY = r.yMax;
                float bestY = r.y;
                float bestD = dist;
                float d = Mathf.Abs(margin - r.y);
                if (d < bestD) { bestD = d; bestY = margin; }
                if (others != null)
                {
                    for (int i = 0; i < others.Length; i++)
                    {
                        Rect f = others[i];
                        if (f.height < 1f) continue;
                        TryCandidate(r.y, f.yMax + gap, ref bestD, ref bestY);
                        TryCandidate(r.y, f.y, ref bestD, ref bestY);
                    }
                }
                r.y = bestY;
                r.height = Mathf.Max(1f, origY - bestY);
            }
            return r;
        }

        /// <summary>
        /// The candidates are aligned starts, aligned ends and centred, and without any within
        /// tolerance the fallback is returned; for example, orig 102, size 100 against start 100
        /// and size 300 gives distances 2, 198 and 98, so 100 wins.
        /// </summary>
        private static float AlignAxis(float orig, float size, float otherStart, float otherSize, float tolerance, float fallback)
        {
            float b = fallback;
            float bestD = tolerance;
            TryCandidate(orig, otherStart, ref bestD, ref b);
            TryCandidate(orig, otherStart + otherSize - size, ref bestD, ref b);
            TryCandidate(orig, otherStart + (otherSize - size) * 0.5f, ref bestD, ref b);
            return b;
        }

        private static void TryCandidate(float current, float candidate, ref float bestD, ref float best)
        {
            // The comparison is strict, so a candidate exactly at the threshold is rejected and on
            // a tie the earlier candidate is kept.
            float d = Mathf.Abs(candidate - current);
            if (d < bestD) { bestD = d; best = candidate; }
        }

        /// <summary>双层 1px 描边（外 + 内）。virtual 坐标。</summary>
        public static void BorderThick(Rect r, Color c)
        {
            Border(r, c);
            // The inner ring is inset by one unit on each side, and its size is clamped at 0 so
            // rects narrower than 2 don't get a negative width.
            Border(new Rect(r.x + 1f, r.y + 1f, Mathf.Max(0f, r.width - 2f), Mathf.Max(0f, r.height - 2f)), c);
        }

        public static void Tip(string text)
        {
            // Any exception from the game's popup is swallowed, so showing a tip never breaks the
            // caller's draw.
            try { UIRealtimeTip.PopupAhead(text, true, 0); } catch { }
        }
    }
}
