/*
 * Tests how vertex heights dug in one deformable terrain are recorded and copied to another.
 * Changes are kept as packed integers, with x shifted by 20 bits, y by 10, and the height times
 * ten in the low ten bits, as Packed builds them; cleared entries read -1. The Sync helper wires a
 * simulation terrain and a PI terrain to an AGXDeformableTerrainSyncManager with the given
 * frequency, then runs one frame so all three start.
 */
using System.Linq;
using AGXUnity.Model;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class TerrainSyncTests
{
    class Sync
    {
        public ModelDeformableTerrainSim Sim;
        public ModelDeformableTerrainPI PI;
        public AGXDeformableTerrainSyncManager Manager;

        public Sync(float frequency)
        {
            SceneManager.LoadScene("mine");
            // The sync manager comes first in the scene, so it starts before the terrains initialize.
            Manager = new GameObject("Sync").AddComponent<AGXDeformableTerrainSyncManager>();
            Sim = new GameObject("SimTerrain").AddComponent<ModelDeformableTerrainSim>();
            Sim.gameObject.AddComponent<DeformableTerrain>();
            Sim.terrainId = 1;
            PI = new GameObject("PITerrain").AddComponent<ModelDeformableTerrainPI>();
            PI.gameObject.AddComponent<DeformableTerrain>();
            Manager.Set("terrainSim", Sim).Set("terrainPI", PI).Set("frequency", frequency);
            PI.Set("syncManager", Manager);
            Engine.RunFrame();
        }

        public agxTerrain.Terrain SimTerrain => Sim.GetComponent<DeformableTerrain>().Native;
        public agxTerrain.Terrain PITerrain => PI.GetComponent<DeformableTerrain>().Native;
    }

    /// <summary>
    /// Packed(3, 4, 15) is 3 &lt;&lt; 20 = 3145728 plus 4 &lt;&lt; 10 = 4096 plus 15, giving
    /// 3149839; the height field holds 0 to 1023.
    /// </summary>
    static int Packed(int x, int y, int height) => (x << 20) | (y << 10) | height;

    [Fact]
    public void DugHeightsReachThePITerrainAndTheManagerFindsTerrainsById()
    {
        // With 0.05 the sync happens within the 0.1-second run below, while 100 in the other tests
        // keeps it from happening on its own.
        var sync = new Sync(0.05f);
        sync.SimTerrain.setHeight(new agx.Vec2i(3, 4), 1.5);
        Engine.RunFrame();
        // A height of 1.5 is stored as 15.
        Assert.Contains(Packed(3, 4, 15), sync.Sim.modifiedVertices);
        Engine.RunFor(0.1f);
        Assert.Equal(1.5, sync.PITerrain.getHeight(new agx.Vec2i(3, 4)), 3);
        // After syncing, each modified entry is reset to -1 rather than removed.
        Assert.All(sync.Sim.modifiedVertices, v => Assert.Equal(-1, v));

        // The new manager finds terrains by terrainId: 1 is the simulation terrain, and 2 matches
        // nothing.
        var manager = new GameObject("Manager").AddComponent<DeformableTerrainManager>();
        Engine.RunFrame();
        Assert.Same(sync.Sim, manager.GetTerrain(1));
        Assert.Null(manager.GetTerrain(2));

        // This terrain both records its own changes and accepts heights from others, and its
        // collider's 33-sample heightmap sets the size of the stored original heights.
        var both = new GameObject("Terrain").AddComponent<ModelDeformableTerrain>()
            .Set("allowUpdateModifiedAndBackupVertices", true).Set("syncManager", sync.Manager)
            .Set("terrainCollider", new GameObject("Collider").AddComponent<TerrainCollider>());
        both.Get<TerrainCollider>("terrainCollider").terrainData = new TerrainData { heightmapResolution = 33 };
        var terrain = both.gameObject.AddComponent<DeformableTerrain>().Native;
        Engine.RunFrame();
        terrain.setHeight(new agx.Vec2i(1, 2), 0.7);
        Engine.RunFrame();
        Assert.Contains(Packed(1, 2, 7), both.modifiedVertices);
        // Packed height 42 becomes 4.2 when applied, reversing the times-ten packing.
        both.RequestSetHeightFromOtherTerrain(new[] { Packed(9, 9, 42) }.ToList(), true);
        Engine.RunFrame();
        Assert.Equal(4.2, terrain.getHeight(new agx.Vec2i(9, 9)), 3);
        Assert.Equal(33, both.GetOriginaTerrainHeights().GetLength(0));

        both.ClearBackupVertices();
        // A negative height is stored as 0.
        terrain.setHeight(new agx.Vec2i(1, 3), -0.5);
        Engine.RunFrame();
        Assert.Contains(Packed(1, 3, 0), both.backUpVertices);
    }

    [Fact]
    public void KeyMHandsTheModifiedVerticesAndKeyBTheBackup()
    {
        var sync = new Sync(100);
        sync.SimTerrain.setHeight(new agx.Vec2i(5, 7), 2.34);
        sync.SimTerrain.setHeight(new agx.Vec2i(6, 7), 1.0);
        Engine.RunFrame();
        sync.SimTerrain.setHeight(new agx.Vec2i(5, 7), 2.0);
        Engine.RunFrame();
        // Vertex (5, 7), changed twice, keeps one entry with its latest value, 2.0 stored as 20,
        // so two vertices give two entries.
        Assert.Equal(2, sync.Sim.modifiedVertices.Count(v => v > 0));
        Assert.Contains(Packed(5, 7, 20), sync.Sim.modifiedVertices);
        Assert.Equal(0, sync.PITerrain.getHeight(new agx.Vec2i(5, 7)));

        // Key M copies the modified vertices to the PI terrain and clears them. Key B later
        // restores both vertices from the backup, even after the PI value was reset to 0.
        Engine.PressKey(KeyCode.M);
        Engine.RunFrames(2);
        Assert.Equal(2.0, sync.PITerrain.getHeight(new agx.Vec2i(5, 7)), 3);
        Assert.DoesNotContain(sync.Sim.modifiedVertices, v => v > 0);

        sync.PITerrain.setHeight(new agx.Vec2i(5, 7), 0);
        Engine.PressKey(KeyCode.B);
        Engine.RunFrames(2);
        Assert.Equal(2.0, sync.PITerrain.getHeight(new agx.Vec2i(5, 7)), 3);
        Assert.Equal(1.0, sync.PITerrain.getHeight(new agx.Vec2i(6, 7)), 3);
    }

    [Fact]
    public void BackupKeepsOneEntryAVertexAfterTheModifiedListIsCleared()
    {
        var sync = new Sync(100);
        sync.SimTerrain.setHeight(new agx.Vec2i(5, 7), 2.34);
        Engine.RunFrame();
        // 2.34 is stored as 23.
        Assert.Contains(Packed(5, 7, 23), sync.Sim.backUpVertices);
        sync.Sim.ClearModifiedVertices();
        sync.SimTerrain.setHeight(new agx.Vec2i(5, 7), 3.1);
        sync.SimTerrain.setHeight(new agx.Vec2i(8, 1), 0.5);
        Engine.RunFrame();
        // The backup keeps one entry per vertex, updating (5, 7) from 23 to 31, and adds the new
        // vertex after it.
        var backup = sync.Sim.backUpVertices.Where(v => v > 0).ToArray();
        Assert.Equal(new[] { Packed(5, 7, 31), Packed(8, 1, 5) }, backup);
        sync.Sim.ClearBackupVertices();
        // Except sets aside entries kept from before the clear, so only the newly dug vertex is
        // checked.
        sync.SimTerrain.setHeight(new agx.Vec2i(2, 2), 1.2);
        Engine.RunFrame();
        Assert.Equal(new[] { Packed(2, 2, 12) }, sync.Sim.backUpVertices.Where(v => v > 0).Except(backup));

        sync.Sim.ClearModifiedVertices();
        // Out-of-range heights are stored at the limits: -0.5 as 0 and 150 as 1023, the largest
        // ten-bit value.
        sync.SimTerrain.setHeight(new agx.Vec2i(4, 4), -0.5);
        sync.SimTerrain.setHeight(new agx.Vec2i(6, 6), 150);
        Engine.RunFrame();
        Assert.Contains(Packed(4, 4, 0), sync.Sim.modifiedVertices);
        Assert.Contains(Packed(6, 6, 1023), sync.Sim.modifiedVertices);
    }
}
