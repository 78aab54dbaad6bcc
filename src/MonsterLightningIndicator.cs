/*
 * Shows charges as a row of five lamps: MonsterLightningIndicator owns a root with five
 * ChargeElement planes, and its displayedCharges setter switches the first N lamps on and the rest
 * off. Each ChargeElement loads an on and an off texture and swaps its material texture only when
 * its state actually changes.
 */
using UnityEngine;

public class MonsterLightningIndicator
{
    private const int MaxCharges = 5;
    private const float Width = 0.65f;

    // Members
    private GameObject mRoot;
    private ChargeElement[] mCharges;

    private int mDisplayedCharges;

    // Properties
    public Vector3 localPosition { get { return mRoot.transform.localPosition; } set { mRoot.transform.localPosition = value; } }
    public int displayedCharges
    {
        get
        {
            return mDisplayedCharges;
        }

        set
        {
            if (mDisplayedCharges == value)
            {
                return;
            }
            mDisplayedCharges = value;

            // With value 3, lamps 0 to 2 turn on and lamps 3 and 4 turn off; values above 5 light
            // all five and values of 0 or below light none.
            for (int i = 0; i < mCharges.Length; i++)
            {
                if(i < value)
                {
                    mCharges[i].lightOn = true;
                } 
                else
                {
                    mCharges[i].lightOn = false;
                }
            }
        }
    }

    public MonsterLightningIndicator(GameObject iRoot)
    {
        mRoot = new GameObject("Lightning Charge Indicator");
        mRoot.transform.parent = iRoot.transform;
        mRoot.layer = 5;

        mCharges = new ChargeElement[MaxCharges];
        // Lamps sit 0.13 apart at x of about -0.256, -0.126, 0.004, 0.134 and 0.264.
        float posX = -0.25628465f;
        float offset = 0.13f;

        for(int i = 0; i < MaxCharges; i++)
        {
            mCharges[i] = new ChargeElement(mRoot);
            mCharges[i].localPosition = new Vector3(posX, 0, 0);

            posX += offset;
        }
    }
}

public class ChargeElement
{
    private GameObject mGameObject;
    private Texture2D mTextureOn;
    private Texture2D mTextureOff;
    /// <summary>
    /// Starts false to match the off texture the plane is built with, so the first request for off
    /// changes nothing.
    /// </summary>
    private bool mLightOn;

    private MeshRenderer mRenderer;


    // Properties
    public bool lightOn 
    {
        get
        {
            return mLightOn;
        }
        set
        {
            if(mLightOn == value)
            {
                return;
            }

            mLightOn = value;
                       
            Texture2D texture;

            if(value)
            {
                texture = mTextureOn;
            } 
            else
            {
                texture = mTextureOff;
            }

            // Renderer.material gives this renderer its own material instance, so changing one
            // lamp's texture leaves the other lamps alone.
            mRenderer.material.SetTexture("_MainTex", texture);
        }
    }

    public Bounds bounds { get { return mRenderer.bounds; } }
    public Vector3 localPosition { get { return mGameObject.transform.localPosition; } set { mGameObject.transform.localPosition = value; } }


    public ChargeElement(GameObject iRoot)
    {
        mTextureOn = ResourceUtils.LoadTexture("Gui/Prorotype/Run Gui/StatusIndicators/StatusIndicator_Mutation_Full");
        mTextureOff = ResourceUtils.LoadTexture("Gui/Prorotype/Run Gui/StatusIndicators/StatusIndicator_Mutation_Empty_Glow");
        mGameObject = ResourceUtils.AssemblePlaneGOFromTexture(mTextureOff, ResourceUtils.MaterialType.Gui, "Energy Element");
        mGameObject.transform.parent = iRoot.transform;
        // Multiplies whatever scale the assembled plane already has instead of setting an absolute
        // scale.
        mGameObject.transform.localScale *= 0.16f;
        mGameObject.layer = 5;



        mRenderer = mGameObject.GetComponent<MeshRenderer>();
    }
}
