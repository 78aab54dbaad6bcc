/*
 * Avatar for mutant models. The constructor finds the mutant chest and head bones by name, lerp
 * forwards a blend value to the renderer's material as "_LerpPower", and ResetAnimationStates
 * clears seven animator triggers.
 */
using UnityEngine;

public class MonsterAvatar : CharacterAvatar
{
	private float mLerp;

	public float lerp
	{
		get
		{
			return this.mLerp;
		}
		set
		{
			// An unchanged value returns early; a new value is stored even when there is no
			// renderer to receive it.
			if (this.mLerp == value)
			{
				return;
			}
			this.mLerp = value;
			if (this.mRenderer == null || this.mRenderer.gameObject == null)
			{
				return;
			}
			this.mRenderer.material.SetFloat("_LerpPower", value);
		}
	}

	public MonsterAvatar(CharacterData iData, GameObject iModel, Material iMaterial, AnimatorOverrideController iController)
		: base(iData, iModel, iMaterial, iController)
	{
		this.mChestBone = GetBone(this.mGameObject.transform, "Mutant_spine_skinBone_Chest");
		this.mHeadBone = GetBone(this.mGameObject.transform, "Mutant_head_headLocal");
	}

	public override void ResetAnimationStates()
	{
		this.mAnimator.ResetTrigger("Jump");
		this.mAnimator.ResetTrigger("Punch");
		this.mAnimator.ResetTrigger("Run");
		this.mAnimator.ResetTrigger("Slide");
		this.mAnimator.ResetTrigger("Slip");
		this.mAnimator.ResetTrigger("Idle");
		this.mAnimator.ResetTrigger("DeadFalling");
	}
}
