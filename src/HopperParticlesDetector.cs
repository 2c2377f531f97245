/*
 * Counts and removes terrain particles that touch this object's collision shape. Initialize
 * registers CheckParticlesCollisions on the simulation's PostStepForward callback and stores the
 * UUID of the shape's native geometry. After each step that method scans all particle-geometry
 * contacts; for each contact with that geometry it removes the particle and, unless the contact's
 * particle id is already 1, raises OnMassVariation with the running count. Because this class
 * declares its own Start, the base terrain lookup does not run, so terrain must be set some other
 * way before contacts arrive.
 */
using UnityEngine;
using TMC.Managers;
using TMC.Communication;
using AGXUnity;
using AGXUnity.Collide;
using AGXUnity.IO;
using AGXUnity.Model;
using agxCollide;
using agx;

public class HopperParticlesDetector : AGXParticlesDetector
{
    private agx.Uuid geometryUUID;
    private int numOfParticles = 0;
    // Start is called once before the first execution of Update after the MonoBehaviour is created
    void Start()
    {
        Initialize();
    }

    public override void Initialize() 
    {
        base.Initialize();

        AGXUnity.StepCallbackFunctions simulationCallbacks = AGXUnity.Simulation.Instance.StepCallbacks;
        // Removing before adding keeps a single subscription even if Initialize runs more than
        // once.
        simulationCallbacks.PostStepForward -= CheckParticlesCollisions;
        simulationCallbacks.PostStepForward += CheckParticlesCollisions;

        Shape shape = GetComponent<Shape>();
        
        AGXUnity.Collide.Shape initializedShape = shape.GetInitialized<AGXUnity.Collide.Shape>();
        geometryUUID = initializedShape.NativeGeometry.getUuid();
        numOfParticles = 0;

    }

    void OnDestroy()
    {
        if (AGXUnity.Simulation.HasInstance)
            AGXUnity.Simulation.Instance.StepCallbacks.PostStepForward -= CheckParticlesCollisions;
    }

    private void CheckParticlesCollisions()
    {
        agxCollide.Space space = AGXUnity.Simulation.Instance.Native.getSpace();
        agxCollide.ParticleGeometryContactVector particleGeometryContactVector = space.getParticleGeometryContacts();
        foreach (ParticleGeometryContactPtr particleGeometryContactptr in particleGeometryContactVector)
        {
            if (space.getGeometry(particleGeometryContactptr.getGeometry()).getUuid().EqualWith(geometryUUID))
            {
                agx.GranularBodySystem soilSimulationInterface = terrain.Native.getSoilSimulationInterface().getGranularBodySystem();
                agx.ParticlePtr particle = soilSimulationInterface.getParticle(particleGeometryContactptr.getParticleId());
                // A contact already marked with id 1 only has its particle removed, without being
                // counted again.
                if (particleGeometryContactptr.getParticleId() == 1)
                {
                    soilSimulationInterface.removeParticle(particle);

                }
                else
                {
                    numOfParticles = numOfParticles+1;
                    CallOnMassVariation(numOfParticles);
                    particleGeometryContactptr.setParticleId(1);
                    soilSimulationInterface.removeParticle(particle);
                }
            }
        }
    }
}
