/*
 * Adds the terrain's soil particles to the collision group named by CollisionGroupTag, registering
 * the hash that To32BitFnv1aHash computes from the tag with the soil simulation interface.
 */
using UnityEngine;
using AGXUnity;
using agx;
using AGXUnity.Collide;
using AGXUnity.Model;
using AGXUnity.Utils;
using AGXUnity.IO;

[RequireComponent(typeof(DeformableTerrain))]
public class SoilContactGroup : ScriptComponent
{
    public string CollisionGroupTag;

    protected override bool Initialize()
    {
        // A null tag leaves the soil without a group.
        if (CollisionGroupTag != null)
        {
            var terrain = gameObject.GetInitializedComponent<DeformableTerrain>();
            var collisionGroupHash = CollisionGroupTag.To32BitFnv1aHash();
            terrain.GetSoilSimulationInterface().addCollisionGroup(collisionGroupHash);
        }

        return true;
    }
}
