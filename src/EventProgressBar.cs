/*
 * Builds a horizontal progress bar under a given parent and lays it out from two contribution
 * values. The bar is made of a frame mesh stretched to the requested width, backplate planes split
 * at milestone positions, two fill planes and a right-aligned max-value label. The constructor
 * creates every object, then calls Update once to place them. Callers set globalContribution and
 * localContribution and call Update again to re-lay out the bar. Update maps the global
 * contribution through the milestones' availability points onto their bar positions, and each
 * MileStoneElement wraps one icon whose material blend value is switched on or off.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Globalization;
using UnityEngine;

public class EventProgressBar {
    private const string BackplateTextureLocation = "Gui/Prorotype/Shop Gui/ShopItem Pack New Backplate";
    /// <summary>
    /// Subtracted from mWidth to give the inner width that the fills, backplates, milestone icons
    /// and label use; a width of 1.0 gives 0.916.
    /// </summary>
    private const float BackplateMargin = 0.084f;

    private readonly float mWidth;

    private GameObject mRoot;
    private GameObject mBarFrame;
    private MeshFilter mBarFrameFilter;
    private GameObject mGlobalBar;
    private GameObject mLocalBar;
    /// <summary>
    /// Stays null when no milestones are passed, so Update and BuildBackplate both check for null
    /// before reading it.
    /// </summary>
    private MileStoneElement[] mMileStoneElements;
    private GameObject[] mBackplates;
    private TextMeshShadow mMaxValueTM;

    public EventProgressBar(GameObject iRoot, float iWidth, int iMaxValue, params MileStone[] iMileStones) {
        mWidth = iWidth;
        mRoot = new GameObject("Progress Bar");
        mRoot.transform.parent = iRoot.transform;

        mBarFrame = CreateBarFrame(mRoot, "Gui/Prorotype/Event Gui/BarBorder", out mBarFrameFilter);
        // The frame is 0.23 high and spans the full width rather than the inner width.
        mBarFrameFilter.mesh = GenerateBackplateMesh(new Vector2(iWidth, 0.23f));

        mMaxValueTM = new TextMeshShadow(null);
        mMaxValueTM.layer = 5;
        mMaxValueTM.parent = mRoot.transform;
        mMaxValueTM.anchor = TextAnchor.MiddleRight;
        mMaxValueTM.localScale *= 0.015f;
        mMaxValueTM.color = new Color32(143, 229, 03, 255);
        // The invariant culture's format is read-only, so it is cloned before the group separator
        // is changed; "#,0" with a space separator turns 12500 into "12 500 ".
        var svNumberFormat = (NumberFormatInfo) CultureInfo.InvariantCulture.NumberFormat.Clone();
        svNumberFormat.NumberGroupSeparator = " ";
        mMaxValueTM.text = iMaxValue.ToString("#,0", svNumberFormat) + " ";

        mGlobalBar = CreateBar(mRoot, "Gui/Prorotype/Event Gui/BarFill");
        mLocalBar = CreateBar(mRoot, "Gui/Prorotype/Event Gui/BarContribution");

        if (iMileStones != null && iMileStones.Length > 0) {
            // Update and BuildBackplate read this array in the given order, so milestones are
            // expected in ascending availabilityPoint and milestonePoint order.
            mMileStoneElements = iMileStones.Select(_item => new MileStoneElement(mRoot, _item)).ToArray();
        }
        // Must run after the milestone elements exist, because it splits the backplate at their
        // milestonePoint values.
        BuildBackplate(mRoot);
        Update(100.0f); // Run Once to set position and state
    }

    /// <summary>
    /// Values of 1 or more fill the bar; smaller values are mapped through the milestones.
    /// </summary>
    public float globalContribution { get; set; }
    /// <summary>
    /// Clamped to 0..1 in Update and taken as the share of the filled width drawn by the local bar.
    /// </summary>
    public float localContribution { get; set; }

    public Vector3 position {
        get { return mRoot.transform.position; }
        set { mRoot.transform.position = value; }
    }

    public Vector3 localPosition {
        get { return mRoot.transform.localPosition; }
        set { mRoot.transform.localPosition = value; }
    }

    public void Update(float iDeltaTime) {
        float vWidth = mWidth - BackplateMargin;

        // We need to calculate the visual ratio
        float vCalculatedContributionRatio = 0.0f;
        // Finds the first milestone whose availabilityPoint is at or above globalContribution and
        // interpolates linearly between it and the previous milestone, or 0 for the first one.
        // With milestones (0.2, 0.5) and (1.0, 1.0) and a contribution of 0.6, the first is
        // skipped; the ratio is (0.6-0.2)/0.8 = 0.5, which gives 0.5 + 0.5*0.5 = 0.75.
        if (globalContribution >= 1.0f) {
            vCalculatedContributionRatio = 1.0f;
        } else if (globalContribution > 0.0f && mMileStoneElements != null) {
            for (int vIndex = 0; vIndex < mMileStoneElements.Length; vIndex++) {
                MileStoneElement vMilestone = mMileStoneElements[vIndex];
                if (vMilestone.availabilityPoint < globalContribution) {
                    continue;
                }

                float vPreviousAvailabilityPoint = vIndex == 0 ? 0.0f : mMileStoneElements[vIndex - 1].availabilityPoint;
                float vCurrentAvailabilityPoint = vMilestone.availabilityPoint;
                float vAvailabilityDiff = vCurrentAvailabilityPoint - vPreviousAvailabilityPoint;
                float vAvailabilityRatio = (globalContribution - vPreviousAvailabilityPoint) / vAvailabilityDiff;

                float vPreviousMilestonePoint = vIndex == 0 ? 0.0f : mMileStoneElements[vIndex - 1].milestonePoint;
                float vCurrentMilestonePoint = vMilestone.milestonePoint;
                float vMilestoneDiff = vCurrentMilestonePoint - vPreviousMilestonePoint;

                vCalculatedContributionRatio = vPreviousMilestonePoint + vMilestoneDiff * vAvailabilityRatio;
                break;
            }
        }

        // With an inner width of 0.916, a ratio of 0.75 and a local share of 0.4, the filled width
        // is 0.687. The local part is 0.2748, and the remaining 0.4122 is drawn by the global bar.
        float vGlobalWidth = Mathf.Clamp01(vCalculatedContributionRatio) * vWidth;
        float vLocalWidth = vGlobalWidth * Mathf.Clamp01(localContribution);
        float vArbitraryWidth = vGlobalWidth - vLocalWidth;
        // The bar is centred on the root, so the left edge sits at minus half the inner width.
        float vXOffset = vWidth * -0.5f;

        // Each plane is centred half its width from its start, so the global bar starts at the
        // left edge and the local bar directly follows it. The depths 0, -0.05, -0.1 and -0.15 set
        // the stacking of backplates, bars, frame and icons.
        mGlobalBar.transform.localScale = new Vector3(vArbitraryWidth, 1.0f, 0.08f);
        mGlobalBar.transform.localPosition = new Vector3(vXOffset + vArbitraryWidth * 0.5f, 0.0f, -0.05f);

        mLocalBar.transform.localScale = new Vector3(vLocalWidth, 1.0f, 0.08f);
        mLocalBar.transform.localPosition = new Vector3(vXOffset + vArbitraryWidth + vLocalWidth * 0.5f, 0.0f, -0.05f);

        mBarFrame.transform.localPosition = new Vector3(0.0f, 0.0f, -0.1f);

        if (mMileStoneElements != null) {
            for (int vIndex = mMileStoneElements.Length - 1; vIndex >= 0; vIndex--) {
                MileStoneElement vMileStone = mMileStoneElements[vIndex];
                float vWidthOffset = vWidth * vMileStone.milestonePoint;
                // The icon's x is its milestonePoint along the inner width. Its y is raised by
                // half its rendered height plus 0.05, so it sits above the bar.
                vMileStone.localPosition = new Vector3(vXOffset + vWidthOffset, vMileStone.bounds.extents.y + 0.05f, -0.15f);
                // The icon is drawn as available while globalContribution has not passed its
                // availabilityPoint.
                vMileStone.drawAsAvailable = vMileStone.availabilityPoint >= globalContribution;
            }
        }

        // The label is anchored middle-right, so this puts its right edge at the inner bar's right
        // end.
        mMaxValueTM.localPosition = new Vector3(vWidth * 0.5f, 0.0014f, -0.1f);
    }

    /// <summary>
    /// Stretches a loaded mesh to iSize by moving only flagged vertices. Every vertex is scaled by
    /// 0.75 and shifted by half the loaded size. Vertices whose red channel is above 0.99 are also
    /// shifted by the x difference between the requested and loaded sizes, and green-flagged
    /// vertices by the y difference. The result is then recentred on iSize. Logs and returns null
    /// if the mesh fails to load.
    /// </summary>
    private Mesh GenerateBackplateMesh(Vector2 iSize) {
        // Hacks but it's fast ;)
        string vMeshLocation = "Gui/Prorotype/Popup Gui/Mesh/Popup Backplate Mesh";
        var vRawMesh = ResourceUtils.LoadMesh(vMeshLocation);
        if (vRawMesh == null) {
            Debug.LogError("Gui Popup Screen: Unable to load Mesh at " + vMeshLocation);
            return null;
        }

        var vBounds = vRawMesh.bounds;

        var vSize = iSize - new Vector2(vBounds.size.x, vBounds.size.y);

        var vVertices = vRawMesh.vertices;
        var vColors = vRawMesh.colors;
        for (int i = 0; i < vVertices.Length; i++) {
            vVertices[i] *= 0.75f;
            vVertices[i] -= new Vector3(vBounds.size.x, vBounds.size.y, 0.0f) * 0.5f;
            if (vColors[i].r > 0.99f) {
                vVertices[i] -= new Vector3(vSize.x, 0.0f, 0f);
            }
            if (vColors[i].g > 0.99f) {
                vVertices[i] -= new Vector3(0.0f, vSize.y, 0f);
            }
            vVertices[i] += new Vector3(iSize.x * 0.5f, iSize.y * 0.5f, 0f);
        }

        // Only vertices, triangles and UVs are carried over; vertex colours are not.
        var vMesh = new Mesh {
            name = "Shop Item Backpalte Mesh",
            vertices = vVertices,
            triangles = vRawMesh.triangles,
            uv = vRawMesh.uv,
        };
        return vMesh;
    }

    /// <summary>
    /// The mesh is left empty here; the caller fills it through the returned MeshFilter.
    /// </summary>
    private GameObject CreateBarFrame(GameObject iRoot, string iTextureLocation, out MeshFilter outMeshFilter) {
        GameObject vBackplate = new GameObject("Item Backplate");
        vBackplate.transform.parent = iRoot.transform;
        vBackplate.layer = 5;

        Texture2D vTexture = ResourceUtils.LoadTexture(iTextureLocation);
        Material vMaterial = ResourceUtils.LoadMaterial(ResourceUtils.MaterialType.Gui);

        var vRenderer = vBackplate.AddComponent<MeshRenderer>();
        vRenderer.material = vMaterial;
        // Reading renderer.material gives this renderer its own material instance, so the texture
        // change does not touch the shared Gui material.
        vRenderer.material.SetTexture("_MainTex", vTexture);

        outMeshFilter = vBackplate.AddComponent<MeshFilter>();

        return vBackplate;
    }

    private GameObject CreateBar(GameObject iRoot, string iTextureLocation) {
        GameObject vBar = ResourceUtils.AssemblePlaneGOFromTexture(iTextureLocation, ResourceUtils.MaterialType.Gui, "Bar");
        vBar.transform.parent = iRoot.transform;
        // Layer 5 is Unity's built-in UI layer, used by every object in this bar.
        vBar.layer = 5;

        return vBar;
    }

    /// <summary>
    /// Creates one plane per milestone, covering the span from the previous milestonePoint (0 for
    /// the first) to the current one. With an inner width of 0.916 and points 0.5 and 1.0, this
    /// gives two planes 0.458 wide centred at -0.229 and 0.229.
    /// </summary>
    private void BuildBackplate(GameObject iRoot) {
        float vInnerWidth = mWidth - BackplateMargin;

        Func<GameObject> vCreateBackplate = () => {
            var vBackplate = ResourceUtils.AssemblePlaneGOFromTexture(BackplateTextureLocation, ResourceUtils.MaterialType.Gui, "Backplate");
            vBackplate.transform.parent = iRoot.transform;
            vBackplate.layer = 5;
            return vBackplate;
        };

        // Without milestones, a single plane spans the whole inner width at the centre.
        if (mMileStoneElements == null || mMileStoneElements.Length == 0) {
            GameObject vBackplate = vCreateBackplate();
            vBackplate.transform.localPosition = new Vector3(0.0f, 0.0f, 0.0f);
            vBackplate.transform.localScale = new Vector3(vInnerWidth, 1f, 0.08f);
            mBackplates = new GameObject[] { vBackplate };
        } else {
            var vBackplateBuilder = new List<GameObject>(mMileStoneElements.Length);
            float vAvailabilityRatio = 0.0f;
            foreach (var vMilestone in mMileStoneElements) {
                var vMilestoneRatio = vMilestone.milestonePoint - vAvailabilityRatio;
                float vElementWidth = vMilestoneRatio * vInnerWidth;
                float vXOffset = vInnerWidth * -0.5f + vAvailabilityRatio * vInnerWidth + vElementWidth * 0.5f;

                var vBackplate = vCreateBackplate();
                vBackplate.transform.localPosition = new Vector3(vXOffset, 0.0f, 0.0f);
                vBackplate.transform.localScale = new Vector3(vElementWidth, 1f, 0.08f);
                vAvailabilityRatio = vMilestone.milestonePoint;
                vBackplateBuilder.Add(vBackplate);
            }
            mBackplates = vBackplateBuilder.ToArray();
        }
    }

    /// <summary>
    /// availabilityPoint is compared against globalContribution, and milestonePoint is the icon's
    /// 0..1 position along the bar.
    /// </summary>
    public class MileStone {
        public readonly string textureLocation;
        public readonly float availabilityPoint;
        public readonly float milestonePoint;

        public MileStone(string iTextureLocation, float iAvailabilityPoint, float iMilestonePoint) {
            textureLocation = iTextureLocation;
            availabilityPoint = iAvailabilityPoint;
            milestonePoint = iMilestonePoint;
        }
    }

    class MileStoneElement {
        private const float Size = 0.16f;

        private GameObject mGameObject;
        private MeshRenderer mRenderer;
        /// <summary>
        /// Starts at -1 so that the first assignment of 0 or 1 always reaches the material.
        /// </summary>
        private float mGrayScale = -1.0f;

        public float milestonePoint;

        public MileStoneElement(GameObject iRoot, MileStone iMileStone) {
            mGameObject = ResourceUtils.AssemblePlaneGOFromTexture(iMileStone.textureLocation, ResourceUtils.MaterialType.GuiGrayScale, "Mile Stone Element");
            mGameObject.transform.parent = iRoot.transform;
            mGameObject.transform.localScale *= Size;
            mGameObject.layer = 5;
            mRenderer = mGameObject.GetComponent<MeshRenderer>();
            availabilityPoint = iMileStone.availabilityPoint;
            milestonePoint = iMileStone.milestonePoint;
        }

        private float grayScale {
            set {
                // Update runs repeatedly, so an unchanged value skips the material call.
                if (mGrayScale == value) {
                    return;
                }

                mGrayScale = value;
                // mRenderer.material is this renderer's own instance, so each icon keeps its own
                // _Lerp value.
                mRenderer.material.SetFloat("_Lerp", value);
            }
        }

        public bool drawAsAvailable {
            set { grayScale = value ? 1.0f : 0.0f; }
        }

        public float availabilityPoint { get; private set; }

        public Vector3 localPosition {
            get { return mGameObject.transform.localPosition; }
            set { mGameObject.transform.localPosition = value; }
        }

        /// <summary>
        /// The renderer's world-space bounds; Update uses their y extent to lift the icon above the
        /// bar.
        /// </summary>
        public Bounds bounds {
            get { return mRenderer.bounds; }
        }
    }
}
