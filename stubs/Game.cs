/*
 * Stand-in for the game's own assembly (global namespace), written from what src/ calls. It is
 * plain data that the host fills: the galaxy, the local star, the Dark Fog sector, the player and
 * the UI flags. The few pieces of logic are the maths src/ relies on: VectorLF3, the inverse
 * rotation of Maths.QInvRotateLF and the scene mapping of UniverseSimulator.VirtualMapping.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public struct VectorLF3
{
    public double x, y, z;

    public VectorLF3(double x, double y, double z) { this.x = x; this.y = y; this.z = z; }

    public double magnitude => Math.Sqrt(x * x + y * y + z * z);

    public static VectorLF3 operator -(VectorLF3 a, VectorLF3 b) => new VectorLF3(a.x - b.x, a.y - b.y, a.z - b.z);
    public static VectorLF3 operator *(VectorLF3 a, double d) => new VectorLF3(a.x * d, a.y * d, a.z * d);
}

public static class Maths
{
    /// Rotates v by the inverse of the unit quaternion q.
    public static VectorLF3 QInvRotateLF(Quaternion q, VectorLF3 v)
    {
        // v' = v + w t + u x t with t = 2 u x v, where u = -q.xyz is the conjugate's vector part.
        double ux = -q.x, uy = -q.y, uz = -q.z, w = q.w;
        double tx = 2 * (uy * v.z - uz * v.y), ty = 2 * (uz * v.x - ux * v.z), tz = 2 * (ux * v.y - uy * v.x);
        return new VectorLF3(
            v.x + w * tx + (uy * tz - uz * ty),
            v.y + w * ty + (uz * tx - ux * tz),
            v.z + w * tz + (ux * ty - uy * tx));
    }
}

public static class UniverseSimulator
{
    /// Maps a player-relative universe offset into the camera's scene. An offset farther than
    /// range from the camera is pulled in along its direction to range; virtualDist is the scene
    /// units per universe unit (1 for a near offset, which is left as it is).
    public static void VirtualMapping(double x, double y, double z, Vector3 camPos, out Vector3 virtualPos, out float virtualDist, double range)
    {
        double dx = x - camPos.x, dy = y - camPos.y, dz = z - camPos.z;
        double d = Math.Sqrt(dx * dx + dy * dy + dz * dz);
        double k = d > range ? range / d : 1.0;
        virtualPos = new Vector3((float)(camPos.x + dx * k), (float)(camPos.y + dy * k), (float)(camPos.z + dz * k));
        virtualDist = (float)k;
    }
}

public enum EStarType { MainSeqStar, GiantStar, WhiteDwarf, NeutronStar, BlackHole }
public enum ESpectrType { M, K, G, F, A, B, O, X }

public class StarData
{
    public int id;
    /// The star's own entry in the galaxy astro table.
    public int astroId;
    public int index;
    public string displayName;
    public string typeString;
    public EStarType type;
    public ESpectrType spectr;
    public float luminosity;
    public float viewRadius;
    public VectorLF3 uPosition;
    public PlanetData[] planets;
}

public class PlanetData
{
    public int id;
    public string displayName;
    public string typeString;
    public StarData star;
    public PlanetData orbitAroundPlanet;
    public float realRadius;
}

public class EnemyDFHiveSystem
{
    public int hiveAstroId;
    public string displayName;
    public StarData starData;
    public EnemyDFHiveSystem nextSibling;
    public bool isEmpty;
    public bool isPreview;
    public bool hasAnyStructureOrUnit;
}

/// One entry of an astro table; id 0 marks an empty slot.
public struct AstroData
{
    public int id;
    public float uRadius;
    public VectorLF3 uPos;
    public VectorLF3 uPosNext;
}

public class GalaxyData
{
    public StarData[] stars;
    /// Indexed by astro id.
    public AstroData[] astrosData;
}

public class SpaceSector
{
    /// Indexed by sector astro id less 1000000.
    public AstroData[] astros;
    /// The first hive of each star's chain, by star index.
    public EnemyDFHiveSystem[] dfHives;

    public static bool IsSectorAstro(int astroId) => astroId >= 1000000;
}

public class Player
{
    public bool isAlive = true;
    public VectorLF3 uPosition;
}

public class GameData
{
    public GalaxyData galaxy;
    public SpaceSector spaceSector;
    public StarData localStar;
    public Player mainPlayer;
    /// The player-relative frame the camera renders in.
    public VectorLF3 relativePos;
    public Quaternion relativeRot = Quaternion.identity;
}

public static class GameMain
{
    public static GameData data;

    public static GalaxyData galaxy => data?.galaxy;
    public static SpaceSector spaceSector => data?.spaceSector;
    public static StarData localStar => data?.localStar;
    public static Player mainPlayer => data?.mainPlayer;
}

public class UISpaceGuideEntry
{
    public Sprite hiveSprite;
}

public class UISpaceGuide
{
    public UISpaceGuideEntry entryPrefab;
}

public class UIGame
{
    public UISpaceGuide spaceGuide;
}

public class UIRoot
{
    public static UIRoot instance;
    public Canvas overlayCanvas;
    public UIGame uiGame;
}

public class UIStarmapStar
{
    public StarData star;
    public Text nameText;

    /// Not inlined, so that a Harmony patch on it takes effect.
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public void _OnLateUpdate()
    {
        if (star != null && nameText != null) nameText.text = star.displayName;
    }
}

public static class UIRealtimeTip
{
    public static void PopupAhead(string text, bool sound, int delay)
    {
        Console.WriteLine("Tip " + text);
    }
}

public static class UICursor
{
    public static bool locked;
}

public static class VFInput
{
    public static bool inFullscreenGUI;
}

public static class Localization
{
    public static bool isZHCN;
    public static bool isCJK;
}
