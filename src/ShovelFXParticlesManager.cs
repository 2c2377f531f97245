/*
 * Starts shovel dust and stone particle effects from particle counts reported by a shovel's
 * AGXParticlesDetector, gated by the wheel loader's boom and bucket values and drivetrain motion.
 * It has two setup paths: Start, used only in scenes named with test_scene, pulls the shovel
 * manager, controller and drivetrain from dynamicsController, while Init and InjectDependencies
 * subscribe the assigned detector and resolve the controller and drivetrain from the vehicle
 * container. Update caches the boom and bucket values each frame, and OnMassVariation compares
 * each report with the previous count to choose an effect set. OnDestroy unsubscribes from both
 * possible detectors.
 */
using UnityEngine;
using VehicleDynamics;
using VehicleDynamics.ComponentBasedModel;
using UnityEngine.SceneManagement;

public class ShovelFXParticlesManager : BaseVehicleComponent
{
    public bool fxPaticlesEnable;

    [SerializeField] GameObject dynamicsController;
    [SerializeField] ParticleSystem fxPaticlesShovelFront;
    [SerializeField] ParticleSystem fxPaticlesShovelStones;
    [SerializeField] ParticleSystem fxPaticlesShovelStonesSmoke;
    [SerializeField] ParticleSystem fxPaticlesShovelAmbiental;

    [SerializeField] ShovelManager shovelManager;
    [SerializeField] AGXParticlesDetector particlesDetector;
    IWheelLoaderAGX wheelLoaderController;
    DriveTrainController wheelLoaderDrivetrain;
    bool isInitialized;
    float lastParticlesContained;
    double boomAngle, bucketAngle;
    protected void Start()
    {
        if (SceneManager.GetActiveScene().name.Contains("test_scene") && fxPaticlesEnable)
        {
            shovelManager = dynamicsController.GetComponent<ShovelManager>();
            wheelLoaderController = dynamicsController.GetComponent<IWheelLoaderAGX>();
            wheelLoaderDrivetrain = dynamicsController.GetComponent<DriveTrainController>();

            if (shovelManager)
            {
                // Subscribes before the controller and drivetrain checks, so a later failure
                // leaves the handler attached but ignored because isInitialized stays false.
                shovelManager.ShovelParameters.detector.OnMassVariation += OnMassVariation;

            }
            else
            {
                Debug.LogError("ShovelFXParticlesManager: Not shovelManager found");
                return;
            }

            // An interface-typed reference cannot use Unity's implicit bool check, so
            // ObjectUtil.IsNull is used instead.
            if (ObjectUtil.IsNull(wheelLoaderController))
            {
                Debug.LogError("ShovelFXParticlesManager: Not wheelLoaderController found");
                return;
            }

            if (!wheelLoaderDrivetrain)
            {
                Debug.LogError("ShovelFXParticlesManager: Not driveTrainController found");
                return;
            }
            isInitialized = true;
            print("ShovelFXParticlesManager initialized");
        }
    }

    public override void Init()
    {
        if (fxPaticlesEnable)
        {
            if (particlesDetector)
            {
                particlesDetector.OnMassVariation += OnMassVariation;
                return;
            }
            Debug.LogError("ShovelFXParticlesManager: Not particlesDetector found");
        }
    }
    public override void InjectDependencies(IContainer container)
    {
        if (fxPaticlesEnable)
        {
            wheelLoaderController = container.GetVehicleComponent<IWheelLoaderAGX>();
            wheelLoaderDrivetrain = container.GetVehicleComponent<DriveTrainController>();

            if (ObjectUtil.IsNull(wheelLoaderController))
            {
                Debug.LogError("ShovelFXParticlesManager: Not wheelLoaderController found");
                return;
            }

            if (!wheelLoaderDrivetrain)
            {
                Debug.LogError("ShovelFXParticlesManager: Not driveTrainController found");
                return;
            }
            print("ShovelFXParticlesManager initialized");
            // Set only after both dependencies resolve; until then Update and OnMassVariation
            // return without acting.
            isInitialized = true;
        }
    }

    void Update()
    {
        if (!fxPaticlesEnable || !isInitialized)
        {
            return;
        }
        // Cached each frame for the gating checks in OnMassVariation.
        boomAngle = wheelLoaderController.BoomValue;
        bucketAngle = wheelLoaderController.BucketValue;
    }
    void OnMassVariation(float numOfParticlesInShovel)
    {
        if (fxPaticlesEnable && isInitialized)
        {
            if (lastParticlesContained == 0)//first particles contained
            {
                // Effects for new material need boom below 0.4 and bucket below 0.10; for example
                // boom 0.3 and bucket 0.05 with a previous count of zero plays FirstContact, while
                // boom 0.5 plays nothing.
                if (boomAngle < 0.4f && bucketAngle < 0.10f)
                {
                    FirstContact();
                }
            }
            else
            {
                // Losing load is not angle-gated: a drop from 20 to 14 plays the front effect in
                // any pose.
                if (numOfParticlesInShovel < lastParticlesContained)
                {
                    LossingLoad();
                }
                else
                {
                    if (boomAngle < 0.4f && bucketAngle < 0.10f)
                    {
                        GettingLoad();
                    }
                }
            }

            // Updated even when the gates block every effect, so a refused first contact is not
            // retried on the next report.
            lastParticlesContained = numOfParticlesInShovel; //estamos usando variabe para actualizar el modelo
        }
    }

    void GettingLoad()
    {
        // Loading effects also need the drivetrain to be moving at above 0.1 and not going
        // forward, so a stationary loader plays nothing.
        if (!wheelLoaderDrivetrain.IsGoingForward() && wheelLoaderDrivetrain.GetCurrentSpeed() > 0.1f)
        {
            if (fxPaticlesShovelStones && !fxPaticlesShovelStones.isEmitting)
            {
                fxPaticlesShovelStones.Play();
            }

            if (fxPaticlesShovelStonesSmoke && !fxPaticlesShovelStonesSmoke.isEmitting)
            {
                fxPaticlesShovelStonesSmoke.Play();
            }

            if (fxPaticlesShovelAmbiental && !fxPaticlesShovelAmbiental.isEmitting)
            {
                fxPaticlesShovelAmbiental.Play();
            }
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
        if (fxPaticlesShovelStones && !fxPaticlesShovelStones.isEmitting)
        {
            fxPaticlesShovelStones.Play();
        }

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
        // Also removes the subscription made in Start, checking ShovelParameters first.
        if (shovelManager && shovelManager.ShovelParameters != null)
            shovelManager.ShovelParameters.detector.OnMassVariation -= OnMassVariation;
    }

}
