/*
 * Records which vertices of the attached AGX deformable terrain changed in each simulation step,
 * with their heights, packed into integer slots for ModelDeformableTerrainPI to apply. The
 * SimulationPost callback runs UpdateModifiedAndBackupVertexList, which packs up to 300 native
 * modified vertices, merges them into modifiedVertices by position, then copies those entries into
 * the 900-slot backUpVertices. The sync manager reads both public lists and calls
 * ClearModifiedVertices once the modified list has been applied; the backup list is cleared only
 * by ClearBackupVertices.
 */
using System;
using System.Collections.Generic;
using AGXUnity;
using AGXUnity.Model;
using agx;
using System.Linq;
using UnityEngine;
using agxTerrain;
using Unity.Collections.LowLevel.Unsafe;
using System.Collections;

public class ModelDeformableTerrainSim : AGXUnity.ScriptComponent
{
    /// <summary>
    /// Fixed-length slot buffer where -1 marks a free slot, so Count is the capacity (300), not the
    /// entry count.
    /// </summary>
    [HideInInspector]
    public List<int> modifiedVertices;
    [HideInInspector]
    public List<int> backUpVertices;

    public int terrainId;
    [SerializeField]
    private bool allowUpdateModifiedAndBackupVertices = true;
    private int modifiedVerticesBufferLengt = 300; 
    /// <summary>
    /// Next slot to overwrite once no free slot remains; it wraps at the buffer length.
    /// </summary>
    private int modifiedVerticesBufferIndex = -1;
    private int backupVerticesBufferIndex = -1;
    private int backupVerticesMultiplier = 3;

    private AGXUnity.Model.DeformableTerrain terrain;


    protected override bool Initialize()
    {
        if (terrain == null)  {
            terrain = GetComponent<AGXUnity.Model.DeformableTerrain>();
        }

        if (terrain == null) {
            Debug.LogError("ModelDeformableTerrain: Terrain not found");
            return false;
        }
        
        modifiedVertices = new List<int>(new int[modifiedVerticesBufferLengt]);
        backUpVertices = new List<int>(new int[backupVerticesMultiplier * modifiedVerticesBufferLengt]);
        modifiedVerticesBufferIndex = 0;
        backupVerticesBufferIndex = 0;

        InitilizeModifiedVerticesList();
        InitilizeBackupVerticesList();
        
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

    private void InitilizeModifiedVerticesList()
    {   
        modifiedVerticesBufferIndex = 0;
        for (int i = 0; i < modifiedVertices.Count; i++)
        {
            modifiedVertices[i] = -1;
        }
    }
    
    private void InitilizeBackupVerticesList()
    {        
        for (int i = 0; i < backUpVertices.Count; i++)
        {
            backUpVertices[i] = -1;
        }
    }
        

    private void OnPostStepForward()
    {
        if (allowUpdateModifiedAndBackupVertices)
        {
            // Started by name, so the method name must stay as written. The body runs up to its
            // yield immediately.
            StartCoroutine("UpdateModifiedAndBackupVertexList");
        }
    }
    
    
    private IEnumerator UpdateModifiedAndBackupVertexList()
    {
        ModifiedVerticesVector verts = terrain.Native.getModifiedVertices();
        
        int len = Mathf.Min(modifiedVerticesBufferLengt, verts.Count);
        
        if (verts.Count > 0)
        {
            for (int i = 0; i < len; i++)
            {
                var v = verts[i];
                // Tenths of a metre truncated to an int: 2.34 m is stored as 23. When packed,
                // values above 1023 (102.3 m) clamp to 1023 and negative values clamp to 0.
                int height = (int)((float)terrain.Native.getHeight(v) * 10f);
                CompressAndAddVertex((int)v.x, (int)v.y, height);
            }

            AddVerticesToBackup();
        }
        yield return null;
    }
    
    /// <summary>
    /// Only positive slots are compared. A match on x and y replaces that entry's height; otherwise
    /// the vertex goes into a new slot.
    /// </summary>
    private void CompressAndAddVertex(int x, int y, int auxHeight)
    {
        for (int i = 0; i < modifiedVertices.Count; i++)
        {
            if (modifiedVertices[i] > 0)
            {
                int compressedInfo = modifiedVertices[i];
                
                
                int xV = ((compressedInfo >> 20) & 0x3FF);
                int yV = ((compressedInfo >> 10) & 0x3FF);
                
                if (x == xV && y == yV)
                {
                    modifiedVertices[i] = CompressVertexInfo(x, y, auxHeight);
                    return;
                }
            }
        }
        int compressVertex = CompressVertexInfo(x, y, auxHeight);
        CustomAddVertex(compressVertex);
    }

    /// <summary>
    /// Prefers the first -1 slot. With none left, it overwrites the slot at
    /// modifiedVerticesBufferIndex and advances it, wrapping from 299 to 0.
    /// </summary>
    private void CustomAddVertex(int compressedInfo)
    {
        int index = modifiedVertices.IndexOf(-1);
        if (index != -1)
        {
            modifiedVertices[index] = compressedInfo;
            return;
        }
        
        modifiedVertices[modifiedVerticesBufferIndex] = compressedInfo;
        modifiedVerticesBufferIndex++;
        if (modifiedVerticesBufferIndex >= modifiedVertices.Count)
        {
            modifiedVerticesBufferIndex = 0;
        }
       
    }
    
    private void AddVerticesToBackup()
    {
        for (int i = 0; i < modifiedVertices.Count; i++)
        {
            // The scan stops at the first non-positive slot, so entries after a free slot are not
            // backed up.
            if (modifiedVertices[i] <= 0)
                return;
            
            int compressedInfo = modifiedVertices[i];
            
            int modifiiedPosX = ((compressedInfo >> 20) & 0x3FF);
            int modifiiedPosY = ((compressedInfo >> 10) & 0x3FF);
            int height = compressedInfo & 0x3FF;

            bool modified = false;
            for (int j = 0; j < backUpVertices.Count; j++)
            {
                // Backup entries are searched only up to the first free slot.
                if (backUpVertices[j] <= 0)
                    break;
                
                int compressedInfoBackup = backUpVertices[j];
                
                int backupPosX = ((compressedInfoBackup >> 20) & 0x3FF);
                int backupPosY = ((compressedInfoBackup >> 10) & 0x3FF);
                
                if (modifiiedPosX == backupPosX && modifiiedPosY == backupPosY)
                {
                    backUpVertices[j] = CompressVertexInfo(backupPosX, backupPosY, height);
                    modified = true;
                    break;
                }
            }

            if (!modified)
            {
                // A new position goes to the first free backup slot or, when all 900 are used, to
                // the backup ring index.
                int index = backUpVertices.IndexOf(-1);
                if (index != -1)
                {
                    backUpVertices[index] = compressedInfo;
                    continue;
                }
                backUpVertices[backupVerticesBufferIndex] = compressedInfo;
                backupVerticesBufferIndex++;
                if (backupVerticesBufferIndex >= backUpVertices.Count)
                {
                    backupVerticesBufferIndex = 0;
                }
            }
            
        }
        
    }

    /// <summary>
    /// Packs x &lt;&lt; 20, y &lt;&lt; 10 and the clamped 10-bit height: x 5, y 7, height 23 gives
    /// 5242880 + 7168 + 23 = 5250071.
    /// </summary>
    private int CompressVertexInfo(int posX, int posY, int height)
    {
        return (posX << 20) | (posY << 10) | Mathf.Clamp(height, 0, 0x3FF);

    }

    /// <summary>
    /// Resets every slot to -1 and the ring index to 0.
    /// </summary>
    public void ClearModifiedVertices()
    {
        InitilizeModifiedVerticesList();
    }
    
    /// <summary>
    /// Resets the backup slots to -1 but leaves the backup ring index unchanged.
    /// </summary>
    public void ClearBackupVertices()
    {
        InitilizeBackupVerticesList();
    }
}
