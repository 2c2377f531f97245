/*
 * Wires shovels into a deformable terrain on the same object and starts their ShovelManagers as
 * local vehicles in Simulation mode. Start schedules Initialize after half a second, but only in
 * scenes whose name contains test_scene.
 */
using UnityEngine;

public class ShovelManagerInitializer : MonoBehaviour
{
    private AGXUnity.Model.DeformableTerrain deformableTerrain;
    public ShovelDescriptor[] shovelDescriptors;
    public int particlesInTerrain;
    [SerializeField]private float sandParticleScale =0.7f;
    void Start()
    {
        if(UnityEngine.SceneManagement.SceneManager.GetActiveScene().name.Contains("test_scene")){
            // Invoke finds the method by its name string, so this only works while the method is
            // called Initialize.
            Invoke("Initialize",0.5f);
        }
    }
    public void Initialize()
        {
            deformableTerrain = GetComponent<AGXUnity.Model.DeformableTerrain>();
            if (deformableTerrain)
                deformableTerrain.GetProperties().setSoilParticleSizeScaling(sandParticleScale);
            if(shovelDescriptors.Length != 0 && deformableTerrain){
                foreach (ShovelDescriptor shovelDescriptor in shovelDescriptors){
                    if (shovelDescriptor.shovels.Length != 0)
                    {
                        foreach (ShovelParameters shovel in shovelDescriptor.shovels)
                        {
                            // Every shovel of a descriptor is added to the terrain. The first
                            // ShovelManager found in the descriptor's children is then initialized
                            // with the first shovel only.
                            deformableTerrain.Add(shovel.deformableTerrainShovel);
                            print("ShovelManagerInitializer: Shovel added "+shovel.deformableTerrainShovel);
                        }
                        shovelDescriptor.GetComponentInChildren<ShovelManager>().InitializedByService(shovelDescriptor.shovels[0], deformableTerrain, false, TellaDor.SimulatorModes.Mode.Simulation);
                    }
                    else{
                        Debug.LogError("ShovelManagerInitializer: Shovel not found at shovelDescriptor.");
                    }
                }
            }
        }
}
