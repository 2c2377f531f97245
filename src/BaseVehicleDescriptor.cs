using UnityEngine;

/// <summary>
/// A component that describes a part of a vehicle (its shovels, its chassis) for the services.
/// </summary>
public class BaseVehicleDescriptor : MonoBehaviour { }
