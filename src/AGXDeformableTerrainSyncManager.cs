/*
 * Copies terrain edits from the simulation-side terrain component to the PI-side one. A coroutine
 * pushes the recorded modified vertices every frequency seconds, and the M key forces a push of
 * the same list. The B key pushes the backup list. The PI side writes the heights on its next
 * simulation step and, for modified lists, calls back ResetModifiedVertex.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Zenject;
using AGXUnity;

public class AGXDeformableTerrainSyncManager : MonoBehaviour
{
    [SerializeField] private float frequency = 0.05f;

    [SerializeField] private ModelDeformableTerrainSim terrainSim;
    [SerializeField] private ModelDeformableTerrainPI terrainPI;

    private void Start()
    {
        StartCoroutine(SyncTerrainsCoroutine());
    }

    private void Update()
    {
        if (Input.GetKeyDown(KeyCode.M))
        {
            terrainPI.RequestSetHeightFromOtherTerrain(terrainSim.modifiedVertices, true);
        }else if (Input.GetKeyDown(KeyCode.B) && terrainSim.backUpVertices.Count > 0)
        {
            // Passing false stops the PI side from clearing anything after the backup list is
            // applied.
            terrainPI.RequestSetHeightFromOtherTerrain(terrainSim.backUpVertices, false);
        }
    }
    
    private IEnumerator SyncTerrainsCoroutine()
    {
        while (true)
        {
            if (terrainSim.modifiedVertices.Count > 0)
            {
                terrainPI.RequestSetHeightFromOtherTerrain(terrainSim.modifiedVertices, true);
            }
            
            yield return new WaitForSeconds(frequency);
        }
    }

    public void ResetModifiedVertex()
    {
        terrainSim.ClearModifiedVertices();
    }
}
