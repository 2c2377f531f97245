/*
 * Builds the user vehicle's settings once, at construction, from two configuration values: the
 * load, parsed as a float, and a parameters asset loaded from Resources by its path. The factory
 * creates an empty GameObject named after the vehicle id, adds a Vehicle and passes it to the
 * callback before returning it.
 */
namespace VehicleFactory
{
    using System;
    using System.Globalization;
    using TellaDor.Configuration;
    using TellaDor.Vehicles;
    using UnityEngine;
    using VehicleDynamics.ComponentBasedModel;
    using Zenject;

    public interface IVehicleConfigurationParserService
    {
        MotorVehicleParsedSettings MotorVehicleParsedSettings { get; }
        UserVehicleSettings UserVehicle { get; }
    }

    public class MotorVehicleParsedSettings
    {
        public float loadPercentage;
    }

    public class UserVehicleSettings
    {
        public AGXVehicleParametersData AGXVehicleParameters;
    }

    /// <summary>
    /// The user vehicle's settings, parsed from the product configuration: its initial load and its AGX parameters asset.
    /// </summary>
    public class VehicleConfigurationParserService : IVehicleConfigurationParserService
    {
        public VehicleConfigurationParserService(IConfiguration configuration)
        {
            // The invariant culture makes a value such as 0.75 parse the same on systems that use
            // a decimal comma; a value that is not a number makes float.Parse throw, so the
            // service is not built.
            MotorVehicleParsedSettings = new MotorVehicleParsedSettings
            {
                loadPercentage = float.Parse(configuration.GetValue("Vehicle_LoadPercentage"), CultureInfo.InvariantCulture)
            };
            // Resources.Load gives null when nothing is found at the path, and the as cast gives
            // null for an asset of another type, so AGXVehicleParameters can be null without any
            // error.
            UserVehicle = new UserVehicleSettings
            {
                AGXVehicleParameters = Resources.Load(configuration.GetValue("Vehicle_AGXParameters")) as AGXVehicleParametersData
            };
        }

        public MotorVehicleParsedSettings MotorVehicleParsedSettings { get; }
        public UserVehicleSettings UserVehicle { get; }
    }

    /// <summary>
    /// Creates the user's AGX vehicle.
    /// </summary>
    public class AlgoryxUserVehicleFactory : IFactory<int, Action<IUserVehicle>, IUserVehicle>
    {
        public IUserVehicle Create(int vehicleId, Action<IUserVehicle> onCreated)
        {
            var vehicle = new GameObject("UserVehicle" + vehicleId).AddComponent<Vehicle>();
            // Unity runs the new Vehicle's Start only before its first update, so components the
            // callback adds are still gathered and initialized by it.
            onCreated?.Invoke(vehicle);
            return vehicle;
        }
    }
}

namespace TellaDor.Vehicles
{
    using UnityEngine;

    public interface IUserVehicle { }

    /// <summary>
    /// AGX settings of a vehicle, among them the material of the terrain it digs.
    /// </summary>
    [CreateAssetMenu(fileName = "AGXVehicleParameters", menuName = "ScriptableObject/AGXVehicleParameters", order = 1)]
    public class AGXVehicleParametersData : ScriptableObject
    {
        public AGXUnity.Model.DeformableTerrainMaterial DeformableTerrainMaterial;
    }
}
