/*
 * Base component for particle detectors. It holds the deformable terrain to inspect, lets
 * subclasses hook setup through the virtual Initialize, and exposes an event that subclasses raise
 * with a value. When no terrain is assigned, Start and InitParticlesDetector both fall back to the
 * first DeformableTerrain found in the scene and log whether one was found.
 */
using AGXUnity.Collide;
using AGXUnity.Model;
using AGXUnity;
using agxCollide;
using UnityEngine;
using TellaDor.Services;

public class AGXParticlesDetector : MonoBehaviour
{
    public AGXUnity.Model.DeformableTerrain terrain;
    private IDeformableTerrainsOperationsService _deformableTerrainsService;
    public delegate void MassVariation(float val);
    public event MassVariation OnMassVariation;

    public virtual void Initialize() {
    }

    /// <summary>
    /// Raises OnMassVariation only when at least one handler is subscribed; otherwise the value is
    /// dropped.
    /// </summary>
    public void CallOnMassVariation(float value)
    {
        if (OnMassVariation != null)
            OnMassVariation(value);
    }

    void Start()
    {
        
        if (terrain == null)
        {
            terrain = FindAnyObjectByType<AGXUnity.Model.DeformableTerrain>();
            if (terrain)
            {
                print("AGXParticlesDetector.Start: Terrain found: " + terrain);
            }
            else
            {
                print("AGXParticlesDetector.Start: Terrain not found");
            }
        }
        
        // Runs after the terrain lookup, so an override sees the found terrain. Subclasses that
        // declare their own Start skip this lookup.
        Initialize();
    }

    public void InitParticlesDetector() 
    {

        if (terrain == null)
        {
            terrain = FindAnyObjectByType<AGXUnity.Model.DeformableTerrain>();
            if (terrain)
            {
                print("AGXParticlesDetector.InitParticlesDetectorFromTM: Terrain found: " + terrain);
            }
            else
            {
                print("AGXParticlesDetector.InitParticlesDetectorFromTM: Terrain not found");
            }
        }
        
    }

    public void SetDeformableTerrain(AGXUnity.Model.DeformableTerrain deformableTerrain)
    {
        terrain = deformableTerrain;   
        print(gameObject.name + " AGXParticlesDetector Terrain asigned " + terrain);
    }
}
