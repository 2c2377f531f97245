/*
 * Drives the dump body's hoist prismatic from the stored bucket value. SetBucketValue only records
 * the input; SetConstraintsSpeed later either moves the hoist through its speed controller or
 * locks it. Constraint references have to be set up first, because every other step uses the
 * controllers they fill.
 */
namespace VehicleDynamics.AGX
{
    using AGXUnity;
    using UnityEngine;

    /// <summary>
    /// The 775 dumper's body hoist: the bucket input raises and lowers the dump body.
    /// </summary>
    public class DumperController : MachineryAGXController
    {
        [SerializeField] private Constraint hoistPrismatic;
        [SerializeField] private float bucketMod = 0.5f;

        private TargetSpeedController _hoistSpeedController;
        private LockController _hoistLockController;
        private agx.Prismatic _hoistNativePrismatic;
        private float _bucketValue;

        public void SetBucketValue(float value)
        {
            _bucketValue = value;
        }

        protected override void InitializeConstraintsReferences()
        {
            _hoistSpeedController = GetTargetSpeedController(hoistPrismatic);
            _hoistLockController = GetLockController(hoistPrismatic);
            _hoistNativePrismatic = InitializeNativePrismatic(hoistPrismatic);
            _init = true;
        }

        protected override void LockConstraints()
        {
            // Locking is skipped when the lock is already on, so repeated calls leave a held hoist
            // as it is.
            if (!_hoistLockController.Enable)
                LockConstraint(hoistPrismatic, _hoistSpeedController, _hoistLockController);
        }

        protected override void SetConstraintsSpeed()
        {
            // When HasValue rejects the input, the hoist holds its position instead of moving.
            if (!HasValue(_bucketValue))
            {
                LockConstraints();
                return;
            }

            // The lock is released first so that only the speed controller acts on the hoist.
            _hoistLockController.Enable = false;
            SetPrismaticSpeed(_hoistNativePrismatic, _hoistSpeedController, _bucketValue, bucketMod, RPMmod);
        }

        protected override void ControllerConstraintsReset()
        {
            ResetConstraint(hoistPrismatic, _hoistSpeedController, _hoistLockController);
        }
    }
}
