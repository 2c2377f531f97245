/*
 * Applies packed vertex heights received from another terrain component to this object's AGX
 * deformable terrain. RequestSetHeightFromOtherTerrain stores the buffer and sets a flag. The
 * SimulationPost callback, registered in Initialize and removed in OnDestroy, then writes the
 * heights once and, for modified buffers, asks the sync manager to clear the source buffer.
 */
using AGXUnity;
using System.Collections.Generic;
using UnityEngine;
using agxTerrain;
using Unity.Collections.LowLevel.Unsafe;

public class ModelDeformableTerrainPI : AGXUnity.ScriptComponent
{
    [SerializeField]
    private AGXDeformableTerrainSyncManager syncManager;
    
    private bool allowUpdateHeight = false;
    private AGXUnity.Model.DeformableTerrain terrain;
    private List<int> verticesFromOtherTerrain;
    private bool gotModifiedVertices;


    protected override bool Initialize()
    {
        if (terrain == null)
        {
            terrain = GetComponent<AGXUnity.Model.DeformableTerrain>();
        }

        if (terrain == null)
        {
            Debug.LogError("ModelDeformableTerrain: Terrain not found");
            return false;
        }
        
        AGXUnity.StepCallbackFunctions simulationCallbacks = AGXUnity.Simulation.Instance.StepCallbacks;
        simulationCallbacks.SimulationPost += OnPostStepForward;        

        return true;
    }

    protected override void OnDestroy()
    {
        if (AGXUnity.Simulation.HasInstance)
            AGXUnity.Simulation.Instance.StepCallbacks.SimulationPost -= OnPostStepForward;
        base.OnDestroy();
    }

    private void OnPostStepForward()
    {
        if (allowUpdateHeight)
        {
            SetHeightFromVerticesList(verticesFromOtherTerrain);
            if (gotModifiedVertices)
            {
                // Clearing comes after the heights are written, so the next push carries only
                // vertices recorded since this one.
                syncManager.ResetModifiedVertex();
            }
            // Resetting the flag makes each request apply only once.
            allowUpdateHeight = false;
        }
    }
    
    /// <summary>
    /// Splits x from bits 20–29, y from bits 10–19 and height from bits 0–9. For example, 5250071
    /// gives vertex (5, 7) with height 23, which is applied as 2.3 m.
    /// </summary>
    private void DecompressVertexInfo(int compressVertexInfo, out int posX, out int posY, out int height)
    {
        posX = ((compressVertexInfo >> 20) & 0x3FF);
        posY = ((compressVertexInfo >> 10) & 0x3FF);
        height = compressVertexInfo & 0x3FF;
    }


    public void SetHeightFromVerticesList(List<int> verticesList)
    {
        for (int i = 0; i < verticesList.Count; i++)
        {
            if (verticesList[i] >= 0)
            {
                int posX, posY, height;
                DecompressVertexInfo(verticesList[i], out posX, out posY, out height);
                agx.Vec2i vertice = new agx.Vec2i(posX, posY);
                float realHeight = height/10f;
                terrain.Native.setHeight(vertice, realHeight);
            }
        }
    }

    /// <summary>
    /// Keeps a reference to the caller's list, not a copy. A second request before the next step
    /// replaces the first.
    /// </summary>
    public void RequestSetHeightFromOtherTerrain(List<int> verticesCompressed, bool modified) {
        gotModifiedVertices = modified;
        allowUpdateHeight = true;
        verticesFromOtherTerrain = verticesCompressed;
    }
}
