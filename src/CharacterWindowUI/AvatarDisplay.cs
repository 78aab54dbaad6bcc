using System;
using UnityEngine;
using Object = UnityEngine.Object;

namespace CharacterWindowUI
{
    /// <summary>
    /// Avatar visual representation in a game window, also displays backplate behind it
    /// </summary>
    public class AvatarDisplay
    {
        // Direction settings

		readonly Vector3 CharacterCameraSpaceRotation = new Vector3(0f, 87.3f, 350);
        readonly Vector3 MonsterCameraSpaceRotation = new Vector3(0f, 60, 0);
        readonly Vector3 AvatarCameraWorldSpacePosition = new Vector3(0f, -1000, 0);
        readonly Vector3 AvatarViewportSpacePosition = new Vector3(0.3f, 0.5f, 0.5f);
        readonly float CharacterScaleFactor = 0.75f;
        readonly int GuiLayer = 5;
        readonly float MonsterScaleFactor = 0.85f;
        
        /// <summary>
        /// Reference on tha camera
        /// </summary>
        private readonly Camera mGuiCamera;

		/// <summary>
		/// Contains background game objects
		/// </summary>
		private readonly GameObject mBackplatesRoot;
		
		/// <summary>
		/// Lodaed aavatar or null
		/// </summary>
        private CharacterAvatar mLoadedAvatar;

        /// <summary>
        /// Kept so Display can lay out a newly loaded avatar with the bounds last passed to
        /// UpdateGuiPositions.
        /// </summary>
        private float mLowerViewportYBound; // y-position of the placed avatar
        private float mUpperViewportYBound; // Constrains the evatar size


        /// <summary>
        /// Controller/animator for platform and background behind the character
        /// </summary>
        private AvatarBackpalte mAvatarBackpalte;

		private float mXPosition;

        //Constructor
        public AvatarDisplay(Camera iGuiCamera, float iBackplateScale = 1.0f, bool iMutantMode = false)
        {
            mGuiCamera = iGuiCamera;
            mAvatarBackpalte = new AvatarBackpalte(mGuiCamera.gameObject, GuiLayer, iBackplateScale, iMutantMode);
        }


        public Vector3 avatarPosition
        {
            // Zero when no avatar is loaded, so the backplate is then placed at X 0.
            get { return mLoadedAvatar == null ? Vector3.zero : mLoadedAvatar.transform.localPosition; }
        }


		/// <summary>
		/// Builtin update function
		/// </summary>
		/// <param name="iDeltaTime">Time since the last frame</param>
		public void Update(float iDeltaTime)
		{
			mAvatarBackpalte.Update(iDeltaTime);
		}
		
		/// <summary>
		/// Loads CharacterAvatar, and sets AvatarBackpalte as requried
		/// </summary>
		/// <param name="iCharacterData">CharacterData</param>
		/// <param name="iLocked">Is it locked?</param>
        public void Display(CharacterData iCharacterData, bool iLocked)
        {
            // Null data leaves whatever is currently shown untouched.
            if (iCharacterData == null) return;

            // If the character differs from avatar, need to be displayed. 
            if (mLoadedAvatar != null && mLoadedAvatar.mData == iCharacterData) return;

            // Destroys the previous avatar before loading, so only one preview exists at a time.
            Reset();

			//Load avatar
            mLoadedAvatar = LoadAvatar(iCharacterData.characterName);

            //Size and Layout
            AdjustAvatarSize(mLoadedAvatar, mUpperViewportYBound, mLowerViewportYBound, mXPosition);
            // Avatar was already fitted above, so only the backplates are repositioned here.
            UpdateGuiPositions(mUpperViewportYBound, mLowerViewportYBound, mXPosition, false);

			//Do backplate styling
            switch (iCharacterData.priceType)
            {
                case CharacterData.CharacterPriceType.Free:
                case CharacterData.CharacterPriceType.Coins:
                default:
                    mAvatarBackpalte.mode = AvatarBackpalte.Mode.Blue;
                    break;
                case CharacterData.CharacterPriceType.Gems:
                case CharacterData.CharacterPriceType.Brains:
                    mAvatarBackpalte.mode = AvatarBackpalte.Mode.Purple;
                    break;
                
                case CharacterData.CharacterPriceType.InApp:
                case CharacterData.CharacterPriceType.EventUnlock:
                    mAvatarBackpalte.mode = AvatarBackpalte.Mode.Gold;
                    break;
            }

            // Set after the mode so a locked character still gets its price-type styling.
            mAvatarBackpalte.lockEnabled = iLocked;	
        }

        /// <summary>
        /// Reset avatar - let it rest
        /// </summary>
        public void Reset()
        {
            //clear last loaded avatar
            if (mLoadedAvatar != null)
            {
                mLoadedAvatar.Destroy();
                mLoadedAvatar = null;
            }
        }

        /// <summary>
        /// Adjusts position and size of the avatar basing on the screen resolution.
        /// </summary>
        /// <param name="iUpperYBound">Upper screen constrain</param>
        /// <param name="iLowerYBound">Lower screen constrain</param>
        /// <param name="iViewportXPosition">Avatar X position in viewport space</param>
        /// <param name="iAdjustAvatar">Shpuld adjust avatar, false to adjust only backplates</param>
        public void UpdateGuiPositions(float iUpperYBound, float iLowerYBound, float iViewportXPosition, bool iAdjustAvatar = true)
        {
            //Sets avatar position
            mUpperViewportYBound = iUpperYBound;
            mLowerViewportYBound = iLowerYBound;
			mXPosition = iViewportXPosition;
			
			//calculates the backplate and platforms altogether
			if (iAdjustAvatar) AdjustAvatarSize(mLoadedAvatar, mUpperViewportYBound, mLowerViewportYBound,
                iViewportXPosition);
			// The backplate uses the avatar X but the lower bound as Y, so the platform sits at
			// the avatar feet.
			mAvatarBackpalte.UpdateGuiPositions(new Vector2(avatarPosition.x,iLowerYBound));
        }

        // Resizes the avatar so it fits in the gui constrains from Gui Prototpye
        //iAvatar - prefab sits in the gui camera
		private void AdjustAvatarSize(CharacterAvatar iAvatar, float iUpperYBound, float iLowerYBound, float iXPosition)
        {
            if (iAvatar == null)
                return;

            //Unity magic - this should set it straight on!
            if (iAvatar.mData.shopSizeMode == CharacterData.ShopSize.Override)
                //scald down the character if needed
                iAvatar.scale = iAvatar.mData.shopSizeOverride;
            else
                iAvatar.scale = 1f;

            //move character to specified position
            //this is necessary so we go to 0,0,0 in next step
            iAvatar.transform.position = mGuiCamera.ViewportToWorldPoint(
                new Vector3(iXPosition, AvatarViewportSpacePosition.y, AvatarViewportSpacePosition.z));

            //calculate size
            float highestVertice = Single.NegativeInfinity;
            float lowestVertice = Single.PositiveInfinity;

            //search through character bounding box for more accurate calc
            ScanTransformHierarchy(iAvatar.transform, ref highestVertice, ref lowestVertice);
            //normalize around 0
			
            //Considering the camera is tilted skewing Z mapped to Y
            highestVertice -= AvatarCameraWorldSpacePosition.y;
            lowestVertice -= AvatarCameraWorldSpacePosition.y;

            //Vertical size of the avatar
            float verticalAvatarSize = Mathf.Abs(highestVertice - lowestVertice);
			
			//Vertical size allowed
            float allowedVerticalSpace = Mathf.Abs(iUpperYBound - iLowerYBound);
			
			//The multipler to fit avatar into the bounds.
            float multiplier = allowedVerticalSpace / verticalAvatarSize;

            //position it to the center
            iAvatar.transform.position += new Vector3(0f, iLowerYBound + 0.05f, 0f);

			//scale character multiplier a bit to make it fit better
            float typeScaleMultipler = iAvatar.mData.type == CharacterData.CharacterType.Player ? CharacterScaleFactor : MonsterScaleFactor;
            // The measurement was taken at the override scale: one factor restores that
            // measurement scale, the other applies shopSizeOverride to the fitted size.
            float overrideScale = iAvatar.mData.shopSizeMode == CharacterData.ShopSize.Override
                ? iAvatar.mData.shopSizeOverride : 1f;
            iAvatar.scale = multiplier * overrideScale * overrideScale * typeScaleMultipler;
        }

		//Loads Avatar from data base
        private CharacterAvatar LoadAvatar(string iName)
        {
            // Data is looked up by name too, because the rotation depends on hero or monster type.
            CharacterAvatar avatar = Database.Characters.GetPreviewAvatar(iName);
            CharacterData data = Database.Characters.GetCharacterData(iName);
            if (avatar == null)
            {
                Debug.LogError("Unable to load Avatar for character " + iName);
                return null;
            }
            avatar.transform.parent = mGuiCamera.transform;

			if (data.type == CharacterData.CharacterType.Player) avatar.transform.localEulerAngles = CharacterCameraSpaceRotation;
			else avatar.transform.localEulerAngles = MonsterCameraSpaceRotation;
				
			avatar.layer = GuiLayer;
			// Only direct children get the GUI layer; deeper descendants keep their own layer.
			foreach (Transform child in avatar.transform) child.gameObject.layer = GuiLayer;

            avatar.animator.Play("ShopIdle", 0);
            // Advances the animator one second so the idle pose is applied before the bone scan
            // measures the avatar.
            avatar.animator.Update(1); //necessary to start idle animation

            return avatar;
        }

		/// <summary>
		/// Recursively checks all CharacterAvatar  transforms and sets the highest
		/// and the lowest y value found in the hierarchy tree
		/// </summary>
		/// <param name="iTransform">The transofrm that keeps CharacterAvatar hierarchy (top)</param>
		/// <param name="iHighestPoint">out highest value</param>
		/// <param name="iLowestPoint">out loweste value</param>
        private void ScanTransformHierarchy(Transform iTransform, ref float iHighestPoint, ref float iLowestPoint)
        {
            //test current
            if (iTransform.position.y > iHighestPoint)
                iHighestPoint = iTransform.position.y;
            if (iTransform.position.y < iLowestPoint)
                iLowestPoint = iTransform.position.y;

            //Test children
            foreach (Transform trans in iTransform)
                ScanTransformHierarchy(trans, ref iHighestPoint, ref iLowestPoint);
        }

        public void AnimateUpgrade()
        {
            mAvatarBackpalte.AnimateUpgrade();
        }
    }
}
