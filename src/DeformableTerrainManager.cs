/*
 * Collects every ModelDeformableTerrainSim in the scene at Start so one can be looked up by
 * terrainId.
 */
using UnityEngine;

public class DeformableTerrainManager : MonoBehaviour
{
    private ModelDeformableTerrainSim[] deformableTerrains;

    private void Start() => Initialize();

    private void Initialize()
    {
        deformableTerrains = FindObjectsOfType<ModelDeformableTerrainSim>();
    }

    /// <summary>
    /// Linear search that returns the first terrain with a matching id, or null when none matches.
    /// It needs Start to have filled the array first.
    /// </summary>
    public ModelDeformableTerrainSim GetTerrain(int id)
    {
        foreach (ModelDeformableTerrainSim terrain in deformableTerrains)
        {
            if (terrain.terrainId == id)
            {
                return terrain;
            }
        }
        return null;
    }
    
}
