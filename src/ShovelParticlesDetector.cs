/*
 * Polls the soil particles that the terrain counts inside this shovel once per frame, and raises
 * the mass-variation notification only when the count differs from the previous frame's.
 */
using UnityEngine;

public class ShovelParticlesDetector : AGXParticlesDetector
{
    
    public AGXUnity.Model.DeformableTerrainShovel shovel;
    private float prevParticlesInShovel;
    private float particlesInShovel;

    public AGXUnity.RigidBody bucketRB;

    void Start()
    {
        Initialize();
    }

    public override void Initialize()
    {
        prevParticlesInShovel = 0;
    }

    void Update()
    {
        if (terrain && shovel)
        {
            agxTerrain.Shovel shovelNative = shovel.Native;

            agxTerrain.TerrainToolCollection tmpTools = terrain.Native.getToolCollection(shovelNative);
            // When the terrain has no tool collection for the shovel, nothing is counted and the
            // previous count is left unchanged.
            if (tmpTools != null)
            {
                particlesInShovel = tmpTools.getSoilParticleAggregate().getInnerBodyParticles().Count;

                if (prevParticlesInShovel != particlesInShovel)
                {
                    CallOnMassVariation(particlesInShovel);
                }
                prevParticlesInShovel = particlesInShovel;
            }
        }
    }
}
