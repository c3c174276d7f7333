/*
 * BepInEx entry point. On load it registers its logger with Log, binds the shared config and
 * applies the star-map label patch. Each frame it passes Ui.CurrentScale() to Overview.Update, and
 * on repaint only to Overview.Draw, logging any exception instead of letting it escape.
 */
using BepInEx;
using HarmonyLib;
using UnityEngine;
using EveNavD.Core;

namespace EveNavD.Overview
{
    [BepInPlugin(Guid, "EVE-NAV-D Overview", Version)]
    public class OverviewPlugin : BaseUnityPlugin
    {
        public const string Guid = "com.prilavel.eve-nav-d";
        public const string Version = "1.0.0";

        private Harmony _harmony;

        private void Awake()
        {
            // Registered first so that errors from the patching below already reach the log.
            Log.Add(Logger);
            // Bound before patching, since the label postfix reads BaseCfg.
            BaseCfg.Bind(Config);

            try
            {
                _harmony = new Harmony(Guid);
                _harmony.PatchAll(typeof(Patch_StarmapStarLabel));
            }
            catch (System.Exception ex)
            {
                Log.Error("Failed to apply overview Harmony patches: " + ex);
            }

            Logger.LogInfo("EVE-NAV-D Overview loaded (base part).");
        }

        private void OnDestroy()
        {
            if (_harmony != null) { try { _harmony.UnpatchSelf(); } catch { } }
        }

        // ---------------- Overview drawing ----------------

        private void Update()
        {
            try { Overview.Update(Ui.CurrentScale()); }
            catch (System.Exception ex) { Log.Error("Overview.Update failed: " + ex); }
        }

        private void OnGUI()
        {
            try
            {
                // Layout and input events return here, so drawing happens once per repaint.
                if (Event.current != null && Event.current.type != EventType.Repaint) return;
                Overview.Draw(Ui.CurrentScale());
            }
            catch (System.Exception ex) { Log.Error("Overview.OnGUI failed: " + ex); }
        }
    }
}
