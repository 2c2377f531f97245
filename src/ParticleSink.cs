/*
 * Deletes soil particles that touch this object's collision shape and lets a held P key spawn new
 * soil particles near the origin. Initialize records the shape's native geometry UUID and hooks
 * Post after each simulation forward step; Post scans every particle-geometry contact, and for
 * contacts with this geometry removes the particle from the terrain's granular system and counts
 * it.
 */
using UnityEngine;
using agx;
using agxCollide;
using agxCable;
using AGXUnity;
using AGXUnity.Utils;
using AGXUnity.Model;
using Util = AGXUnity.Util;


public class ParticleSink : ScriptComponent
{
    agx.Uuid geometryUUID;
    public DeformableTerrain terrain;

    int particlesCounter;

    protected override bool Initialize()
    {
        // Reset here so each initialization counts from zero.
        particlesCounter = 0;

        geometryUUID = GetComponent<AGXUnity.Collide.Shape>().GetInitialized<AGXUnity.Collide.Shape>().NativeGeometry.getUuid();
        Simulation.Instance.StepCallbacks.PostStepForward += Post;
        Debug.Log(geometryUUID.str());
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
        agxCollide.Space space = Simulation.Instance.Native.getSpace();
        agxCollide.ParticleGeometryContactVector contacts = space.getParticleGeometryContacts();
        agx.GranularBodySystem gbs = terrain.Native.getSoilSimulationInterface().getGranularBodySystem();

        foreach (agx.ParticleGeometryContactPtr c in contacts)
        {
            if (space.getGeometry(c.getGeometry()).getUuid().EqualWith(geometryUUID))
            {
                agx.ParticlePtr particle = gbs.getParticle(c.getParticleId());
                particlesCounter++;
                print("particlesCounter " + particlesCounter);
                gbs.removeParticle(particle);
            }
        }
    }

    void Update()
    {
        if (Input.GetKey(KeyCode.P))
        {
            // Spawns one particle per frame while P is held, at height 3 with x and z drawn from
            // -0.4 to 0.4.
            terrain.Native.getSoilSimulationInterface().createSoilParticle().setPosition(new agx.Vec3(Random.Range(-0.4f, 0.4f), 3, Random.Range(-0.4f, 0.4f)));
        }
    }
}
