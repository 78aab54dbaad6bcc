/*
 * Base class and factory for pooled visual effects. The manager creates instances through Create,
 * calls OnEnable to restart one, calls Update every frame, and calls OnDisable once the effect
 * reports isReadyForRelease.
 */
using System;

public abstract class FxBase
{
    public enum FxType
    {
        IgorBag,
        TransformationWave,
        ShieldBoost,
        MagnetBoost,
        ShieldExplosionWave,

        /// <summary>
        /// Serves only as the count of real types, used to size the per-type pools; passing it to
        /// Create throws.
        /// </summary>
        TypeCount
    }

    float mLiveTime;
    public bool isReadyForRelease { get; protected set; }
    public abstract FxType type { get; }
    public float liveTime
    {
        get
        {
            return mLiveTime;
        }
    }

    public Action endCallback { get; set; }

    public virtual void Update(float iDeltaTime, FxManager.FxWorkParameters iWorkParameters)
    {
        // Overrides call this base so that liveTime keeps counting from the last OnEnable reset.
        mLiveTime += iDeltaTime;
    }

    public virtual void OnDisable()
    {
    }

    public virtual void OnEnable(FxManager.FxWorkParameters iWorkParameters, object[] iCustomParameters = null)
    {
        // Resets the timer and the release flag so that a pooled instance starts each use from
        // zero.
        mLiveTime = 0;
        isReadyForRelease = false;
    }

    public static FxBase Create(UnityEngine.GameObject iFxRoot, FxType iType)
    {
        switch (iType)
        {
            case FxType.IgorBag:
                return new IgorBag(iFxRoot);
            case FxType.TransformationWave:
                return new FxMonsterTransformationWave(iFxRoot);
            case FxType.ShieldBoost:
                return new FxShieldBoost(iFxRoot);
            case FxType.MagnetBoost:
                return new FxMagnetBoost(iFxRoot);
            case FxType.ShieldExplosionWave:
                return new ShieldExplosionWave(iFxRoot);
            default:
                throw new ArgumentOutOfRangeException("iType", iType, null);
        }
    }
}
