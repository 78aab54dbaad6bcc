/*
 * Wraps one GameObject with a mesh, renderer and box collider as a clickable GUI element. Both
 * constructors end in Initialize(GameObject, Mesh); the string form first loads a mesh prefab by
 * name. Textures are stored per state and pushed into the renderer's material when the state or
 * the base texture changes. Raycast tests the collider, plays a sound on a hit and reports whether
 * it hit. The size, collider size, position and local position setters check for a destroyed
 * object first, so they do nothing after Destroy.
 */
using UnityEngine;


public class GuiButton : IPositionable
{
    /// <summary>
    /// Visual state of the button. None is the default and shows the base texture.
    /// </summary>
    public enum State
    {
        None,
        Pressed,
        Hover,
    }

    private const string DefaultSoundClip = "GUI_Button_Open";
    private const string DefaultMesh = "Mesh_Button_Square";
    private const string BtnMaterialLocation = "Materials/Gui/Plane Gui Material";

    private GameObject mGameObject;
    private Collider mCollider;
    private MeshRenderer mRenderer;

    private Texture2D mTexture = null;
    private Texture2D mTexturePressed = null;
    private Texture2D mTextureHover = null;

    private float mSize = 1.0f;
    private State mState = State.None;
    /// <summary>
    /// Played on every successful Raycast; a null or empty name silences it.
    /// </summary>
    private string mSoundClipOnRaycast = DefaultSoundClip;
    private bool mEnable = true;


    //*************************************************************************************************
    public GuiButton(GameObject iGORoot, string iMeshName = null)
    {
        Initialize(iGORoot, iMeshName);
    }

    //*************************************************************************************************
    public GuiButton(GameObject iGORoot, Mesh iMesh)
    {
        Initialize(iGORoot, iMesh);
    }

    //*************************************************************************************************
    public bool enabled
    {
        get { return mEnable; }
        set
        {
            // Only the renderer is toggled and the collider stays in place; Raycast checks this
            // flag instead.
            if (mEnable == value)
            {
                return;
            }

            mEnable = value;
            mRenderer.enabled = value;
        }
    }

    //*************************************************************************************************
    public float size
    {
        get { return mSize; }
        set
        {
            if (mSize == value)
            {
                return;
            }

            // Unity's overloaded == reports a destroyed GameObject as null, so after Destroy the
            // setter returns without updating mSize.
            if (mGameObject == null) //Destroyed
            {
                return;
            }

            // Sets a uniform scale, which discards any aspect correction from
            // ApplyTextureProportionalSize; that call must be repeated afterwards.
            mGameObject.transform.localScale = new Vector3(value, value, value);
            mSize = value;
        }
    }

    //*************************************************************************************************
    public float colliderSizeMuliplyer
    {
        set
        {
            if (mGameObject == null) //Destroyed
            {
                // The cast always finds a BoxCollider because Initialize adds one. The value
                // replaces the collider's size on all three axes.
                return;
            }

            (mCollider as BoxCollider).size = new Vector3(value, value, value);
        }
    }

    //*************************************************************************************************
    public string soundClipOnRaycast
    {
        set { mSoundClipOnRaycast = value; }
    }

    //*************************************************************************************************
    public Texture2D texture
    {
        get { return mTexture; }
        set
        {
            mTexture = value;
            // Applied at once whatever the current state, so setting it while Pressed or Hover
            // shows the base texture until the state changes again.
            SetTexture(value);
        }
    }

    //*************************************************************************************************
    public Texture2D texturePressed
    {
        get { return mTexturePressed; }
        set
        {
            // Only stored; it is shown the next time state becomes Pressed.
            mTexturePressed = value;
        }
    }

    //*************************************************************************************************
    public Vector3 position
    {
        get { return mGameObject.transform.position; }
        set
        {
            if (mGameObject == null) //Destroyed
            {
                return;
            }
            mGameObject.transform.position = value;
        }
    }

    //*************************************************************************************************
    public Vector3 localPosition
    {
        get { return mGameObject.transform.localPosition; }
        set
        {
            if (mGameObject == null) //Destroyed
            {
                return;
            }
            mGameObject.transform.localPosition = value;
        }
    }

    //*************************************************************************************************
    public Vector3 rotation
    {
        get { return mGameObject.transform.eulerAngles; }
        set { mGameObject.transform.eulerAngles = value; }
    }

    //*************************************************************************************************
    public Vector3 localEulerAngles
    {
        get { return mGameObject.transform.localEulerAngles; }
        set { mGameObject.transform.localEulerAngles = value; }
    }

    //*************************************************************************************************
    public Vector3 localScale
    {
        get { return mGameObject.transform.localScale; }
        set { mGameObject.transform.localScale = value; }
    }

    //*************************************************************************************************
    public Bounds bounds
    {
        // World-space bounds of the renderer. GuiSoundButtons uses these for layout.
        get { return mRenderer.bounds; }
    }

    //*************************************************************************************************
    public int layer
    {
        get { return mGameObject.layer; }
        set { mGameObject.layer = value; }
    }

    //*************************************************************************************************
    public Material material
    {
        get { return mRenderer.material; }
        set { mRenderer.material = value; }
    }

    //*************************************************************************************************
    public string buttonName
    {
        get { return mGameObject.name; }
        set { mGameObject.name = value; }
    }

    //*************************************************************************************************
    public State state
    {
        get
        {
            return mState;
        }

        set
        {
            // The same-value early return avoids reapplying the texture on every assignment.
            if (value == mState)
            {
                return;
            }

            mState = value;
            switch (value)
            {
                case State.None:
                    // With no base texture, the material keeps whatever texture it already had.
                    if (mTexture != null)
                    {
                        SetTexture(mTexture);
                    }
                    break;

                case State.Pressed:
                    // Falls back to the base texture when no pressed texture has been set.
                    SetTexture(mTexturePressed ?? mTexture);
                    break;

                case State.Hover:
                    // When no hover texture is set, Hover shows the base texture.
                    SetTexture(mTextureHover ?? mTexture);
                    break;

                default:
                    // Reached only for values cast from integers outside the three members.
                    throw new System.ArgumentOutOfRangeException("value", value, null);
            }
        }
    }

    //*************************************************************************************************
    public GameObject gameObject
    {
        get { return mGameObject; }
    }

    //*************************************************************************************************
    public void ApplyTextureProportionalSize()
    {
        Texture iTexture = texture;
        if (iTexture == null)
        {
            return;
        }

        // Stretches x by the texture's width/height. A 256×128 texture with size 0.125 gives a
        // scale of (0.25, 0.125, 0.125). Call this after setting size, because setting size later
        // resets the scale to uniform.
        float lTexAspectRatio = ((float)iTexture.width / iTexture.height);
        localScale = new Vector3(lTexAspectRatio * mSize, mSize, mSize);
    }

    //*************************************************************************************************
    public void Destroy()
    {
        // Unity destroys the object at the end of the frame; afterwards mGameObject compares equal
        // to null.
        Object.Destroy(mGameObject);
    }

    //*************************************************************************************************
    public bool Raycast(Ray iRay)
    {
        // A disabled button never reports a hit and stays silent.
        if (!enabled)
        {
            return false;
        }

        RaycastHit lHit;
        // Hits more than 100 units along the ray are ignored.
        if (mCollider != null && mCollider.Raycast(iRay, out lHit, 100))
        {
            if (!string.IsNullOrEmpty(mSoundClipOnRaycast))
            {
                SoundSystem.PlayAudioClipGroup(mSoundClipOnRaycast, 0.5f);
            }

            return true;
        }

        return false;
    }

    //*************************************************************************************************
    private void SetTexture(Texture2D iTexture)
    {
        // Reading Renderer.material gives this renderer its own material copy on first use, so the
        // texture change does not reach other buttons loaded with the same material.
        mRenderer.material.SetTexture("_MainTex", iTexture);
    }

    //*************************************************************************************************
    private void Initialize(GameObject iGORoot, string iMeshName = null)
    {
        // The mesh name resolves under the Resources path "GUI/Mesh/"; a null name uses
        // DefaultMesh.
        string lMeshName = iMeshName ?? DefaultMesh;

        GameObject lMeshContainer = Resources.Load("GUI/Mesh/" + lMeshName) as GameObject;
        Mesh lMesh = lMeshContainer != null ? lMeshContainer.GetComponent<MeshFilter>().sharedMesh : null;
        if (lMesh == null)
        {
            Debug.LogError("Button Initialization: Unable to load Button Mesh at (" + "GUI/Mesh/" + lMeshName + ").");
            // Returns without building the GameObject, so mGameObject, mRenderer and mCollider
            // stay null.
            return;
        }

        Initialize(iGORoot, lMesh);
    }

    //*************************************************************************************************
    private void Initialize(GameObject iGORoot, Mesh iMesh)
    {
        if (iMesh == null)
        {
            // Only logs the error; the object is still built, with no mesh.
            Debug.LogError("GuiButton Unable to Initialize: Mesh is null");
        }

        //Create GO with required Components
        mGameObject = new GameObject();
        mGameObject.name = "Button";
        mGameObject.AddComponent<MeshFilter>().mesh = iMesh;
        // Layer 5 is Unity's built-in UI layer, which every GUI object in these files uses.
        mGameObject.layer = 5;
        // With a null root, the button is created at the top level of the scene.
        mGameObject.transform.parent = iGORoot != null ? iGORoot.transform : null;

        //Setup Material
        mRenderer = mGameObject.AddComponent<MeshRenderer>();
        Material lMaterial = Resources.Load(BtnMaterialLocation) as Material;
        mRenderer.material = lMaterial;

        // Added after the mesh and renderer exist, so Unity fits the collider to the mesh;
        // colliderSizeMuliplyer can replace that size later.
        mCollider = mGameObject.AddComponent<BoxCollider>();

        //Set Default Rotation
        mGameObject.transform.eulerAngles = new Vector3(90, 180, 0);
    }
}
