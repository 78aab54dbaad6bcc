/*
 * Runs every pooled effect and particle wrapper in the scene, keeping per-type free lists so that
 * instances are reused rather than rebuilt. The constructor creates a shared root GameObject and
 * preloads one disabled instance of each type. Spawn and SpawnParticle take an instance from its
 * pool, enable it and move it to an active list. Update ticks the active lists and hands back any
 * item that reports isReadyForRelease. One FxWorkParameters object, refreshed at the start of each
 * Update, is passed to every effect.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class FxManager
{
    public class FxWorkParameters
    {
        public readonly SceneCamera sceneCamera;
        public readonly RoadRunner runnerController;
        public readonly CatchRunner catchRunner;
        /// <summary>
        /// Not readonly, because Update copies it from the avatar's data each frame so effects see
        /// the current setup.
        /// </summary>
        public FxSetup fxSetup;

        public FxWorkParameters(SceneCamera iSceneCamera, RoadRunner iRunnerController, CatchRunner iCatchRunner)
        {
            sceneCamera = iSceneCamera;
            runnerController = iRunnerController;
            catchRunner = iCatchRunner;
        }

        public void Update()
        {
            fxSetup = runnerController.avatar.mData.fxSetup;
        }
    }

    readonly SceneCamera mSceneCamera;
    readonly RoadRunner mRunnerController;
    readonly CatchRunner mCatchRunner;
    GameObject mRoot;
    FxWorkParameters mWorkingData;
    readonly List<FxBase> mActiveFx = new List<FxBase>();
    readonly List<FxParticleWrapper> mActiveParticles = new List<FxParticleWrapper>();

    List<FxBase>[] mPooledFxTypes;
    List<FxParticleWrapper>[] mPooledParticleWrappers;

    public FxManager(SceneCamera iSceneCamera, RoadRunner iRunnerController, CatchRunner iCatchRunner)
    {
        mSceneCamera = iSceneCamera;
        mRunnerController = iRunnerController;
        mCatchRunner = iCatchRunner;
        mRoot = new GameObject("Fx Root");
        mWorkingData = new FxWorkParameters(iSceneCamera, iRunnerController, iCatchRunner);

        // One list per FxType, indexed by the enum's int value, with TypeCount giving the size.
        mPooledFxTypes = new List<FxBase>[(int) FxBase.FxType.TypeCount];
        for (int i = 0; i < mPooledFxTypes.Length; i++)
        {
            mPooledFxTypes[i] = new List<FxBase>();
        }
        PreLoadFx();

        // Sized for three particle types, matching the casts in PreLoadParticles.
        mPooledParticleWrappers = new List<FxParticleWrapper>[3];
        for (int i = 0; i < mPooledParticleWrappers.Length; i++)
        {
            mPooledParticleWrappers[i] = new List<FxParticleWrapper>();
        }
        PreLoadParticles();
    }

    void PreLoadFx()
    {
        for (int i = 0; i < (int) FxBase.FxType.TypeCount; i++)
        {
            int amountToPool = 1;
            for (int j = 0; j < amountToPool; j++)
            {
                FxBase pooled = FxBase.Create(mRoot, (FxBase.FxType) i);
                // Each preloaded instance is disabled straight away so it stays hidden until it is
                // spawned.
                pooled.OnDisable();
                mPooledFxTypes[i].Add(pooled);
            }
        }
    }

    void PreLoadParticles()
    {
        for (int i = 0; i < 3; i++)
        {
            int amountToPool = 1;
            for (int j = 0; j < amountToPool; j++)
            {
                FxParticleWrapper pooled = new FxParticleWrapper((FxParticleWrapper.ParticleType) i, mRoot);
                pooled.OnDisable();
                mPooledParticleWrappers[i].Add(pooled);
            }
        }
    }

    public void Update(float iDeltaTime)
    {
        mWorkingData.Update();
        // Walking backwards lets Release remove the current item without skipping the next one.
        for (int i = mActiveFx.Count - 1; i >= 0; i--)
        {
            FxBase fx = mActiveFx[i];
            fx.Update(iDeltaTime, mWorkingData);
            if (fx.isReadyForRelease)
            {
                Release(fx);
            }
        }

        for (int i = mActiveParticles.Count - 1; i >= 0; i--)
        {
            FxParticleWrapper particleWrapper = mActiveParticles[i];
            particleWrapper.Update(iDeltaTime);
            if (particleWrapper.isReadyForRelease)
            {
                Release(particleWrapper);
            }
        }
    }

    void Release(FxBase iFx)
    {
        mActiveFx.Remove(iFx);
        iFx.OnDisable();
        // The callback runs after OnDisable and is cleared before the instance returns to the
        // pool, so it fires once and never carries over to a later spawn.
        if (iFx.endCallback != null)
        {
            iFx.endCallback();
            iFx.endCallback = null;
        }
        // Released instances go back to their type's list, so a pool grows to the peak number of
        // simultaneous effects of that type.
        var pooledFxs = mPooledFxTypes[(int)iFx.type];
        pooledFxs.Add(iFx);
    }

    void Release(FxParticleWrapper iParticleWrapper)
    {
        mActiveParticles.Remove(iParticleWrapper);
        iParticleWrapper.OnDisable();
        if (iParticleWrapper.endCallback != null)
        {
            iParticleWrapper.endCallback();
            iParticleWrapper.endCallback = null;
        }
        var pooled = mPooledParticleWrappers[(int) iParticleWrapper.type];
        pooled.Add(iParticleWrapper);
    }

    public FxBase Spawn(FxBase.FxType iType, Action iCallBackOnFinish = null, params object[] iCustomParameters)
    {
        FxBase pooled = GetPooled(iType);
        mActiveFx.Add(pooled);

        pooled.OnEnable(mWorkingData, iCustomParameters);
        // The callback is assigned after OnEnable. The zero-time Update applies position and
        // visuals on the spawn frame instead of waiting for the next one.
        pooled.endCallback = iCallBackOnFinish;
        pooled.Update(0, mWorkingData);
        return pooled;
    }

    public FxParticleWrapper SpawnParticle(FxParticleWrapper.ParticleType iParticleType, Vector3 iPosition, Vector3 iRotation, Action iCallBackOnFinish = null)
    {
        FxParticleWrapper pooled = GetPooled(iParticleType);
        mActiveParticles.Add(pooled);

        // Particles are placed by position and rotation instead of receiving the shared work
        // parameters.
        pooled.OnEnable(iPosition, iRotation);
        pooled.endCallback = iCallBackOnFinish;
        pooled.Update(0);
        return pooled;
    }

    public void Clean()
    {
        for (int i = mActiveFx.Count - 1; i >= 0; i--)
        {
            FxBase fx = mActiveFx[i];
            // Releasing here runs each end callback just as a normal finish would, so callers get
            // the same notification when effects are cut short.
            Release(fx);
        }
        mActiveFx.Clear();
        for (int i = mActiveParticles.Count - 1; i >= 0; i--)
        {
            FxParticleWrapper fxParticle = mActiveParticles[i];
            Release(fxParticle);
        }
        mActiveParticles.Clear();
    }

    FxBase GetPooled(FxBase.FxType iType)
    {
        FxBase pooled;
        List<FxBase> pooledFxs = mPooledFxTypes[(int)iType];
        if (pooledFxs.Count > 0)
        {
            // Reuses the oldest pooled instance; an empty pool falls back to constructing a new
            // one under the shared root.
            pooled = pooledFxs[0];
            pooledFxs.RemoveAt(0);
        }
        else
        {
            pooled = FxBase.Create(mRoot, iType);
        }

        return pooled;
    }

    FxParticleWrapper GetPooled(FxParticleWrapper.ParticleType iType)
    {
        FxParticleWrapper pooled;
        List<FxParticleWrapper> important = mPooledParticleWrappers[(int)iType];
        if (important.Count > 0)
        {
            pooled = important[0];
            important.RemoveAt(0);
        }
        else
        {
            pooled = new FxParticleWrapper(iType, mRoot);
        }

        return pooled;
    }
}
