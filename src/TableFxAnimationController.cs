/*
 * Drives a table effect from one animation value. The constructor builds a child root holding a
 * lightning effect and plasma and smoke particle systems loaded from Resources. Setting animation
 * forwards the value to the lightning effect. On the first non-zero value after a zero, it also
 * plays a sound and bursts both particle systems.
 */
using UnityEngine;

public class TableFxAnimationController
{
    public TableFxAnimationController(GameObject iRoot)
    {
        mRoot = new GameObject("Table Fx Animation");
        mRoot.transform.parent = iRoot.transform;
        mLightningFx = new LightningFx(mRoot);

        // Both prefabs are instantiated under the new root at its local origin; the smoke is then
        // offset.
        mParticlesPlasma = LoadParticles(mRoot, ParticlePlasmaLocation);
        mParticlesSmoke = LoadParticles(mRoot, ParticleSmokeLocation);
        mParticlesSmoke.gameObject.transform.localPosition = new Vector3(-0.1f, -0.41f, 0.35f);
    }
    
    private ParticleSystem LoadParticles(GameObject iRoot, string iParticlesLocation)
    {
        var particlesFab = Resources.Load(iParticlesLocation) as GameObject;
        var particlesObject = Object.Instantiate(particlesFab);
        particlesObject.gameObject.transform.parent = iRoot.transform;
        particlesObject.gameObject.transform.localPosition = Vector3.zero;
        return particlesObject.GetComponent<ParticleSystem>();
    }

    public Vector3 postion
    {
        get { return mRoot.transform.position; }
        set { mRoot.transform.position = value; }
    }
    public float animation
    {
        get { return mAnimation; }
        set
        {
            // mAnimation starts at -1, so an initial assignment of 0 is not skipped and arms the
            // burst.
            if (mAnimation == value)
            {
                return;
            }

            mAnimation = value;
            mLightningFx.animation = value;
            // Setting 0 arms the burst, 0.3 fires the sound and particles, and 0.7 does nothing.
            // Setting 0 again re-arms it, and 0.2 fires again. A first non-zero value before any 0
            // does not fire.
            if (value == 0.0f)
            {
                mParticleCharge = true;
            }
            else
            {
                if (mParticleCharge)
                {
                    SoundSystem.PlayAudioClipGroup("Menu_LightningSFX", 0.6f);
                    mParticleCharge = false;
                    BurstParticles();
                }
            }
        }
    }

    private void BurstParticles()
    {
        // Passing true also plays any child particle systems.
        mParticlesPlasma.Play(true);
        mParticlesSmoke.Play(true);
    }

    private const string ParticlePlasmaLocation = "Various/Fx Props/Particles/Particle PlasmaExplosionEffect";
    private const string ParticleSmokeLocation  = "Various/Fx Props/Particles/Smoke";

    private LightningFx      mLightningFx;
    private GameObject       mRoot;
    private ParticleSystem   mParticlesPlasma;
    private ParticleSystem   mParticlesSmoke;
    private bool             mParticleCharge;
    private float            mAnimation = -1;
}
