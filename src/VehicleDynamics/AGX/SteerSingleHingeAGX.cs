/*
 * Turns one hinge to a target angle. Init fetches the hinge's lock controller and converts the
 * limit to radians. Each OnUpdate then sets the lock position to NormalizedSteer times that limit.
 */
namespace VehicleDynamics.AGX
{
    using AGXUnity;
    using VehicleDynamics.ComponentBasedModel;

    /// <summary>
    /// Steers one articulation hinge through its lock controller, as DumperSteerAGX steers two wheels.
    /// </summary>
    public class SteerSingleHingeAGX : BaseVehicleComponent, ISteer
    {
        public Constraint SteerHinge;
        public float MaxTurnDegrees = 40;
        public float NormalizedSteer { get; set; }

        private LockController _lockController;
        private float maxRad = 1;

        public override void Init()
        {
            _lockController = SteerHinge.GetController<LockController>().GetInitialized<LockController>();
            // With 40 degrees this is about 0.698 rad, so a steer of 0.5 locks the hinge at about
            // 0.349 rad.
            maxRad = (float)agx.agxSWIG.degreesToRadians(MaxTurnDegrees);
        }

        public override void OnUpdate()
        {
            _lockController.Position = NormalizedSteer * maxRad;
        }
    }
}
