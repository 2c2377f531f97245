/*
 * Holds brake inputs as settable properties: a normalized brake level, a parking-brake flag and
 * effectiveness.
 */
using VehicleDynamics;
using VehicleDynamics.ComponentBasedModel;
using UnityEngine;

public class XEBrakes : BaseVehicleComponent, IXEBrakes
{
    public float NormalizedBrake { get; set; }

    public bool ParkingBrake { get; set; }
    public float Effectiveness { get; set; }
}
