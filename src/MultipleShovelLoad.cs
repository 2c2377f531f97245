using AGXUnity;
using AGXUnity.Model;
using UnityEngine;

/// <summary>
/// Logs the soil particle count inside one shovel for two terrains, every frame.
/// </summary>
public class MultipleShovelLoad : MonoBehaviour 
{
    public DeformableTerrain[] terrain;
    public DeformableTerrainShovel shovel;

    public float[] particlesInShovel;
    public DeformableTerrain terrain1;
    public DeformableTerrain terrain2;

    public float p1;
    public float p2;



    // Start is called before the first execution of Update after the MonoBehaviour is created
    void Start()
    {
        // Sized to the terrain array but not filled here.
        particlesInShovel = new float[terrain.Length];
    }

    // Update is called once per frame
    void Update()
    {
        // Needs the shovel and both terrains initialized, because Native is read every frame.
        agxTerrain.Shovel agxShovel = shovel.Native;
        agxTerrain.TerrainToolCollection shovelInTerrain1 = terrain1.Native.getToolCollection(agxShovel);
        // Counts the inner body particles of the shovel's soil aggregate in terrain1. The count is
        // stored as a float.
        p1 = shovelInTerrain1.getSoilParticleAggregate().getInnerBodyParticles().Count;
        agxTerrain.TerrainToolCollection shovelInTerrain2 = terrain2.Native.getToolCollection(agxShovel);
        p2 = shovelInTerrain2.getSoilParticleAggregate().getInnerBodyParticles().Count;
        print( "p1  = " + p1 + " p2 " + p2 );
    }
}
