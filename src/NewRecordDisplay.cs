/*
 * Builds and animates a "new record" badge under a camera: a backplate, its glow, a tilted check
 * mark with its own glow, and a localized text label. The constructor creates every piece once and
 * records each piece's starting scale. Callers call Animate to restart the sequence from time
 * zero, then call Update every frame. Update fades the pieces in, drifts and rocks them, and
 * scales them from curve assets relative to those recorded scales. Disabling the badge hides the
 * root and zeroes every alpha, so the next Animate starts invisible.
 */
using UnityEngine;
public class NewRecordDisplay
{
    /// <summary>
    /// Delay for the check. In the alpha formula it is subtracted after time is multiplied by 3, so
    /// the check starts fading in at 0.25 s. In the scale curves it is subtracted from raw time, so
    /// the check's scale lags by 0.75 s.
    /// </summary>
    private const float    CheckAppearanceDelay = 0.75f;

    private            readonly    GameObject        mRoot;
    private            readonly    GameObject        mBaseBackplate;
    private            readonly    MeshRenderer    mBaseBackplateRenderer;
    private            readonly    GameObject        mBaseGlow;
    private            readonly    MeshRenderer    mBaseGlowRenderer;
    private            readonly    GameObject        mCheckBackplate;
    private            readonly    MeshRenderer    mCheckBackplateRenderer;
    private            readonly    GameObject        mCheckGlow;
    private            readonly    MeshRenderer    mCheckGlowRenderer;
    private            readonly    TextMesh        mTextMesh;

    private            float            mBaseAlpha = 0;
    private            float            mBaseGlowAlpha = 0;
    private            float            mCheckAlpha = 0;
    private            float            mCheckGlowAlpha = 0;
    /// <summary>
    /// Starts at 0.01 rather than 0 so the constructor's textAlpha = 0 passes the setter's equality
    /// check and really writes alpha 0 to the mesh colour.
    /// </summary>
    private            float            mTextAlpha = 0.01f;
    /// <summary>
    /// Seconds since the last Animate. Every fade, drift, rock and scale curve in Update is a
    /// function of this value.
    /// </summary>
    private            float            mActivityTime = 0;
    private            float            mYPosition = 0;
    private            bool            mEnabled = true;

    private readonly AnimationCurve    mBaseGlowAnimation;
    private readonly AnimationCurve    mAnimationBackgroundScaleX;
    private readonly AnimationCurve    mAnimationBackgroundScaleY;

    /// <summary>
    /// The scales set in the constructor. Update multiplies them by curve values each frame, so the
    /// curves act as factors rather than absolute sizes.
    /// </summary>
    private readonly        Vector3            mOriginalBackplateScale;
    private readonly        Vector3            mOriginalTextMeshScale;
    private readonly        Vector3            mOriginalBaseGlowScale;
    private readonly        Vector3            mOriginalCheckScale;
    private readonly        Vector3            mOriginalCheckGlowScale;

    private                    float            mCheckAngle;

    private readonly        GameObject        mCheckRoot;

    public NewRecordDisplay( Camera iRoot )
    {
        mRoot = new GameObject( "New Record Root" );
        mRoot.transform.parent = iRoot.transform;
        mRoot.layer = 5;
    
        // The 0.1 size passed here scales the plane's default scale, but the explicit localScale
        // on the next line replaces it.
        mBaseBackplate = AssamblePlaneGameObject( mRoot, 0.1f, 
            "Gui/Prorotype/EndGame Gui/New Record Base", "Base Backplate", out mBaseBackplateRenderer );

        mBaseBackplate.transform.localScale = new Vector3( 0.9150981f, 0.338925f, 0.338925f );
        // Captured only after the explicit scale is applied, so it is the baseline Update
        // multiplies.
        mOriginalBackplateScale = mBaseBackplate.transform.localScale;
        
        mBaseGlow = AssamblePlaneGameObject( mRoot, 0.1f, 
            "Gui/Prorotype/EndGame Gui/New Record Glow", "Base Glow", out mBaseGlowRenderer );

        mBaseGlow.transform.localScale = new Vector3( 1.01126f, 0.3745404f, 0.4400849f );
        mOriginalBaseGlowScale = mBaseGlow.transform.localScale;
        
        // The check pieces share their own root, so checkAngle can rotate them together around
        // that root's origin.
        mCheckRoot = new GameObject( "Check Root" );
        mCheckRoot.transform.parent = mRoot.transform;
        mCheckRoot.layer = 5;

        mCheckBackplate = AssamblePlaneGameObject( mCheckRoot, 0.1f, 
            "Gui/Prorotype/EndGame Gui/New Record Check", "Check Backplate", out mCheckBackplateRenderer );

        mCheckBackplate.transform.localScale = new Vector3( 0.1659908f, 0.1659907f, 0.2406864f );
        mOriginalCheckScale = mCheckBackplate.transform.localScale;
        
        mCheckGlow = AssamblePlaneGameObject( mCheckRoot, 0.1f, 
            "Gui/Prorotype/EndGame Gui/New Record Check Glow", "Check Glow", out mCheckGlowRenderer );

        mCheckGlow.transform.localScale = new Vector3( 0.2253218f, 0.2071923f, 0.3004287f );
        mOriginalCheckGlowScale = mCheckGlow.transform.localScale;

        // Sets the check's starting point to the same x of -0.5 that Update uses as the centre of
        // the check's drift.
        checkLocalPosition = new Vector3( -0.5f, 0, 0 );

        mTextMesh = LoadTextMesh( mRoot );
        mTextMesh.text = TextManager.GetText( "EndGame_NewRecord" );
        // Hides the label until Update fades it in; see the 0.01 start value of mTextAlpha.
        textAlpha = 0;
        mOriginalTextMeshScale = mTextMesh.transform.localScale;
        
        mBaseGlowAnimation = CurveConfig.LoadCurveConfig( "Gui/Prorotype/EndGame Gui/NewRecordAnimations/NewRecordGlowAnimation" );
        mAnimationBackgroundScaleX = CurveConfig.LoadCurveConfig( "Gui/Prorotype/EndGame Gui/NewRecordAnimations/NewRecord_BackplateScaleX" );
        mAnimationBackgroundScaleY = CurveConfig.LoadCurveConfig( "Gui/Prorotype/EndGame Gui/NewRecordAnimations/NewRecord_BackplateScaleY" );
    }

    public bool enabled
    {
        get { return mEnabled; }
        set
        {
            // Setting the same value again does nothing, so when Animate is called on an already
            // enabled badge it only resets the timer.
            if ( value == mEnabled )
                return;

            mEnabled = value;
            mRoot.SetActive( value );

            // Zeroing the alphas on disable means a later enable shows nothing until Update fades
            // the pieces in again.
            if ( !value ) 
            {
                baseAlpha = 0;
                baseGlowAlpha = 0;
                checkAlpha = 0;
                checkGlowAlpha = 0;
                textAlpha = 0;
            }
        }
    }

    private Vector3 baseLocalPosition
    {
        get { return mBaseBackplate.transform.localPosition; }
        set
        {
            mBaseBackplate.transform.localPosition = value;
            mBaseGlow.transform.localPosition = value + new Vector3( 0, 0, 0.01f );
            // Reads baseLocalPosition after the backplate was moved, so the label follows the new
            // position with a fixed offset and tilt.
            mTextMesh.transform.localPosition = baseLocalPosition + new Vector3( -0.0179f, -0.0007f, -0.05f );
            mTextMesh.transform.localEulerAngles = new Vector3( 0, 0, 4.817544f );
        }
    }

    private Vector3 checkLocalPosition
    {
        get { return mCheckRoot.transform.localPosition; }
        set
        {
            mCheckRoot.transform.localPosition = value;
            mCheckBackplate.transform.localPosition = Vector3.zero;
            // Children are pinned to the root's origin, so all check movement comes from the root
            // itself.
            mCheckGlow.transform.localPosition = new Vector3( 0, 0, 0.01f );
        }
    }

    private float baseAlpha
    {
        get { return mBaseAlpha; }
        set
        {
            // Clamped to 0..1, and the material is touched only when the clamped value changes.
            // Once a fade saturates at 1, later frames cost no SetFloat.
            var a = Mathf.Clamp01( value );
            if ( mBaseAlpha == a )
                return;

            mBaseAlpha = a;
            mBaseBackplateRenderer.material.SetFloat( "_Alpha", a );
        }
    }

    private float baseGlowAlpha
    {
        get { return mBaseGlowAlpha; }
        set
        {
            var a = Mathf.Clamp01( value );
            if ( mBaseGlowAlpha == a )
                return;

            mBaseGlowAlpha = a;
            mBaseGlowRenderer.material.SetFloat( "_Alpha", a );
        }
    }

    private float checkAlpha
    {
        get { return mCheckAlpha; }
        set
        {
            var a = Mathf.Clamp01( value );
            if ( mCheckAlpha == a )
                return;

            mCheckAlpha = a;
            mCheckBackplateRenderer.material.SetFloat( "_Alpha", a );
        }
    }

    private float checkGlowAlpha
    {
        get { return mCheckGlowAlpha; }
        set
        {
            var a = Mathf.Clamp01( value );
            if ( mCheckGlowAlpha == a )
                return;

            mCheckGlowAlpha = a;
            mCheckGlowRenderer.material.SetFloat( "_Alpha", a );
        }
    }

    private float checkAngle
    {
        get { return mCheckAngle; }
        set
        {
            // Rotates only about z, so the check rocks within the plane of the badge.
            if ( mCheckAngle == value )
                return;

            mCheckAngle = value;
            mCheckRoot.transform.localEulerAngles = new Vector3( 0, 0, value );
        }
    }

    private float textAlpha
    {
        get { return mTextAlpha; }
        set
        {
            var a = Mathf.Clamp01( value );
            if ( mTextAlpha == a )
                return;

            mTextAlpha = a;
            mTextMesh.color = new Color( mTextMesh.color.r, mTextMesh.color.g, mTextMesh.color.b, a );
        }
    }
   

    public void Update( float iDeltaTime )
    {
        // A disabled badge neither advances time nor moves, so its timer keeps its last value
        // until Animate resets it.
        if ( !enabled )
            return;

        mActivityTime += iDeltaTime;

        // Linear fade-in that reaches 1 after one third of a second; larger values clamp to 1.
        baseAlpha = mActivityTime * 3.0f;
        textAlpha = mActivityTime * 3.0f;

        // 3t - 0.75 is at or below 0 until t = 0.25 s and reaches 1 at about t = 0.583 s.
        checkAlpha = ( mActivityTime * 3.0f ) - CheckAppearanceDelay;

        // Both glows read the same curve at the same time, tripled and clamped, so they pulse
        // together.
        baseGlowAlpha = mBaseGlowAnimation.Evaluate( mActivityTime ) * 3.0f;
        checkGlowAlpha = mBaseGlowAnimation.Evaluate( mActivityTime  ) * 3.0f;

        
        // Lerp uses the frame time as its factor, so each frame moves only that fraction toward
        // the target, easing the drift. For example, at 0.016 s per frame it moves 1.6%. The
        // PingPong target climbs from 0 to 0.03 over 6 s, then returns.
        float localX = Mathf.Lerp( baseLocalPosition.x, 
            Mathf.PingPong( mActivityTime * 0.005f, 0.03f ), iDeltaTime );

        float localY = Mathf.Lerp( baseLocalPosition.y, 
            Mathf.PingPong( mActivityTime * 0.005f, 0.02f ), iDeltaTime );

        baseLocalPosition = new Vector3( localX, localY, 0.0f );

        float checkStartLocalX = -0.5f;
        // Same easing as the base, but the phase is shifted by -0.5 and the result is centred on x
        // = -0.5.
        float checkLocalX = Mathf.Lerp( checkLocalPosition.x, 
            Mathf.PingPong( mActivityTime * 0.005f - 0.5f, 0.03f) + checkStartLocalX, iDeltaTime );
        
        float checkLocalY = Mathf.Lerp( checkLocalPosition.y,
            Mathf.PingPong( mActivityTime * 0.005f - 0.5f, 0.02f ), iDeltaTime );
    
        checkLocalPosition = new Vector3( checkLocalX, checkLocalY, 0.0f );

        // The target swings between -7.5 and 7.5 degrees: PingPong(3t, 15) takes 5 s each way. The
        // eased Lerp trails it.
        checkAngle = Mathf.Lerp( checkAngle, Mathf.PingPong( mActivityTime * 3.0f, 15) - 7.5f, iDeltaTime );
        
        var backplateScaleX = mAnimationBackgroundScaleX.Evaluate( mActivityTime );
        var backplateScaleY = mAnimationBackgroundScaleY.Evaluate( mActivityTime );

        var finalBackplateScaleX = mOriginalBackplateScale.x * backplateScaleX;
        // The backplate is scaled on x and z with y fixed at 1, so the curves' y factor drives the
        // plane's z axis.
        var finalBackplateScaleZ = mOriginalBackplateScale.z * backplateScaleY;

        mBaseBackplate.transform.localScale = new Vector3( finalBackplateScaleX, 1, finalBackplateScaleZ );

        var finalTextMeshScaleX = mOriginalTextMeshScale.x * backplateScaleX;
        var finalTextMeshScaleY = mOriginalTextMeshScale.y * backplateScaleY;
        // The label is scaled on x and y instead, so it grows with the backplate in the same
        // on-screen directions.
        mTextMesh.transform.localScale = new Vector3( finalTextMeshScaleX, finalTextMeshScaleY, 1 );
    
        var finalBaseGlowScaleX = mOriginalBaseGlowScale.x * backplateScaleX;
        var finalBaseGlowScaleZ = mOriginalBaseGlowScale.z * backplateScaleY;

        mBaseGlow.transform.localScale = new Vector3( finalBaseGlowScaleX, 1, finalBaseGlowScaleZ );

        // Evaluating the same curves 0.75 s earlier replays the backplate's scale animation on the
        // check with that delay.
        var checkScaleX = mAnimationBackgroundScaleX.Evaluate( mActivityTime - CheckAppearanceDelay );
        var checkScaleY = mAnimationBackgroundScaleY.Evaluate( mActivityTime - CheckAppearanceDelay );

        var finalCheckScaleX = mOriginalCheckScale.x * checkScaleX;
        var finalCheckScaleZ = mOriginalCheckScale.z * checkScaleY;

        mCheckBackplate.transform.localScale = new Vector3( finalCheckScaleX, 1, finalCheckScaleZ );

        var finalCheckGlowScaleX = mOriginalCheckGlowScale.x * checkScaleX;
        var finalCheckGlowScaleZ = mOriginalCheckGlowScale.z * checkScaleY;

        mCheckGlow.transform.localScale = new Vector3( finalCheckGlowScaleX, 1, finalCheckGlowScaleZ );

    }

    public void Animate()
    {
        // Restarting the timer before enabling means the first Update after Animate begins the
        // fade from zero.
        mActivityTime = 0f;
        enabled = true;
    }

    public void UpdateGuiPositions( float iYPosition )
    {
        mYPosition = iYPosition;
        // Places the root in world space at a fixed 0.057 above the given y and at z -0.1,
        // ignoring the camera parent's position.
        mRoot.transform.position = new Vector3( 0, iYPosition + 0.057f, -0.1f );
    }
    private GameObject AssamblePlaneGameObject( GameObject iRoot, float iSize, string iTextureLocation, string iName,
        out MeshRenderer iBaseBackplateRenderer )
    {
        var aGO = ResourceUtils.AssemblePlaneGOFromTexture( iTextureLocation,
                ResourceUtils.MaterialType.GuiAlpha, iName );

        aGO.transform.parent = iRoot.transform;
        aGO.layer = 5;

        aGO.transform.localScale *= iSize;
        // Returns the renderer through out so callers can keep it and set each piece's material
        // alpha.
        iBaseBackplateRenderer = aGO.GetComponent<MeshRenderer>();

        return aGO;
    }

    private TextMesh LoadTextMesh( GameObject iRoot )
    {
        //    Assamble text mesh
        var newRecordTextMesh = TextMeshCreator.Create( "Gui/Font/GOTHICB HiRes" );
        newRecordTextMesh.gameObject.layer = 5;
        newRecordTextMesh.name = "Indicator text";
        newRecordTextMesh.transform.parent = iRoot.transform;
        newRecordTextMesh.anchor = TextAnchor.MiddleCenter;
        newRecordTextMesh.alignment = TextAlignment.Center;
        newRecordTextMesh.transform.localScale = new Vector3( 0.01961128f, 0.01983754f, 0.01983754f );
        // Opaque white at creation. The textAlpha setter later rewrites only the alpha and keeps
        // these colour channels.
        newRecordTextMesh.color = new Color32( 255, 255, 255, 255 );

        return newRecordTextMesh;
    }


}
