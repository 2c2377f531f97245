/*
 * Logs a message for each particle contact touching this object's collision shape. Initialize
 * delays setup by ten seconds with Invoke; CustomInitialize then records the shape's native
 * geometry UUID and name, hooks Post after each simulation forward step and sets isInitialized,
 * and Post runs the contact check only once that flag is set.
 */
using UnityEngine;
using agx;
using agxCollide;
using agxCable;
using AGXUnity;
using AGXUnity.Utils;
using Util = AGXUnity.Util;


public class SimpleParticlesDetector : ScriptComponent
{
    agx.Uuid geometryUUID;
    string collName;
    bool isInitialized;

    protected override bool Initialize()
    {
        print("Initialize");
        // Invoke uses scaled game time, so the delay stretches or stops with Time.timeScale.
        Invoke(nameof(CustomInitialize), 10);
        return true;
    }

    void CustomInitialize()
    {
        print("CustomInitialize");
        geometryUUID = GetComponent<AGXUnity.Collide.Shape>().GetInitialized<AGXUnity.Collide.Shape>().NativeGeometry.getUuid();
        collName = GetComponent<AGXUnity.Collide.Shape>().GetInitialized<AGXUnity.Collide.Shape>().NativeGeometry.getName();

        Simulation.Instance.StepCallbacks.PostStepForward += Post;
        isInitialized = true;
    }

    protected override void OnDestroy()
    {
        if (Simulation.HasInstance)
            Simulation.Instance.StepCallbacks.PostStepForward -= Post;
        base.OnDestroy();
    }

    void Post()
    {
        if (isInitialized)
            CheckParticlesCollisions();
    }

    public void CheckParticlesCollisions()
    {

        agxCollide.Space space = Simulation.Instance.Native.getSpace();
        agxCollide.ParticleGeometryContactVector contacts = space.getParticleGeometryContacts();
        // Nothing is logged when the contact vector is null.
        if (contacts != null)
            foreach (agx.ParticleGeometryContactPtr c in contacts)
            {
                if (space.getGeometry(c.getGeometry()).getUuid().EqualWith(geometryUUID))
                {
                    print("colisiono");
                }
            }
    }
}
