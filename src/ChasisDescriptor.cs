/*
 * Marks a vehicle with the chasis transform that other components look up.
 */
using NaughtyAttributes;
using UnityEngine;

[DisallowMultipleComponent]
public class ChasisDescriptor : BaseVehicleDescriptor
{
    public Transform chasis;
}
