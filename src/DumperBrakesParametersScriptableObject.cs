/*
 * ScriptableObject asset, made from the Create menu, that holds tunable brake values with
 * defaults. These cover heating, cooling, retarder, RPM references, ambient temperature, slope,
 * load and inclination factors, temperature bands and a minimum speed. Nothing here reads them or
 * checks their ranges.
 */
using UnityEngine;

/// <summary>
/// The menu entry carries its own name, which differs from the class name.
/// </summary>
[CreateAssetMenu(fileName = "Dumper Brakes Parameters", menuName = "ScriptableObject/TruckBrakesParametersScriptableObject", order = 1)]
public class DumperBrakesParametersScriptableObject : ScriptableObject
{
    public float brakeEngineForce = 0.2f;
    public float brakeHeatingCoefficient = 1;
    public float brakeRedZonerMultiplier = 2;
    public float brakeCoolingCoefficient = 1;
    public float brakeRetarderModifier = 0.5f;
    public float coolingRPMReference = 2500;
    public float minRPMForARC = 2200;
    public float maxDifRPMForARC = 400;
    public float atmosphereTemperature = 20;
    public float minSlopeToHeatinBrakes = 3;
    public float loadMultiplier = 1;
    public float inclinationMultiplier = 1;

    /// <summary>
    /// Ascending temperature thresholds: 90, 115, 124, 150.
    /// </summary>
    public float tempBaja = 90;
    public float tempNormal = 115;
    public float tempCritical = 124;
    public float tempSuperCritical = 150;

    public float minSpeedToApplyBrakes = 1f;
}
