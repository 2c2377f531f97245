/*
 * Finds the local and the remote Vehicle by scanning the scene on every read; nothing is cached.
 */
namespace VehicleDynamics
{
    using System.Linq;
    using UnityEngine.Networking;
    using VehicleDynamics.ComponentBasedModel;

    public interface IVehicleService
    {
        Vehicle MainVehicle { get; }
        Vehicle RemoteMotorVehicle { get; }
    }

    /// <summary>
    /// The vehicles of the scene: this station's own (local player) and the remote one.
    /// </summary>
    public class VehicleService : IVehicleService
    {
        public Vehicle MainVehicle => Find(true);
        public Vehicle RemoteMotorVehicle => Find(false);

        private static Vehicle Find(bool local)
        {
            return UnityEngine.Object.FindObjectsOfType<Vehicle>().FirstOrDefault(v =>
            {
                var identity = v.GetComponent<NetworkIdentity>();
                // A Vehicle without a NetworkIdentity counts as local. When no Vehicle matches,
                // FirstOrDefault gives null, and with several matches the one picked depends on
                // the unordered result of FindObjectsOfType.
                return (identity == null || identity.isLocalPlayer) == local;
            });
        }
    }
}
