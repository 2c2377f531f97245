/*
 * Tracks the AGX rigid bodies registered for collision handling, each with its MultiTag, in a
 * dictionary keyed by the body. The other classes here implement Zenject's IInitializable with an
 * empty Initialize, so resolving them at startup runs none of their code.
 */
namespace TellaDor.Services.Algoryx
{
    using System.Collections.Generic;
    using AGXUnity;
    using UnityEngine;
    using Zenject;

    public interface IAlgoryxCollisionsService
    {
        void RegisterDynamicRigidBody(RigidBody rigidBody, MultiTag tags);
        void DesregisterDynamicRigidBody(RigidBody rigidBody);
    }

    /// <summary>
    /// The AGX bodies whose collisions the product follows, with their tags.
    /// </summary>
    public class AlgoryxCollisionsService : IAlgoryxCollisionsService
    {
        /// <summary>
        /// The dictionary holds one entry per body and is exposed directly, so readers see each
        /// registration as soon as it is made.
        /// </summary>
        public Dictionary<RigidBody, MultiTag> DynamicRigidBodies { get; } = new Dictionary<RigidBody, MultiTag>();

        public void RegisterDynamicRigidBody(RigidBody rigidBody, MultiTag tags)
        {
            // A null body is skipped, and registering a body again replaces its tags instead of
            // adding a second entry.
            if (rigidBody != null) DynamicRigidBodies[rigidBody] = tags;
        }

        public void DesregisterDynamicRigidBody(RigidBody rigidBody)
        {
            // Removing a body that was never registered changes nothing, while a null body makes
            // Dictionary.Remove throw ArgumentNullException.
            DynamicRigidBodies.Remove(rigidBody);
        }
    }

    // The classes below are bound by SimuMineProductInstaller; no line of the scripts calls more of them.
    public class AlgoryxNetworkPhysicsManager : MonoBehaviour, IInitializable { public void Initialize() { } }
}

namespace TellaDor.MultiplayerTools
{
    public class NetworkPhysicsManager : UnityEngine.MonoBehaviour, Zenject.IInitializable { public void Initialize() { } }
}

namespace TellaDor.Services.Algoryx.Plugins
{
    public class CargoCollisionPlugin : Zenject.IInitializable { public void Initialize() { } }
}

namespace TellaDor.Services.Algoryx.Balancer
{
    public class CargoIsTranslatedBetweenZonesModule : UnityEngine.MonoBehaviour, Zenject.IInitializable { public void Initialize() { } }
    public class CargoIsTranslatedCheckingDistance : UnityEngine.MonoBehaviour, Zenject.IInitializable { public void Initialize() { } }
}

namespace TellaDor.Services.Orchestrator.Plugins.AlgorixPlugin
{
    public class AlgoryxSimulationPlugin : Zenject.IInitializable { public void Initialize() { } }
}

namespace SimuMine.Services
{
    public class SceneObjectsService : Zenject.IInitializable { public void Initialize() { } }
}

namespace Tellador.DynamicObject.Services
{
    public class AGXDynamicObjectsManager : UnityEngine.MonoBehaviour, Zenject.IInitializable { public void Initialize() { } }
    public class AGXStaticObjectsManager : Zenject.IInitializable { public void Initialize() { } }
}
