/*
 * Describes a vehicle's shovels, each entry bundling its detector, load limits, sand mounds,
 * emptying generator and terrain shovel.
 */
using UnityEngine;
using AGXUnity.Model;
using NaughtyAttributes;

[DisallowMultipleComponent]
public class ShovelDescriptor : BaseVehicleDescriptor
{
    public ShovelParameters[] shovels;
}

[System.Serializable]
public class ShovelParameters
{
    /// <summary>
    /// Range only limits the inspector slider to 1 to 10; values set from code are not clamped.
    /// </summary>
    [Range(1, 10)]public int ID;
    public AGXParticlesDetector detector;
    public ShovelLoadParameters shovelLoadParameters;
    public GameObject[] sandMounds;
    public EmptyingParticleGenerator emptying;
    public GameObject SandAmountGO;
    public DeformableTerrainShovel deformableTerrainShovel;
}
