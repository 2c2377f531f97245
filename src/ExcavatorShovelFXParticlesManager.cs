/*
 * Starts shovel particle effects from the particle counts an AGXParticlesDetector reports through
 * OnMassVariation. Start hands the inspector flag to Initialize, which subscribes to the detector
 * and marks the component ready only when the excavator controller is also assigned. Each report
 * is compared with the previous count to choose the effect set, and OnDestroy removes the
 * subscription.
 */
using UnityEngine;
using VehicleDynamics.AGX;

public class ExcavatorShovelFXParticlesManager : MonoBehaviour
{
    public bool fxPaticlesEnable;

    [SerializeField] ParticleSystem fxPaticlesShovelFront;
    [SerializeField] ParticleSystem fxPaticlesShovelStonesSmoke;
    [SerializeField] ParticleSystem fxPaticlesShovelAmbiental;

    [SerializeField] AGXParticlesDetector particlesDetector;
    [SerializeField] ExcavatorController excavatorController;
    bool isInitialized;
    float lastParticlesContained;
    double lastBoomSpeed, boomAngle, bucketAngle;
    protected void Start()
    {
        Initialize(fxPaticlesEnable);
    }
    void Initialize(bool fxPaticlesEnable)
    {
        this.fxPaticlesEnable = fxPaticlesEnable;
        if (fxPaticlesEnable)
        {
            if (particlesDetector)
            {
                particlesDetector.OnMassVariation += OnMassVariation;

            }
            else
            {
                Debug.LogError("ShovelFXParticlesManager: Not shovelManager found");
                return;
            }

            if (!excavatorController)
            {
                Debug.LogError("ShovelFXParticlesManager: Not wheelLoaderController found");
                // The detector is already subscribed at this point, but isInitialized stays false,
                // so every report is ignored.
                return;
            }
            isInitialized = true;
            print("ShovelFXParticlesManager initialized");
        }
    }
    void Update()
    {
        if (!fxPaticlesEnable || !isInitialized)
        {
            return;
        }
    }
    void OnMassVariation(float numOfParticlesInShovel)
    {
        if (fxPaticlesEnable && isInitialized)
        {
            // A previous count of zero plays FirstContact whatever the new count is, including
            // another zero.
            if (lastParticlesContained == 0)//first particles contained
            {
                FirstContact();
            }
            else
            {
                // Only a strict drop counts as losing load: from 12 to 8 plays the front effect,
                // while 12 to 12 or 12 to 15 plays GettingLoad.
                if (numOfParticlesInShovel < lastParticlesContained)
                {
                    LossingLoad();
                }
                else
                {
                    GettingLoad();
                }
            }

            // Stored after the effects so the next report compares against this one.
            lastParticlesContained = numOfParticlesInShovel; //estamos usando variabe para actualizar el modelo
        }
    }

    void GettingLoad()
    {
        // Each effect is started only if assigned and not already emitting, so repeated reports do
        // not restart it.
        if (fxPaticlesShovelStonesSmoke && !fxPaticlesShovelStonesSmoke.isEmitting)
        {
            fxPaticlesShovelStonesSmoke.Play();
        }

        if (fxPaticlesShovelAmbiental && !fxPaticlesShovelAmbiental.isEmitting)
        {
            fxPaticlesShovelAmbiental.Play();
        }

    }

    void LossingLoad()
    {
        if (fxPaticlesShovelFront && !fxPaticlesShovelFront.isEmitting)
        {
            fxPaticlesShovelFront.Play();
        }
    }

    void FirstContact()
    {
        if (fxPaticlesShovelStonesSmoke && !fxPaticlesShovelStonesSmoke.isEmitting)
        {
            fxPaticlesShovelStonesSmoke.Play();
        }

        if (fxPaticlesShovelAmbiental && !fxPaticlesShovelAmbiental.isEmitting)
        {
            fxPaticlesShovelAmbiental.Play();
        }
    }


    private void OnDestroy()
    {
        if (particlesDetector)
        {
            particlesDetector.OnMassVariation -= OnMassVariation;
        }
    }
}
