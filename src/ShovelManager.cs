/*
 * Tracks how much material a shovel bucket holds and shows it with sand mound objects. A particle
 * detector reports the particle count in the bucket, which a configured per-particle weight turns
 * into a load compared with the shovel's maximum. Separately, a load fraction given to
 * SetLoadPercentage selects which mound to show, and a drop in that fraction marks the bucket as
 * downloading so remote vehicles spawn emptying particles. InitializedByService must run first,
 * since the other methods read the parameters it stores.
 */
using UnityEngine;
using VehicleDynamics;
using VehicleDynamics.ComponentBasedModel;
using Zenject;

/// <summary>
/// Componente encargado de controlar el llenado de un balde mediante el seteo de la malla
/// </summary>
public class ShovelManager : BaseVehicleComponent, ILoadManager
{
   public AGXUnity.Model.DeformableTerrain terrain;
    [SerializeField] private float particleWeight;
    private ShovelParameters _shovelParameters;
    [SerializeField] private ShovelDescriptor shovelDescriptor;
    //Variables for emptying
    [SerializeField] private float minAngleToEmptying;
    [SerializeField] private float bucketHalfWidth;
    [SerializeField][Range(0,10)] private int numOfParticlesToDowloadPerFrame;
    private float currentLoad, loadPercent, loadPercentSync;
    private int currentNumOfParticles, maxNumOfParticles;
    private float currentTime, intervalToCheckEmptying;
    private bool _isRemoteVehicle;
    private bool _isDownloading;
    private const float DownloadingDiff = 0.01f;

    // ============================================================================================
    private TellaDor.SimulatorModes.Mode simMode;
    /// <summary>
    /// Load value for ILoadManager
    /// </summary>
    public float LoadValueNormalized { get; private set; }

    // =============================================================================================
    // PROPERTIES
    // =============================================================================================

    public ShovelParameters ShovelParameters => _shovelParameters;

    // =============================================================================================
    // ZENJECT INJECTION METHODS
    // =============================================================================================

    [Inject]
    void Resolve(TellaDor.Configuration.IConfiguration configuration)
    {
        // Overrides the serialized value. It is parsed with the invariant culture so a dot is the
        // decimal separator, and a malformed value makes float.Parse throw.
        particleWeight = float.Parse(configuration.GetValue("Configuration_ParticleWeight"), System.Globalization.CultureInfo.InvariantCulture);
    }


    // =============================================================================================
    // INITIALIZATION METHODS
    // =============================================================================================
     private bool initialize = false;
    /// <summary>
    /// Used by the SimulationModelService to set the shovel parameters
    /// </summary>
    public void InitializedByService(ShovelParameters shovelParameters,AGXUnity.Model.DeformableTerrain deformableTerrain ,bool isRemoteVehicle, TellaDor.SimulatorModes.Mode _simMode)
    {
        _shovelParameters = shovelParameters;
        _isRemoteVehicle = isRemoteVehicle;
        simMode = _simMode;
        this.terrain = deformableTerrain;
        ShovelManagerInitializer();
    }

    /// <summary>
    /// Moves the mass-variation subscription from the old detector to the new one and recomputes
    /// the limits; the current particle count is kept and reweighed against the new maximum.
    /// </summary>
    public void SetDetectorAndParameters(ShovelParameters shovelParameters) {
        //unsubscribe event
        _shovelParameters.detector.OnMassVariation -= OnMassVariation;
        //set new parameters
        _shovelParameters = shovelParameters;
        //Subscribe event
        _shovelParameters.detector.OnMassVariation += OnMassVariation;
        //calculate numberOfParticles
        this.maxNumOfParticles = (int)(_shovelParameters.shovelLoadParameters.maxLoadWeight/particleWeight);
        CalculateWeight();
    }

    private void ShovelManagerInitializer()
    {
        _shovelParameters.detector.OnMassVariation += OnMassVariation;
        currentLoad = loadPercent = currentNumOfParticles = 0;
        // Truncated: a maximum of 5000 with a particle weight of 12 gives 416.67, stored as 416.
        maxNumOfParticles = (int)(_shovelParameters.shovelLoadParameters.maxLoadWeight / particleWeight);
        CalculateWeight();
        HideSandMound();
        if(simMode == TellaDor.SimulatorModes.Mode.Instructor)
        {            
            // Hides every mound and starts the synced load at 0.
            SetNearestSandMound(0f,0);
        }
        // At 1 ms, UpdateEmptying acts on every frame whose deltaTime is at least that long.
        intervalToCheckEmptying = 0.001f;
        initialize = true;
    }

    // =============================================================================================
    // UNITY METHODS
    // =============================================================================================

    void Update()
    {
        // Only remote vehicles run the emptying logic.
        if (_isRemoteVehicle)
        {
            UpdateEmptying();
        }
    }

    void OnDestroy()
    {
        _shovelParameters.detector.OnMassVariation -= OnMassVariation;
    }


    // =============================================================================================
    // EVENT HANDLERS
    // =============================================================================================

    private void OnMassVariation(float numOfParticlesInShovel)
    {
        // The detector sends a float, which is truncated to a whole particle count before
        // reweighing.
        currentNumOfParticles = (int)numOfParticlesInShovel;
        CalculateWeight();
    }

    // =============================================================================================
    // PUBLIC METHODS
    // =============================================================================================

    private void CalculateWeight()
    {
        // For example, 200 particles at weight 12 give 2400; against a maximum of 5000 that is
        // 0.48 normalized and 48 percent. More particles than the maximum push both above 1 and
        // 100.
        currentLoad = currentNumOfParticles * particleWeight;
        LoadValueNormalized = currentLoad / _shovelParameters.shovelLoadParameters.maxLoadWeight;
        loadPercent = LoadValueNormalized * 100;
    }

    /// <summary>
    /// Empties the bucket and resets his weight.
    /// </summary>
    public void ResetContent()
    {
        currentNumOfParticles = 0;
        CalculateWeight();
    }

    public float GetCurrentLoad()
    {
        return currentLoad;
    }

    public float GetMaxLoad()
    {
        return _shovelParameters.shovelLoadParameters.maxLoadWeight;
    }

    public float GetOptimalLoad()
    {
        // Returns the maximum load, the same as GetMaxLoad.
        return _shovelParameters.shovelLoadParameters.maxLoadWeight;
    }

    public float GetOptimalLoadPercent()
    {
        return loadPercent;
    }

    public int GetCurrentNumOfParticles()
    {
        return currentNumOfParticles;
    }

    public int GetMaxPatricles()
    {
        return maxNumOfParticles;
    }

    public float GetOptimalLoadInTons()
    {
        // The optimal load divided by 1000, so 5000 gives 5.
        return GetOptimalLoad() / 1000f;
    }

    public void SetPercentBucket(float percent)
    {
        
    }
    public void Set25PercentBucket()
    {
        
    }
    public void Set50PercentBucket()
    {
        
    }
    public void Set75PercentBucket()
    {
        
    }
    public void Set100PercentBucket()
    {
        
    }

    public float GetPercentBucket()
    {
        return 0f;
    }

    //========================================================================

    public void SetNearestSandMound(float value, int currShovelID) {
        // Downloading means the new value is more than 0.01 below the last synced one, for example
        // 0.5 to 0.3; an equal or higher value clears it.
        this._isDownloading = (loadPercentSync - value) > DownloadingDiff;
        foreach (ShovelParameters shovel in shovelDescriptor.shovels){
            // For the matching ID, the current parameters' mounds are set by threshold: 0.5 falls
            // in [0.45, 0.65) and shows mound 3, below 0.02 hides all, and 1.05 or more shows
            // mound 6. Every other shovel has all its mounds hidden. loadPercentSync changes only
            // when some shovel matches.
            if(shovel.ID == currShovelID){
                if (value < 0.02) {
                    HideSandMound();
                } else if (value < 0.1) {
                    SetSandMound(0);
                } else if (value < 0.25) {
                    SetSandMound(1);
                } else if (value < 0.45) {
                    SetSandMound(2);
                } else if (value < 0.65) {
                    SetSandMound(3);
                } else if (value < 0.85) {
                    SetSandMound(4);
                } else if (value < 1.05) {
                    SetSandMound(5);
                } else {
                    SetSandMound(6);
                }
                loadPercentSync  = value;
            }
            else{
                foreach (GameObject sandMound in shovel.sandMounds){
                    sandMound.SetActive(false);
                }
            }
        }
    }
    /// <summary>
    /// These select mound indexes 0 to 6 in order.
    /// </summary>
    public void SetSandMound0() { SetSandMound(0); }
    public void SetSandMound20() { SetSandMound(1); }
    public void SetSandMound40() { SetSandMound(2); }
    public void SetSandMound60() { SetSandMound(3); }
    public void SetSandMound80() { SetSandMound(4); }
    public void SetSandMound100() { SetSandMound(5); }
    public void SetSandMound120() { SetSandMound(6); }

    public void HideSandMound() {
        for(int i=0; i < _shovelParameters.sandMounds.Length; i++) {
            _shovelParameters.sandMounds[i].SetActive(false);
        }
    }

    /// <summary>
    /// Afterwards exactly one mound is active, or none if idx is outside the array.
    /// </summary>
    private void SetSandMound(int idx) {
        for(int i=0; i < _shovelParameters.sandMounds.Length; i++) {
            _shovelParameters.sandMounds[i].SetActive(i == idx);
        }
    }

    bool IsEmptySync() {
        return loadPercentSync <=0;
    }

    //=============================Emptying methods=======================================

    void UpdateEmptying() {
        // Each due frame tries numOfParticlesToDowloadPerFrame particles at random points in a
        // square of side twice bucketHalfWidth around the emptying object, offset in x and z only.
        // Once the synced load is zero or below, generation is stopped instead.
        if(this._isDownloading){
            currentTime += Time.deltaTime;
            if (currentTime >= intervalToCheckEmptying) {
                currentTime = 0;
                for (int i = 0; i < numOfParticlesToDowloadPerFrame; i++) {
                    if(!IsEmptySync()) {
                        Vector3 position = _shovelParameters.emptying.transform.position;
                        float randomX = Random.Range(-bucketHalfWidth, bucketHalfWidth);
                        float randomZ = Random.Range(-bucketHalfWidth, bucketHalfWidth);
                        position.x += randomX;
                        position.z += randomZ;
                        _shovelParameters.emptying.GenerateParticleAt(position);
                    }
                    else {
                        _shovelParameters.emptying.StopParticlesGenaration();
                    }
                }
            }
        } else{
            _shovelParameters.emptying.StopParticlesGenaration();
        }
    }

    public void SetLoadPercentage(float percentage, int currShovelID)
    {
        // Ignored until InitializedByService has run. In Instructor mode the active parameters
        // switch to the shovel with the given ID and the detector subscription moves with them; if
        // several share the ID the last one wins, and if none matches the current ones stay.
        if(!initialize) return;
        if (simMode == TellaDor.SimulatorModes.Mode.Instructor) {
            foreach (ShovelParameters shovel in shovelDescriptor.shovels) {
                if(shovel.ID == currShovelID){
                    _shovelParameters.detector.OnMassVariation -= OnMassVariation;
                    this._shovelParameters = shovel;
                    _shovelParameters.detector.OnMassVariation += OnMassVariation;
                }
            }
        }
        SetNearestSandMound(percentage, currShovelID);
    }

    public int GetParamID()
    {
        // Returns 0 when no parameters have been set.
        return _shovelParameters == null ? 0 : _shovelParameters.ID;
    }
}
