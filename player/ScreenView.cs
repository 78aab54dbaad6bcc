// The host's view of the screen: what the active cameras would show, as lines of text. Screen
// rectangles are in the engine's screen coordinates (pixels, origin bottom-left), as `tap` takes them.
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using UnityEngine;

public static class ScreenView
{
    public static IEnumerable<string> Describe()
    {
        // The size line always comes first, then renderers grouped by camera, then immediate-mode
        // GUI controls.
        var lLines = new List<string> { $"screen {Screen.width}x{Screen.height}" };
        // A renderer seen by several cameras is listed once, under the first active camera whose
        // mask includes its layer.
        var lListed = new HashSet<Renderer>();
        foreach (Camera lCamera in Camera.allCameras.Where(c => c.gameObject.activeInHierarchy))
        {
            foreach (Renderer lRenderer in Object.FindObjectsOfType<Renderer>())
            {
                GameObject lObject = lRenderer.gameObject;
                // Layer 5 needs bit 1 << 5 = 32 in the camera's mask.
                if (!lRenderer.enabled || (lCamera.cullingMask & (1 << lObject.layer)) == 0 || lListed.Contains(lRenderer)) continue;
                TextMesh lText = lObject.GetComponent<TextMesh>();
                bool lNamed = !lObject.name.StartsWith("New Game Object") && lObject.name != "GameObject";
                // A TextMesh is listed only with non-empty text; other renderers only when their
                // object has a name other than the engine's default ones.
                if (lText == null ? !lNamed : string.IsNullOrEmpty(lText.text)) continue;
                if (!Project(lCamera, lRenderer.bounds, out Rect lRect)) continue;
                lListed.Add(lRenderer);
                lLines.Add(lText != null
                    ? $"  text \"{lText.text.Replace("\n", "\\n")}\" {Format(lRect)}"
                    : $"  {lObject.name} {Format(lRect)}");
            }
        }
        foreach (GUI.Control lControl in GUI.drawn)
        {
            Rect lRect = lControl.rect;
            // GUI rectangles count y down from the top, so on an 800-high screen a control at y 10
            // with height 30 is reported at y 760.
            lLines.Add($"  {lControl.kind} \"{lControl.text.Replace("\n", "\\n")}\" {Format(new Rect(lRect.x, Screen.height - lRect.yMax, lRect.width, lRect.height))}");
        }
        return lLines;
    }

    /// <summary>The screen rectangle of world bounds seen by the camera; false when not on screen.</summary>
    static bool Project(Camera iCamera, Bounds iBounds, out Rect outRect)
    {
        float lMinX = float.MaxValue, lMinY = float.MaxValue, lMaxX = float.MinValue, lMaxY = float.MinValue;
        for (int i = 0; i < 8; i++)
        {
            // Bits 0, 1 and 2 of i choose the sign on x, y and z, so i from 0 to 7 visits each
            // corner once.
            Vector3 lCorner = iBounds.center + Vector3.Scale(iBounds.extents, new Vector3((i & 1) == 0 ? -1 : 1, (i & 2) == 0 ? -1 : 1, (i & 4) == 0 ? -1 : 1));
            Vector3 lPoint = iCamera.WorldToScreenPoint(lCorner);
            // One corner outside the clip range rejects the whole box, even when the rest is
            // visible.
            if (lPoint.z < iCamera.nearClipPlane || lPoint.z > iCamera.farClipPlane) { outRect = default; return false; }
            lMinX = Mathf.Min(lMinX, lPoint.x); lMaxX = Mathf.Max(lMaxX, lPoint.x);
            lMinY = Mathf.Min(lMinY, lPoint.y); lMaxY = Mathf.Max(lMaxY, lPoint.y);
        }
        outRect = new Rect(lMinX, lMinY, lMaxX - lMinX, lMaxY - lMinY);
        // A box only partly on screen still counts, and its rectangle may reach past the edges.
        return lMaxX >= 0 && lMaxY >= 0 && lMinX <= Screen.width && lMinY <= Screen.height;
    }

    /// <summary>
    /// Values are rounded to whole pixels, so 12.6 is shown as 13.
    /// </summary>
    static string Format(Rect iRect) => string.Format(CultureInfo.InvariantCulture, "at ({0:0},{1:0}) size {2:0}x{3:0}",
        iRect.x, iRect.y, iRect.width, iRect.height);
}
