/*
 * Builds and drives the decoration behind a character preview: a platform plane, a sun-ray
 * backplate, a lock plane, gold and pink glow planes and a dust particle system, all parented
 * under one container created beneath the given root. The constructor loads every asset once.
 * After that, the mode setter swaps the backplate texture, rescales platform and backplate from
 * the sizes captured at construction, and toggles the glows and dust, while lockEnabled shows or
 * hides the lock. UpdateGuiPositions places every piece relative to the avatar's foot point, and
 * Update advances the alpha pulse that AnimateUpgrade restarts.
 */
using UnityEngine;

namespace CharacterWindowUI
{
    /// <summary>
    /// Two controllers/animators game object, the platfrom and background behind character 
    /// </summary>
    public class AvatarBackpalte
    {
        /// <summary>
        /// Resources paths loaded once in the constructor; the three background textures are later
        /// swapped by the mode setter, while each glow keeps the texture and mesh it was built
        /// with.
        /// </summary>
        private const string PlatformTextureLocation = "Gui/Prorotype/CharacterWindow/Character/Platform";
        private const string LockTextureLocation = "Gui/Prorotype/CharacterWindow/Character/Lock";
        private const string PlatformParticles = "Gui/Prorotype/CharacterWindow/Character/Platform Particles";
        private const string PlatformDustParticles = "Gui/Prorotype/CharacterWindow/Character/PlatformDust Particles";
        private const string BackplateTextureLocationBlue = "Gui/Prorotype/CharacterWindow/Character/BackgroundBlue";
        private const string BackplateTextureLocationPink = "Gui/Prorotype/CharacterWindow/Character/BackgroundPink";
        private const string BackplateTextureLocationGold = "Gui/Prorotype/CharacterWindow/Character/BackgroundGold";
        private const string BackplateGlowLocationMesh = "Gui/Prorotype/CharacterWindow/Character/BackplateGlowMesh";
        private const string PlatformGlowMeshLocation = "Gui/Prorotype/CharacterWindow/Character/PlatformGlowMesh";
        private const string PlatformGlowMeshMutantLocation = "Gui/Prorotype/CharacterWindow/Character/PlatformGlowMutantMesh";
        private const string PlatformGlowGoldTextureLocation = "Gui/Prorotype/CharacterWindow/Character/PlatformGlow_Gold";
        private const string PlatformGlowPinkTextureLocation = "Gui/Prorotype/CharacterWindow/Character/PlatformGlow_Pink";

        /// <summary>
        /// Picks background texture, size and glows; Purple uses the pink texture and pink glow,
        /// and None has no case of its own, so the mode setter treats it like Blue.
        /// </summary>
        public enum Mode
        {
            None,
            Blue,
            Purple,
            Gold
        }

        /// <summary>
        /// Used twice: as the platform's world z in UpdateGuiPositions and as the Blue scale
        /// multiplier in the mode setter.
        /// </summary>
        private const float Depth = 0.9f;
		/// <summary>
		/// Pulse length in seconds; Update divides elapsed time by it to get the 0..1 curve
		/// position.
		/// </summary>
		private const float UpgradeAnimationDuration = 0.4f;

        /// <summary>
        /// Gui container
        /// </summary>
        private GameObject mRoot;
		
		/// <summary>
		/// Platform game object, the get from the base resource texture
		/// </summary>
		private GameObject mPlatform;
		
		/// <summary>
		/// Backplate game object, form texture
		/// </summary>
		private GameObject mBackplate;
		
		/// <summary>
		/// AvatarBackpalte class Bacplate mode
		/// </summary>
		private Mode mMode;

		private GameObject mParticles;

		/// <summary>
		/// Lock GameObject load like a texture
		/// </summary>
		private GameObject mLock;

		/// <summary>
		/// Kept loaded so the mode setter can switch the backplate's _MainTex without loading
		/// again.
		/// </summary>
		private Texture2D mBackplateBlue;
		private Texture2D mBackplatePink;
		private Texture2D mBackplateGold;
		private MeshRenderer mBackplateRenderer;
		
		/// <summary>
		/// Paltfrom size assigned to it when created, later serves as base for all scale computations
		/// </summary>
		private Vector3 mPlatformOriginalScale;
		
		/// <summary>
		/// Backplate size after texture is applied, serves as base for scale computations
		/// </summary>
		private Vector3 mBackplateOriginalScale;

        private GameObject mDustParticles;
        private GameObject mPanelGlowGold;
        private GameObject mPanelGlowPink;

        /// <summary>
        /// Pulse state: AnimateUpgrade sets the flag and zeroes the timer, and Update clears the
        /// flag once the timer reaches the duration.
        /// </summary>
        private bool mUpgradeAnimation;
        private float mUpgradeAnimationTime;

		/// <summary>
		/// Rises from 0 to 1 at the halfway point and back to 0, so the multiplier in Update runs
		/// 1, 2, 1 over the pulse.
		/// </summary>
		private AnimationCurve mAnimationCurve =
			new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(0.5f, 1f), new Keyframe(1f, 0f));

        /// <summary>
        /// iBackplateScale enlarges the platform and both glows on all axes but the backplate along
        /// x only; iMutantMode only chooses which glow mesh is loaded.
        /// </summary>
        public AvatarBackpalte(GameObject iRoot, int iGuiLayer, float iBackplateScale, bool iMutantMode)
        {
            mRoot = iRoot.CreateChild("Avatar Backplates");
			mRoot.layer = iGuiLayer;

			mPlatform = ResourceUtils.AssemblePlaneGOFromTexture(PlatformTextureLocation,
                ResourceUtils.MaterialType.GuiAlpha,
				"Character Platform");
			mPlatform.transform.parent = mRoot.transform;
			mPlatform.layer = iGuiLayer;
            mPlatform.transform.localScale *= 0.1509455f * iBackplateScale; //Magic value, picked by making the size match the backplate as visually seen in scene.

			mPlatformRenderer = mPlatform.GetComponent<MeshRenderer>();
			mPlatformRenderer.material.SetFloat("_Alpha", 1.0f);
			// Captured after the size multiplier so mode changes multiply from it instead of
			// compounding: switching Gold then Blue gives 0.9 of this value, not 1.1 × 0.9.
			mPlatformOriginalScale = mPlatform.transform.localScale;

            GameObject particlesPrefab = (GameObject)Resources.Load(PlatformDustParticles);
		    GameObject particlesGo = UnityEngine.Object.Instantiate(particlesPrefab) as GameObject;
            particlesGo.transform.parent = mRoot.transform;
            particlesGo.transform.localPosition = Vector3.zero;
            particlesGo.transform.localScale = Vector3.one;
			particlesGo.transform.localEulerAngles = new Vector3(280f, 180f, 0f);
            mDustParticles = particlesGo;

			//Backplates
			mBackplateBlue = ResourceUtils.LoadTexture(BackplateTextureLocationBlue);
			mBackplatePink = ResourceUtils.LoadTexture(BackplateTextureLocationPink);
			mBackplateGold = ResourceUtils.LoadTexture(BackplateTextureLocationGold);

            // The backplate starts with the blue texture; its mesh is then replaced by the glow
            // mesh while the material built for the texture stays.
            mBackplate = ResourceUtils.AssemblePlaneGOFromTexture(mBackplateBlue,
                ResourceUtils.MaterialType.ColorizedVertexGlow,
                "Character Backpalte");

            //make it look like sun rays
            mBackplate.GetComponent<MeshFilter>().mesh = ResourceUtils.LoadMesh(BackplateGlowLocationMesh);

			mBackplate.transform.parent = mRoot.transform;
			mBackplate.layer = iGuiLayer;
            // Only x is widened by iBackplateScale; y and z keep the size the plane got from its
            // texture.
            mBackplate.transform.localScale = new Vector3(mBackplate.transform.localScale.x * iBackplateScale,
                mBackplate.transform.localScale.y , mBackplate.transform.localScale.z);
			mBackplateOriginalScale = mBackplate.transform.localScale;
			mBackplateRenderer = mBackplate.GetComponent<MeshRenderer>();

            //add lock go
            mLock = ResourceUtils.AssemblePlaneGOFromTexture(LockTextureLocation,
                ResourceUtils.MaterialType.Gui,
                "Lock Backpalte");
            mLock.transform.parent = mRoot.transform;
		    mLock.layer = iGuiLayer;
            mLock.transform.localScale *= 0.22f;

		    //big glow under platform
		    string meshLocation = iMutantMode ? PlatformGlowMeshMutantLocation : PlatformGlowMeshLocation;
            // Gold glow at alpha 0.85 and pink at 0.7; both use the mesh picked above, and the
            // mode setter shows at most one of them.
            mPanelGlowGold = CreateGlowPlatform(mRoot,0.85f,iBackplateScale,PlatformGlowGoldTextureLocation,meshLocation);
            mPanelGlowPink = CreateGlowPlatform(mRoot,0.7f,iBackplateScale,PlatformGlowPinkTextureLocation,meshLocation);
		}

        //creates platform glow
	    private static GameObject CreateGlowPlatform(GameObject iRoot, float iAlpha, float iBackplateScale, string iTextureLocation, string iMeshLocation)
	    {
            //create game object
            GameObject glowGo = ResourceUtils.AssemblePlaneGOFromTexture(iTextureLocation,
                ResourceUtils.MaterialType.ColorizedVertexGlow,
                "Assembled GameObject");
            //setup mesh
            glowGo.GetComponent<MeshFilter>().mesh = ResourceUtils.LoadMesh(iMeshLocation);
            //reparent to root & set layer
	        glowGo.SetChildOf(iRoot);
            //resize
            glowGo.transform.localScale = new Vector3(0.5f, 0.77f, 0.68f)* iBackplateScale;

            //apply shader parameters
            MeshRenderer glowRenderer = glowGo.GetComponent<MeshRenderer>();
            // Reading .material gives each glow its own material instance, so these values set on
            // one glow do not change the other.
            glowRenderer.material.SetFloat("_Alpha", iAlpha);
            glowRenderer.material.SetFloat("_WaveAlpha", 1);
            glowRenderer.material.SetFloat("_Speed", -0.3f);
            glowRenderer.material.SetVector("_WaveLength", new Vector4(2, 0.2f));

	        return glowGo;
	    }

	    /// <summary>
	    /// Cached so Update can pulse the platform's _Alpha every frame.
	    /// </summary>
	    private MeshRenderer mPlatformRenderer;
		
		/// <summary>
		/// Starts true, and the setter ignores equal values, so a first lockEnabled = true never
		/// touches mLock.
		/// </summary>
		private bool mLockEnabled = true;
		
        public Mode mode
        {
            get { return mMode; }
            set
            {
                // mMode starts as None, so assigning None first changes nothing; a later None
                // takes the Blue branch with its texture and 0.9 scale.
                if (mMode == value) return;
                mMode = value;


			    Texture2D texture;
			    float scaleMul;
                switch (value)
                {
                    // scaleMul per mode: Blue 0.9, Purple 1, Gold 1.1.
                    default:
                    case Mode.Blue:
				    texture = mBackplateBlue;
				    scaleMul = Depth;
                        break;

                    case Mode.Purple:
				    texture = mBackplatePink;
				    scaleMul = 1f;
                        break;

                    case Mode.Gold:
                        texture = mBackplateGold;
					    scaleMul = 1.1f;
					    break;
			    }

                //set glow
			    mPanelGlowPink.SetActive(value == Mode.Purple);
			    mPanelGlowGold.SetActive(value == Mode.Gold);
                mDustParticles.SetActive(value == Mode.Gold);
                //apply texture & scale
                mPlatform.transform.localScale = mPlatformOriginalScale * scaleMul;

			    mBackplate.transform.localScale = new Vector3(mBackplateOriginalScale.x * scaleMul,
                    mBackplateOriginalScale.y, mBackplateOriginalScale.z);
                mBackplateRenderer.material.SetTexture("_MainTex", texture);
            }
        }

        public bool lockEnabled
        {
			get { return mLockEnabled; }
            set
            {
                // Only a real change reaches mLock.SetActive.
                if (mLockEnabled == value) return;
                mLockEnabled = value;
			    mLock.SetActive(value);
            }
        }
		
		
		public void Update (float iDeltaTime)
		{
			// Does nothing until AnimateUpgrade sets the flag, and needs one call per frame to
			// advance.
			if (mUpgradeAnimation)
			{
				mUpgradeAnimationTime += iDeltaTime;

				//scale 1 to 2 by curve
				float animationPosition = mUpgradeAnimationTime / UpgradeAnimationDuration;
				float multiplier = 1f + mAnimationCurve.Evaluate(animationPosition);

				mBackplateRenderer.material.SetFloat("_Alpha",multiplier*0.5f);
				mPlatformRenderer.material.SetFloat("_Alpha",multiplier*1.3f);

				if (animationPosition >= 1f) mUpgradeAnimation = false;
			}
		}

        public void UpdateGuiPositions(Vector2 iAvatarRootPosition)
        {
            // The platform goes 0.04 above the given foot point at world z 0.9; backplate, glows
            // and dust are placed from its resulting position, so it must be set first.
            mPlatform.transform.position = new Vector3(iAvatarRootPosition.x, iAvatarRootPosition.y+ 0.04f, Depth);

            // Backplate 0.41 above the platform and 0.1 lower in z; the pink glow copies the gold
            // glow's position, so both sit 0.29 above the platform.
            mBackplate.transform.position = mPlatform.transform.position + new Vector3(0f,0.41f,-0.1f);
		    mPanelGlowGold.transform.position = new Vector3(mPlatform.transform.position.x, mPlatform.transform.position.y + 0.29f, -0.12f);
            mPanelGlowPink.transform.position = mPanelGlowGold.transform.position;

		    mDustParticles.transform.localPosition = new Vector3(mPlatform.transform.position.x,
		        mPlatform.transform.position.y -0.03f, -0.12f);

            // The lock follows only the avatar's x; its y and z are fixed at 0.15 and 0.
            mLock.transform.position = new Vector3(iAvatarRootPosition.x, 0.15f, 0f);
        }

	    /// <summary>
	    /// Restarts the pulse from zero even if one is still running.
	    /// </summary>
	    public void AnimateUpgrade()
	    {
	        mUpgradeAnimation = true;
	        mUpgradeAnimationTime = 0f;
	    }
    }
}
