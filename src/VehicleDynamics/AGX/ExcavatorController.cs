/*
 * Moves the excavator's swing and its three cylinders from operator values. Each one is driven
 * through its target speed controller after its lock controller is released. The constraint, speed
 * and lock arrays share one index order, so a single index addresses the same joint in each of
 * them. Locking and resetting walk all four entries.
 */
namespace VehicleDynamics.AGX
{
    using System;
    using AGXUnity;
    using UnityEngine;

    /// <summary>
    /// The excavator's attachments: the swing hinge and the boom, stick and bucket cylinders.
    /// </summary>
    public class ExcavatorController : MachineryAGXController
    {
        [SerializeField] private Constraint swingHinge;
        [SerializeField] private Constraint boomPrismatic;
        [SerializeField] private Constraint stickPrismatic;
        [SerializeField] private Constraint bucketPrismatic;

        [SerializeField] private float swingMod = 0.5f;
        [SerializeField] private float boomMod = 0.5f;
        [SerializeField] private float stickMod = 0.5f;
        [SerializeField] private float bucketMod = 0.5f;

        private Constraint[] _constraints;
        private TargetSpeedController[] _speedControllers;
        private LockController[] _lockControllers;
        private agx.Hinge _swingNativeHinge;
        private agx.Prismatic[] _nativePrismatics;

        public void SetSwing(float value)
        {
            // Every setter needs the arrays filled by InitializeConstraintsReferences first.
            _lockControllers[0].Enable = false;
            SetHingeSpeed(_swingNativeHinge, _speedControllers[0], value, swingMod, RPMmod);
        }

        public void SetBoom(float value) => SetCylinder(1, value, boomMod);
        public void SetStick(float value) => SetCylinder(2, value, stickMod);
        public void SetBucket(float value) => SetCylinder(3, value, bucketMod);

        private void SetCylinder(int index, float value, float mod)
        {
            _lockControllers[index].Enable = false;
            // The native prismatics leave out the swing, so each one sits one index lower:
            // SetStick passes 2 and uses _nativePrismatics[1], the stick.
            SetPrismaticSpeed(_nativePrismatics[index - 1], _speedControllers[index], value, mod, RPMmod);
        }

        protected override void InitializeConstraintsReferences()
        {
            // This order fixes the indices as 0 swing, 1 boom, 2 stick and 3 bucket; the setters
            // and both loops depend on it.
            _constraints = new[] { swingHinge, boomPrismatic, stickPrismatic, bucketPrismatic };
            // ConvertAll keeps the element order, so the controller arrays line up with
            // _constraints.
            _speedControllers = Array.ConvertAll(_constraints, GetTargetSpeedController);
            _lockControllers = Array.ConvertAll(_constraints, GetLockController);
            _swingNativeHinge = InitializeNativeHinge(swingHinge);
            _nativePrismatics = new[] { InitializeNativePrismatic(boomPrismatic), InitializeNativePrismatic(stickPrismatic), InitializeNativePrismatic(bucketPrismatic) };
            _init = true;
        }

        protected override void LockConstraints()
        {
            // Joints whose lock is already on are left alone; only released ones are locked again.
            for (int i = 0; i < _constraints.Length; i++)
                if (!_lockControllers[i].Enable)
                    LockConstraint(_constraints[i], _speedControllers[i], _lockControllers[i]);
        }

        protected override void ControllerConstraintsReset()
        {
            // Reset reaches all four joints whatever their lock state.
            for (int i = 0; i < _constraints.Length; i++)
                ResetConstraint(_constraints[i], _speedControllers[i], _lockControllers[i]);
        }
    }
}
