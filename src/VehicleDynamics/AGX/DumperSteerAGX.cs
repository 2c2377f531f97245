/*
 * Drives a pair of steered wheel joints from one normalized steer input. Init caches a lock
 * controller on each wheel constraint and converts MaxTurnDegrees to radians, so it must run
 * before OnUpdate or ToString. Each update then writes the same target angle to both locks, but
 * only while Effectiveness is exactly 1.
 */
namespace VehicleDynamics.AGX
{
    using AGXUnity;
    using System.Text;
    using VehicleDynamics.ComponentBasedModel;
    using UnityEngine;

    public class DumperSteerAGX : BaseVehicleComponent, ISteer
    {
        /// <summary>
        /// Constraint rotation axis should be the wheel rotation
        /// </summary>
        [SerializeField] private AGXUnity.Constraint consAngleLeftWheel;
        /// <summary>
        /// Constraint rotation axis should be the wheel rotation
        /// </summary>
        [SerializeField] private AGXUnity.Constraint consAngleRightWheel;


        /// <summary>
        /// Read only once, in Init: changing it after Init has no effect until Init runs again.
        /// </summary>
        public float MaxTurnDegrees = 40;
        public float NormalizedSteer { get; set; }
        public float Effectiveness { get; set; }
        public float CurrentSteer { get; }

        private StringBuilder _sb = new StringBuilder();
        private LockController _leftWheelLockController;
        private LockController _rightWheelLockController;
        private float maxRad = 1;

        public override void Init()
        {
            // Takes the second LockController on each constraint's object, so every constraint
            // needs at least two of them or the index throws.
            _leftWheelLockController = consAngleLeftWheel.GetComponents<LockController>()[1];
            _rightWheelLockController = consAngleRightWheel.GetComponents<LockController>()[1];

            _leftWheelLockController.GetInitialized<LockController>();
            _rightWheelLockController.GetInitialized<LockController>();
            // With the default 40 degrees this gives about 0.698 rad, the target reached at full
            // steer.
            maxRad = (float) agx.agxSWIG.degreesToRadians(MaxTurnDegrees);
            Effectiveness = 1;
        }

        public override void OnUpdate()
        {
            // Exact float comparison: any value other than 1, such as 0.999, leaves both wheels at
            // their last target.
            if (Effectiveness == 1.0f)
                SetSteer();
        }

        private void SetSteer()
        {
            // Both wheels get the same target: a steer of 0.5 with 40 degrees gives about 0.349
            // rad on each.
            _leftWheelLockController.Position = NormalizedSteer * maxRad;
            _rightWheelLockController.Position = NormalizedSteer * maxRad;
        }

        public override string ToString()
        {
            // The shared builder is cleared so that text from an earlier call is not carried over.
            _sb.Clear();
            _sb.Append("-- Steer Info ---\n");
            _sb.Append(string.Format("Normalized Steer: {0:F3}\n", NormalizedSteer));
            _sb.Append(string.Format("Effectiveness Steer: {0:F3}\n", Effectiveness));
            _sb.Append(string.Format("Left Wheel  -> Position [{0:F3}]\n", _leftWheelLockController.Position));
            _sb.Append(string.Format("Right Wheel -> Position [{0:F3}]\n", _rightWheelLockController.Position));

            return _sb.ToString();
        }
    }
}
