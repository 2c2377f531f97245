/*
 * Counts and deletes soil particles that touch this object's collision shape. Initialize looks up
 * a DeformableTerrain in the scene when none is set, records the shape's native geometry UUID and
 * hooks Post after each simulation forward step. Post walks all particle-geometry contacts and,
 * for each contact with this geometry, increments numOfParticles and removes the particle from the
 * terrain's granular system.
 */
using UnityEngine;
using agx;
using AGXUnity;
using AGXUnity.Model;

public class ParticlesCounter : ScriptComponent
{
    agx.Uuid geometryUUID;
    DeformableTerrain terrain;
    public int numOfParticles;
    protected override bool Initialize()
    {

        if (!terrain)
        {
            terrain = FindAnyObjectByType<DeformableTerrain>();

            if (terrain)
            {
                print("ParticlesRemover: Terrain found: " + terrain);
            }
            else
            {
                print("ParticlesRemover: Terrain not found");
            }
        }

        geometryUUID = GetComponent<AGXUnity.Collide.Shape>().GetInitialized<AGXUnity.Collide.Shape>().NativeGeometry.getUuid();
        Simulation.Instance.StepCallbacks.PostStepForward += Post;

        return true;
    }

    protected override void OnDestroy()
    {
        if (Simulation.HasInstance)
            Simulation.Instance.StepCallbacks.PostStepForward -= Post;
        base.OnDestroy();
    }

    void Post()
    {
        // With no terrain found the hook stays registered but does nothing each step.
        if (terrain)
        {
            agxCollide.Space space = Simulation.Instance.Native.getSpace();
            agxCollide.ParticleGeometryContactVector contacts = space.getParticleGeometryContacts();
            agx.GranularBodySystem gbs = terrain.Native.getSoilSimulationInterface().getGranularBodySystem();

            foreach (agx.ParticleGeometryContactPtr c in contacts)
            {
                if (space.getGeometry(c.getGeometry()).getUuid().EqualWith(geometryUUID))
                {
                    agx.ParticlePtr particle = gbs.getParticle(c.getParticleId());
                    // Never reset here, so the count only grows from its serialized starting
                    // value.
                    numOfParticles++;
                    gbs.removeParticle(particle);
                }
            }
        }
    }
}
