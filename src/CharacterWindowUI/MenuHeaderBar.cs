/*
 * Builds a titled header strip for a menu group: a textured backplate plane and a centred text
 * label, both children of a new root placed under the caller's object. The constructor creates the
 * root first because CreateTextMesh parents the label to mRoot. It calls ResetSize last because
 * that method moves both the backplate and the label. Callers place the strip through position and
 * read its size through bounds, which come only from the backplate's renderer, so the text does
 * not widen them.
 */
using UnityEngine;

namespace CharacterWindowUI
{
        public class MenuHeaderBar
        {
                private TextMesh mGroupText;
                private GameObject mRoot;
                private GameObject mBackplate;
                private MeshRenderer mMeshRenderer;

                private const string BackplateTextureLocation = "Gui/Prorotype/Shop Gui/GroupHeaderBackplate";

                public MenuHeaderBar(GameObject iRoot, float iWidth, string iText, int iLayer)
                {
                        mRoot = new GameObject("MenuHeaderBar");
                        mRoot.layer = iLayer;
                        mRoot.transform.parent = iRoot.transform;

                        mBackplate = CreateBackplate(mRoot, iLayer,out mMeshRenderer);

                        mGroupText = CreateTextMesh();
                        mGroupText.text = iText;
                        // This scale replaces the 0.0155 set inside CreateTextMesh, so the label
                        // ends up at 0.0193245.
                        mGroupText.transform.localScale = Vector3.one * 0.0193245f;

                        ResetSize(iWidth);
                }

                /// <summary>
                /// Fixed strip height. ResetSize uses it both as the backplate's z scale and to
                /// offset the content by half of it.
                /// </summary>
                private float height
                {
                        get { return 0.1f; }
                }

                public Vector3 position
                {
                        get { return mRoot.transform.position; }
                        set { mRoot.transform.position = value; }
                }

                public Bounds bounds
                {
                        // World-space bounds of the backplate alone; the label is not included.
                        get { return mMeshRenderer.bounds; }
                }                
                
                private GameObject CreateBackplate(GameObject iRoot, int iLayer, out MeshRenderer outMeshRenderer)
                {
                        GameObject result = ResourceUtils.AssemblePlaneGOFromTexture(BackplateTextureLocation, ResourceUtils.MaterialType.Gui, "Item Backplate");
                        result.layer = iLayer;
                        result.transform.parent = iRoot.transform;
                        result.transform.localPosition = Vector3.zero;
                        outMeshRenderer = result.GetComponent<MeshRenderer>();
                        return result;
                }
                
                /// <summary>
                /// Falls back to the GOTHICB font when the location is null or empty. It must run
                /// after mRoot is assigned, since it parents the label to it.
                /// </summary>
                private TextMesh CreateTextMesh(string iFountLocation = null)
                {
                        TextMesh tm;

                        if (string.IsNullOrEmpty(iFountLocation))
                        {
                                tm = ResourceUtils.CreateTextMesh("Gui/Font/GOTHICB");
                        }
                        else
                        {
                                tm = ResourceUtils.CreateTextMesh(iFountLocation);
                        }

                        // The label always goes on layer 5, not on the layer passed to the
                        // constructor.
                        tm.gameObject.layer = 5; // GUI
                        tm.transform.parent = mRoot.transform;
                        tm.transform.localScale = Vector3.one * 0.0155f;
                        tm.alignment = TextAlignment.Center;
                        tm.anchor = TextAnchor.MiddleCenter;

                        return tm;
                }

                /// <summary>
                /// The width scales the backplate in x, its y scale is 0, and the height goes into
                /// z. Backplate and label both move to y = -height/2 (0.1 gives -0.05) in the
                /// root's space, and the label sits 0.1 further toward negative z. The method can
                /// be called again later to resize the strip.
                /// </summary>
                public void ResetSize(float iWidth)
                {
                        mBackplate.transform.localScale = new Vector3(iWidth, 0f, height);
                        mBackplate.transform.localPosition = new Vector3(0f, -height * 0.5f, 0f);
                        mGroupText.transform.localPosition = new Vector3(0f, -height * 0.5f, -0.1f);
                }
        }
}
