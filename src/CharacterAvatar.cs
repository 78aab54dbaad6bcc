/*
 * Wraps one cloned character model in its own scene object tree and drives its Animator through
 * named triggers, along with rendering, layer, scale and shader switches. The constructor creates
 * an empty root, clones the model under it, assigns the material and override controller, and
 * caches the animator, the main skinned renderer, all renderers and three named bones. Most
 * Animate methods reset the triggers of competing states before setting their own, so a trigger
 * still pending from an earlier call cannot fire a transition later. Setters that touch the
 * animator or renderers return early when the value is unchanged.
 */
using System;
using UnityEngine;

public class CharacterAvatar
{
    private const bool DisableSlideForMutant = true;
    /// <summary>
    /// Multiplier used by ApplyShadow; an input of 1 reaches the shader as 0.2.
    /// </summary>
    private const float ShadowIntensity = 0.2f;

    public enum DeadAnimationType
    {
        None,
        FallBack,
        SaltoBack,
        SaltoFront,
        TripFallFront,
        Fall,
        TwistLeft,
        TwistRight,
        Slip,
    }

    public enum MaterialMode
    {
        Default,
        LightSourced,
    }

    public readonly CharacterData mData;

    /// <summary>
    /// Empty parent created per avatar; transform, layer and Destroy act on it, while scale and
    /// enable act on the cloned model beneath it.
    /// </summary>
    protected readonly GameObject mRoot;
    protected readonly GameObject mGameObject;
    protected readonly Animator mAnimator;
    protected readonly SkinnedMeshRenderer mRenderer;
    private float mRunSpeedMultiplyer;
    /// <summary>
    /// Every renderer under the root, collected once at construction; this includes the main
    /// skinned renderer, which renderingEnable also sets on its own.
    /// </summary>
    private Renderer[] mRenderingComponents;
    private bool mRenderingEnabled = true;
    protected Transform mChestBone;
    protected Transform mHeadBone;
    protected Transform mTorsoBone;
    private MaterialMode mMaterialMode;

    public CharacterAvatar(CharacterData iData, GameObject iModel, Material iMaterial, AnimatorOverrideController iController)
    {
        // The root must exist before InitializeGameObject runs, because that method parents the
        // clone under it and collects renderers through the transform property, which reads this
        // root.
        mRoot = new GameObject("Avatar Root (" + iModel.name + ")");
        mData = iData;

        mGameObject = InitializeGameObject(mRoot, iModel, iMaterial, iController, out mAnimator, out mRenderer, out mRenderingComponents);
        // Seeds the cached multiplier from the animator, so the setter's change check compares
        // against the value actually held by the controller.
        mRunSpeedMultiplyer = mAnimator.GetFloat("RunSpeedMultiplyer");

        // Each lookup yields null when the name is absent; the bone properties then fall back to
        // the root transform.
        mTorsoBone = GetBone(mGameObject.transform, "Zombie_torso_CTL");
        mChestBone = GetBone(mGameObject.transform, "Zombie_spine_skinBone_Chest");
        mHeadBone = GetBone(mGameObject.transform, "Zombie_head_headLocal");
    }

    public Animator animator
    {
        get
        {
            return mAnimator;
        }
    }

    /// <summary>
    /// Because the field starts at Default, assigning Default before any other mode leaves the
    /// shader untouched. Only the main skinned renderer gets the new shader; the other renderers
    /// keep the shader of the material assigned at construction.
    /// </summary>
    public MaterialMode materialMode
    {
        get
        {
            return mMaterialMode;
        }
        set
        {
            if (mMaterialMode == value)
            {
                return;
            }

            mMaterialMode = value;

            Shader shader = null;

            if (value == MaterialMode.Default)
            {
                shader = Shader.Find("Custom/AvatarShader");
            }
            else if (value == MaterialMode.LightSourced)
            {
                shader = Shader.Find("Custom/AvatarLightShader");
            }

            mRenderer.material.shader = shader;
        }
    }

    public int stateNameHush
    {
        get
        {
            // Reads the state on the base layer, index 0.
            return mAnimator.GetCurrentAnimatorStateInfo(0).fullPathHash;
        }
    }

    public float stateNormalizedTime
    {
        get
        {
            // The integer part counts completed loops, so 2.25 means a quarter of the way into the
            // third loop.
            return mAnimator.GetCurrentAnimatorStateInfo(0).normalizedTime;
        }
    }

    public float scale
    {
        get
        {
            // Reads only the x component; the setter always writes a uniform scale to the model,
            // not to the root.
            return mGameObject.transform.localScale.x;
        }
        set
        {
            mGameObject.transform.localScale = new Vector3(value, value, value);
        }
    }

    public Transform transform
    {
        get
        {
            return mRoot.transform;
        }
    }

    public GameObject gameObject
    {
        get
        {
            return mGameObject;
        }
    }

    public bool renderingEnable
    {
        get
        {
            return mRenderingEnabled;
        }
        set
        {
            if (value == mRenderingEnabled)
            {
                return;
            }

            mRenderingEnabled = value;

            mRenderer.enabled = value;

            if (mRenderingComponents != null)
            {
                foreach (var _renderer in mRenderingComponents)
                {
                    _renderer.enabled = value;
                }
            }
        }
    }

    /// <summary>
    /// Write-only: toggles rendering, the Animator and the active state of the model object, while
    /// the root object stays active.
    /// </summary>
    public bool enable
    {
        set
        {
            renderingEnable = value;

            mAnimator.enabled = value;
            gameObject.SetActive(value);
        }
    }

    /// <summary>
    /// Private, so SetRunSpeed is the only way in; the animator parameter is written only when the
    /// value differs.
    /// </summary>
    private float runSpeedMultiplyer
    {
        get
        {
            return mRunSpeedMultiplyer;
        }
        set
        {
            if (value == mRunSpeedMultiplyer)
            {
                return;
            }

            mRunSpeedMultiplyer = value;

            mAnimator.SetFloat("RunSpeedMultiplyer", value);
        }
    }

    public Vector3 torsoBonePosition
    {
        get
        {
            // Falls back to the root position when the torso bone was not found; the three bone
            // transform properties below follow the same rule.
            if (mTorsoBone != null)
            {
                return mTorsoBone.transform.position;
            }
            return this.transform.position;
        }
    }

    public Transform chestBoneTransform
    {
        get
        {
            if (mChestBone != null)
            {
                return mChestBone.transform;
            }
            return this.transform;
        }
    }

    public Transform headBoneTransform
    {
        get
        {
            if (mHeadBone != null)
            {
                return mHeadBone.transform;
            }
            return this.transform;
        }
    }

    public Transform torsoBoneTransform
    {
        get
        {
            if (mTorsoBone != null)
            {
                return mTorsoBone.transform;
            }
            return this.transform;
        }
    }

    public int layer
    {
        get
        {
            return mRoot.layer;
        }
        set
        {
            // Sets the root and the model, then each renderer's object; the loop reads layer back
            // from the root, which already holds the new value.
            mRoot.layer = value;
            mGameObject.layer = value;

            if (mRenderingComponents != null)
            {
                foreach (var _renderer in mRenderingComponents)
                {
                    _renderer.gameObject.layer = layer;
                }
            }
        }
    }

    public void ApplyShadow(float iValue)
    {
        // Example: an input of 0.5 sends 0.1 to the main renderer's _Shadow property.
        mRenderer.material.SetFloat("_Shadow", iValue * ShadowIntensity);
    }

    public void Destroy()
    {
        // Destroying the root also destroys the cloned model parented beneath it.
        UnityEngine.Object.Destroy(mRoot);
    }

    public void SetRunSpeed(float iSpeed)
    {
        // Example: a speed of 10 gives a multiplier of 2.27, which is pushed to the animator's
        // RunSpeedMultiplyer parameter.
        var multiplyer = iSpeed * 0.227f;
        runSpeedMultiplyer = multiplyer;
    }

    public virtual void AnimateRun(bool iForceSwitchToRunState = false)
    {
        mAnimator.ResetTrigger("Idle");
        mAnimator.SetTrigger("Run");

        if (iForceSwitchToRunState)
        {
            // Play jumps straight to the Run state instead of waiting for the trigger's
            // transition.
            mAnimator.Play("Run");
        }
    }

    public void AnimateStartRun()
    {
        mAnimator.ResetTrigger("Idle");
        mAnimator.ResetTrigger("Run");
        mAnimator.SetTrigger("RunStart");
    }

    public void AnimateIdle()
    {
        mAnimator.ResetTrigger("Run");
        mAnimator.SetTrigger("Idle");
    }

    public void AnimateRest()
    {
        mAnimator.ResetTrigger("Idle");
        mAnimator.ResetTrigger("Run");
        mAnimator.SetTrigger("Rest");
    }

    public void AnimateBounce()
    {
        mAnimator.SetTrigger("DeadBounce");
    }

    public void AnimateJump()
    {
        mAnimator.ResetTrigger("Run");
        mAnimator.ResetTrigger("Slide");
        mAnimator.SetTrigger("Jump");
    }

    public void AnimateSlide()
    {
        // Mutant characters do not slide: the call returns without touching any trigger.
        if (mData.type == CharacterData.CharacterType.Mutant)
        {
            return;
        }

        mAnimator.ResetTrigger("Jump");
        mAnimator.ResetTrigger("Run");
        mAnimator.SetTrigger("Slide");
    }

    public void AnimateSlip()
    {
        mAnimator.ResetTrigger("Run");
        mAnimator.ResetTrigger("Slide");
        mAnimator.SetTrigger("Slip");
    }

    /// <summary>
    /// Picks a trigger name from the death type; None and FallBack both map to Dead1. Fall and Slip
    /// also clear their own extra triggers. A value outside the enum, such as a cast integer,
    /// throws.
    /// </summary>
    public void AnimateDead(DeadAnimationType iDeadAnimationType = DeadAnimationType.None)
    {
        mAnimator.ResetTrigger("Run");
        mAnimator.ResetTrigger("Slide");

        var deadAnimation = string.Empty;

        switch(iDeadAnimationType)
        {
            case DeadAnimationType.None:
            case DeadAnimationType.FallBack: deadAnimation = "Dead1"; break;
            case DeadAnimationType.SaltoBack: deadAnimation = "Dead2"; break;
            case DeadAnimationType.TripFallFront: deadAnimation = "Dead3"; break;
            case DeadAnimationType.TwistLeft: deadAnimation = "Dead5"; break;
            case DeadAnimationType.TwistRight: deadAnimation = "Dead4"; break;
            case DeadAnimationType.SaltoFront: deadAnimation = "Dead6"; break;
            case DeadAnimationType.Fall:
                mAnimator.ResetTrigger("Jump");
                mAnimator.ResetTrigger("Slide");
                deadAnimation = "DeadFalling"; break;
            case DeadAnimationType.Slip:
                mAnimator.ResetTrigger("Run");
                mAnimator.ResetTrigger("Slide");
                deadAnimation = "Slip"; break;
            default: throw new ArgumentOutOfRangeException("iDeadAnimationType", iDeadAnimationType, null);
        }

        mAnimator.SetTrigger(deadAnimation);
    }

    public void AnimateMonsterPunch()
    {
        mAnimator.SetTrigger("Punch");
    }

    /// <summary>
    /// Clears only the listed pending triggers, and CatchAvatar adds its own; triggers not listed
    /// here, such as RunStart or Rest, stay as they are.
    /// </summary>
    public virtual void ResetAnimationStates()
    {
        mAnimator.ResetTrigger("Run");
        mAnimator.ResetTrigger("Slide");
        mAnimator.ResetTrigger("Slip");
        mAnimator.ResetTrigger("Idle");
        mAnimator.ResetTrigger("Jump");
        mAnimator.ResetTrigger("Dead1");
        mAnimator.ResetTrigger("Dead2");
        mAnimator.ResetTrigger("Dead3");
        mAnimator.ResetTrigger("AwakePose");
        mAnimator.ResetTrigger("DeadFalling");
    }

    public void SetAwakePose()
    {
        mAnimator.Update(0.1f); // HACK: This force unity to recalculate the bone positions

        // Play switches the base layer to AwakePose at once.
        mAnimator.Play("AwakePose");
    }

    /// <summary>
    /// Depth-first search that checks the node itself before its children; returns the first match
    /// in child order, or null when no node has that exact name.
    /// </summary>
    protected Transform GetBone(Transform iTransform, string iName)
    {
        if (iTransform.name.Equals(iName))
        {
            return iTransform;
        }

        foreach (Transform _child in iTransform)
        {
            Transform result = GetBone(_child, iName);

            if (result != null)
            {
                return result;
            }
        }

        return null;
    }

    private GameObject InitializeGameObject(GameObject iRoot, GameObject iModel, Material iMaterial, AnimatorOverrideController iController, out Animator outAnimator, out SkinnedMeshRenderer outRenderer, out Renderer[] outRenderingComponents)
    {
        // Works on a clone, so the model asset passed in is not changed.
        GameObject inst = UnityEngine.Object.Instantiate(iModel);
        inst.name = "Avatar (" + iModel.name + ")";
        inst.transform.parent = iRoot.transform;

        Animator animator = inst.GetComponent<Animator>();
        // A model without an Animator gets a fresh one, so the controller assignment below has a
        // target.
        if (animator == null)
        {
            Debug.Log("Avatar Initialization: Model (" + iModel.name + ") lacking Animator Component. This should not happen. Trying to create new one.");
            animator = inst.AddComponent<Animator>();
        }

        animator.runtimeAnimatorController = iController;

        // inst.transform.root is the avatar root made in the constructor, so the search covers the
        // whole new tree and no other object.
        SkinnedMeshRenderer renderer = inst.transform.root.GetComponentInChildren(typeof(SkinnedMeshRenderer), false) as SkinnedMeshRenderer;
        if (renderer == null)
        {
            Debug.Log("Avatar Initialization: Model (" + iModel.name + ") lacking SkinnedMeshRenderer Component. This should not happen.");
        }

        renderer.material = iMaterial;

        // transform here is this class's property, which returns the avatar root, so every
        // renderer in the new tree is collected.
        outRenderingComponents = transform.GetComponentsInChildren<Renderer>();

        // Only models whose name contains Invader are checked for a dome mesh to receive the
        // transparent material.
        var transparentMaterialOverride = iModel.name.Contains("Invader");

        if (outRenderingComponents != null)
        {
            foreach (var _renderer in outRenderingComponents)
            {
                // Every renderer, including the main skinned one, first gets the shared input
                // material; the dome's material is then replaced.
                _renderer.material = iMaterial;

                if (transparentMaterialOverride && _renderer.name.Equals("Invader_Dome_Mesh"))
                {
                    OverrideWithTransparentMaterial(_renderer);
                }
            }
        }

        outAnimator = animator;
        outRenderer = renderer;

        return inst;
    }

    private void OverrideWithTransparentMaterial(Renderer iRenderer)
    {
        // The texture is read from the current material before it is replaced, then copied onto a
        // new copy of the transparent template, so the loaded template itself stays unchanged.
        Material originalMaterial = iRenderer.material;
        Material customMaterial = new Material(ResourceUtils.LoadMaterial(ResourceUtils.MaterialType.CharacterTransparent));
        iRenderer.material = customMaterial;
        iRenderer.material.mainTexture = originalMaterial.mainTexture;
    }
}
