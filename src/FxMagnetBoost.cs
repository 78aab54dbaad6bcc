/*
 * Plays the magnet boost effect at the runner's head: five shrinking, rotating wave meshes plus a
 * glow quad, all parented to one root that follows the head bone and faces the camera. OnEnable
 * enters AnimateIn, which fades the waves in and grows the glow over 0.7 s before switching to
 * Loop. EndAnimation starts AnimateOut, which fades everything over 0.5 s and then sets
 * isReadyForRelease so the manager can pool the effect. Each wave's cycle runs on level time
 * whatever the state, while the looping sound plays only in Loop.
 */
using UnityEngine;

internal class FxMagnetBoost : FxBase
{
    class WaveWrap
    {
        /// <summary>
        /// Loaded once and shared by every wave of every instance.
        /// </summary>
        static AnimationCurve mAlphaAnimation;
        readonly GameObject mWaveGo;
        readonly MeshRenderer mWaveRenderer;
        public bool monsterMode { get; set; }
        float mAnimation;

        Quaternion mRotationFrom;
        Quaternion mRotationTo;

        float mAlpha;

        public WaveWrap(GameObject iRoot, bool iInverseRotation)
        {
            if (mAlphaAnimation == null)
            {
                mAlphaAnimation = CurveConfig.LoadCurveConfig("Various/Fx Props/Animations/BoostMagnet_WaveAlphaAnimation");
            }
            mWaveGo = LoadWave(iRoot, iInverseRotation, out mWaveRenderer);
            mRotationFrom = Quaternion.Euler(new Vector3(330, 270, 270));
            mRotationTo = Quaternion.Euler(new Vector3(30, 90, 90));
            // Inverse waves run the rotation in the opposite direction by swapping its endpoints;
            // this class only creates non-inverse waves.
            if (iInverseRotation)
            {
                Quaternion chacheTemp = mRotationFrom;
                mRotationFrom = mRotationTo;
                mRotationTo = chacheTemp;
            }
        }

        public float alpha
        {
            get
            {
                return mAlpha;
            }
            set
            {
                var clamped = Mathf.Clamp01(value);
                // Both setters write the same _Alpha value, so whichever was set last decides it.
                // The 1.3 monster-mode boost applies only through this setter, and a value equal
                // to the stored one after clamping changes nothing.
                if (mAlpha == clamped) return;
                mAlpha = clamped;
                mWaveRenderer.material.SetFloat("_Alpha", mAlphaAnimation.Evaluate(mAnimation) * 1f * mAlpha * (monsterMode? 1.3f: 1f));
            }
        }

        public float animation
        {
            get
            {
                return mAnimation;
            }
            set
            {
                var clamped = Mathf.Clamp01(value);
                if (mAnimation == clamped) return;
                mAnimation = clamped;
                mWaveRenderer.material.SetFloat("_Alpha", mAlphaAnimation.Evaluate(mAnimation) * 1f * mAlpha);
                // Over one cycle the wave shrinks from 3.6 to 0.6 while turning from mRotationFrom
                // to mRotationTo, which overrides the rotation LoadWave set.
                mWaveGo.transform.localScale = Vector3.one * Mathf.Lerp(3.6f, 0.6f, clamped);
                mWaveGo.transform.localRotation = Quaternion.Lerp(mRotationFrom, mRotationTo, clamped);
            }
        }

        GameObject LoadWave(GameObject iRoot, bool iInverse, out MeshRenderer outRenderer)
        {
            string prefabPath;
            if (!iInverse)
            {
                prefabPath = WavePrefabLocation;
            }
            else
            {
                prefabPath = WaveInversePrefabLocation;
            }
            var wavePrefab = Resources.Load(prefabPath) as GameObject;

            var wave = Object.Instantiate(wavePrefab);
            wave.transform.parent = iRoot.transform;

            wave.transform.localEulerAngles = new Vector3(270, 180, 0);
            wave.transform.localPosition = new Vector3(0, 0.031f, 0);

            outRenderer = wave.GetComponent<MeshRenderer>();
            return wave;
        }
    }

    public enum State
    {
        None,
        AnimateIn,
        Loop,
        AnimateOut
    }

    const int BrainWaves = 5;
    const float BrainWavesAnimationDuration = 1f;
    const float BrainWavesMaxAlpha = 1f;

    const float AnimateInDuration = 0.7f;
    const float AnimateOutDuration = 0.5f;


    const string WavePrefabLocation = "Various/Fx Props/Mesh/Boost_MagnetBrainWave";
    const string WaveInversePrefabLocation = "Various/Fx Props/Mesh/Boost_MagnetBrainInverseWave";

    static AnimationCurve mGlowScaleAnimation;
    readonly GameObject mRoot;
    readonly WaveWrap[] mWaves;
    readonly GameObject mGlow;
    readonly MeshRenderer mGlowRenderer;

    State mState;
    float mStateTime;
    float mGlowScale;
    SoundLooperSource mLooperSource;

    public FxMagnetBoost(GameObject iFxRoot)
    {
        if (mGlowScaleAnimation == null)
        {
            mGlowScaleAnimation = CurveConfig.LoadCurveConfig("Various/Fx Props/Animations/BoostMagnet_GlowScaleAnimation");
        }
        mRoot = new GameObject("Magnet Fx Root");
        mRoot.transform.parent = iFxRoot.transform;

        mWaves = new WaveWrap[BrainWaves];
        for (int i = 0; i < BrainWaves; i++)
        {
            mWaves[i] = new WaveWrap(mRoot, false);
        }

        mGlow = ResourceUtils.AssemblePlaneGOFromTexture("Gui/Prorotype/Popup Gui/ChestGlow_2", ResourceUtils.MaterialType.GuiColorAlpha, "Head Glow");
        // The glow starts at zero scale. Because mGlowScale also starts at 0, a glowScale of 0
        // leaves it there until AnimateIn raises the value.
        mGlow.transform.localScale *= 0;
        mGlow.transform.localEulerAngles = new Vector3(90, 0, 0);
        mGlow.transform.parent = mRoot.transform;
        mGlow.transform.localPosition = new Vector3(0, 0.031f, 0);
        mGlowRenderer = mGlow.GetComponent<MeshRenderer>();
        mGlowRenderer.material.SetFloat("_Alpha", 1);
        mGlowRenderer.material.SetColor("_Color", new Color(1f, 1, 0));

        mLooperSource = SoundSystem.CreateSoundLoop("Boost_Magnet_Loop", SoundLooperSource.Type.Sfx, null);
    }

    public override FxType type
    {
        get
        {
            return FxType.MagnetBoost;
        }
    }

    State state
    {
        get
        {
            return mState;
        }
        set
        {
            // Changing state restarts mStateTime so each phase's progress is measured from its own
            // start; setting the same state leaves the timer running.
            if (mState == value) return;
            mState = value;
            mStateTime = 0;
        }
    }

    float wavesAlpha
    {
        set
        {
            foreach (WaveWrap wave in mWaves)
            {
                wave.alpha = value;
            }
        }
    }

    float glowScale
    {
        set
        {
            if (mGlowScale == value) return;
            mGlowScale = value;
            // The curve maps progress to size, which is then scaled down by 0.16; the input itself
            // is not clamped.
            mGlow.transform.localScale = Vector3.one * mGlowScaleAnimation.Evaluate(value) * 0.16f;
        }
    }

    public override void Update(float iDeltaTime, FxManager.FxWorkParameters iWorkParameters)
    {
        base.Update(iDeltaTime, iWorkParameters);

        mStateTime += iDeltaTime;

        UpdatePosition(iDeltaTime, iWorkParameters);

        const float animationDelayOffset = 0.2f;
        for (int i = 0; i < mWaves.Length; i++)
        {
            // Waves are offset by 0.2 s each, so at level time 2.35 wave 2 sits at (2.35 - 0.4) %
            // 1 = 0.95. Early in a level the offset result goes negative, % keeps the sign, and
            // the animation setter clamps it to 0.
            float delayedAnimation = Time.timeSinceLevelLoad - animationDelayOffset * i;
            float modInDuration = delayedAnimation % BrainWavesAnimationDuration;
            float normModInDuration = modInDuration / BrainWavesAnimationDuration;
            mWaves[i].monsterMode = iWorkParameters.runnerController.isInMonsterMode;
            mWaves[i].animation = normModInDuration;
        }

        // In None the method returns before the sound line, so the looper keeps whatever state it
        // had.
        if (state == State.None)
        {
            return;
        }
        if (state == State.AnimateIn)
        {
            float t = mStateTime / AnimateInDuration;
            // Wave alpha is clamped inside WaveWrap, so progress past 1 on the final frame still
            // gives full alpha, while the glow curve receives the raw value.
            wavesAlpha = t;
            glowScale = t;
            if (t >= 1)
            {
                state = State.Loop;
            }
        }
        else if (state == State.Loop)
        {
            //ignoring
        }
        else if (state == State.AnimateOut)
        {
            float t = mStateTime / AnimateOutDuration;
            wavesAlpha = 1 - t;
            glowScale = 1 - t;
            // This is the only place in the class that marks the effect finished, and it is
            // reached after EndAnimation.
            isReadyForRelease = t >= 1;
        }

        // The sound loops only during Loop; AnimateIn and AnimateOut silence it.
        mLooperSource.enabled = state == State.Loop;
    }

    void UpdatePosition(float iDeltaTime, FxManager.FxWorkParameters iWorkParameters)
    {
        Transform headTransform = iWorkParameters.runnerController.avatar.headBoneTransform;
        mRoot.transform.position = headTransform.position;
        // Pointing the root at the camera keeps the flat waves and the glow facing the viewer.
        mRoot.transform.LookAt(iWorkParameters.sceneCamera.cameraTransform.position);
    }

    GameObject LoadWave(GameObject iFxRoot, out MeshRenderer outRenderer)
    {
        var wavePrefab = Resources.Load(WavePrefabLocation) as GameObject;

        var wave = Object.Instantiate(wavePrefab);
        wave.transform.parent = iFxRoot.transform;

        wave.transform.localEulerAngles = new Vector3(270, 180, 0);
        wave.transform.localPosition = new Vector3(0, 0.031f, 0);

        outRenderer = wave.GetComponent<MeshRenderer>();
        return wave;
    }

    public void EndAnimation()
    {
        state = State.AnimateOut;
    }

    public override void OnEnable(FxManager.FxWorkParameters iWorkParameters, object[] iCustomParameters)
    {
        base.OnEnable(iWorkParameters, null);
        // Custom parameters are ignored. Restarting from AnimateIn resets mStateTime unless the
        // effect was already in AnimateIn.
        state = State.AnimateIn;
        SoundSystem.PlayAudioClipGroup("Boost_Magnet_Start", 1f);
        mRoot.SetActive(true);
    }

    public override void OnDisable()
    {
        base.OnDisable();
        mLooperSource.enabled = false;
        // Deactivating the root hides the waves and glow while the instance sits in the pool; the
        // state is left as it is until the next OnEnable.
        mRoot.SetActive(false);
    }
}
