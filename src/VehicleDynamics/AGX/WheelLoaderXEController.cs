/*
 * Drives a wheel loader's boom and bucket, two prismatic cylinders, from normalized speed
 * commands, and reads their angles back from two hinges. When SetConstraintsSpeed is called, each
 * cylinder gets a speed or is locked when the engine is off, the command is zero or the boom is at
 * a range limit. Nothing happens while the hydraulic lock is on. Kickout saves a boom or bucket
 * angle (NaN until saved) and later drives the joint back to it at a fixed speed, then locks it.
 * Floating mode frees the boom completely. In a test scene, Update also drives steer, boom and
 * bucket from the inspector sliders.
 */
namespace VehicleDynamics.AGX
{
    using System;
    using UnityEngine;
    using AGXUnity;
    using VehicleDynamics.ComponentBasedModel;

    public class WheelLoaderXEController : MachineryAGXController, IWheelLoaderXE, IWheelLoaderAGX, IBucket
    {
        /// <summary>
        /// Slider inputs are read only in a test scene and only while controllerEnabled is false.
        /// </summary>
        [SerializeField, Range(-1.0f, 1.0f)] private float _boom = 0.0f;
        [SerializeField, Range(-1.0f, 1.0f)] private float _bucket = 0.0f;
        [SerializeField, Range(-1.0f, 1.0f)] private float _drive = 0.0f;
        [SerializeField, Range(-1.0f, 1.0f)] private float _steer = 0.0f;

        /// <summary>
        /// Scale factors passed to SetPrismaticSpeed together with RPMmod. Kickout passes 1
        /// instead.
        /// </summary>
        [SerializeField] private float boomMod = 4.0f;
        [SerializeField] private float bucketMod = 0.8f;
        [SerializeField] private float driveMod = 0.8f;
        [SerializeField, Range(0.0f, 3.0f)] private float steerMod = 0.8f;

        [SerializeField] private Constraint BoomPrismatic;
        [SerializeField] private Constraint BucketPrismatic;
        [SerializeField] private Constraint _bucketHinge;
        [SerializeField] private Constraint _boomHinge;

        private RangeController _boomRangeController;
        private TargetSpeedController _boomSpeedController;
        private TargetSpeedController _bucketSpeedController;
        private RangeController _bucketRangeController;
        private LockController _bucketLockController;
        private LockController _boomLockController;

        /// <summary>
        /// Native joint handles made in InitializeConstraintsReferences and passed to every speed
        /// call.
        /// </summary>
        [HideInInspector] public agx.Prismatic _boomNativePrismatic;
        [HideInInspector] public agx.Prismatic _bucketNativePrismatic;

        private WheelLoaderDriveTrain _wheelLoaderDriveTrain = null;

        /// <summary>
        /// Set true whenever a speed is written and false when the joint is locked. IsBoomActive
        /// and IsBucketActive also require the joint to be in range.
        /// </summary>
        private bool _boomActive;
        private bool _bucketActive;
        /// <summary>
        /// Latched true once a kickout is within tolerance of its target, and reset each time a
        /// kickout mode is activated.
        /// </summary>
        private bool boomReachedPosition;
        private bool bucketReachedPosition;

        public bool WheelLoaderModeEnabled { get; set; }
        public float NormalizedBoomSpeedCmd { get; set; }
        public float NormalizedBucketSpeedCmd { get; set; }
        public bool IsBoomActive
        {
            get { return _boomActive && IsBoomInRange(); }
        }
        public bool IsBucketActive
        {
            get { return _bucketActive && IsBucketInRange(); }
        }
        public bool FloatingMode { get; set; }
        public bool InputsBlocked { get; set; }

        public bool KickoutBoomButtonActive { get; private set; }
        public bool KickoutBoomBottomModeActive { get; private set; }
        public bool KickoutBoomTopModeActive { get; private set; }

        /// <summary>
        /// NaN from Start until a position is saved. While it is NaN, the matching kickout mode can
        /// neither activate nor count as working.
        /// </summary>
        public float KickoutBoomTopPosSaved { get; private set; }
        public float KickoutBoomBottomPosSaved { get; private set; }

        [Header("Floating")]
        float kickoutBoomSpeed = 0.35f;
        float kickoutBucketSpeed = 0.35f;

        public float KickoutBoomPosTarget { get; private set; }
        private IHydraulicLock _hydraulicLock;

        public bool KickoutBucketButtonActive { get; private set; }
        public bool KickoutBucketBottomModeActive { get; private set; }
        public bool KickoutBucketTopModeActive { get; private set; }

        public float KickoutBucketTopPosSaved { get; private set; }
        public float KickoutBucketBottomPosSaved { get; private set; }

        public float KickoutBucketPosTarget { get; private set; }

        [SerializeField] private float rangeTest = 0.0f;
        /// <summary>
        /// Evaluated at the current BoomValue by SetRange to set the bucket's upper limit.
        /// </summary>
        [SerializeField] private AnimationCurve bucketMaxRangeCurve;

        /// <summary>
        /// These thresholds are compared against BucketValue and BoomValue in IsUnloading and
        /// IsUnloadingPosition, in the same units as those values.
        /// </summary>
        [SerializeField] public float MinThresholdInLoadingForBucket = -65;
        [SerializeField] private float MinThresholdUnloadingPositionForBucket = -50;
        [SerializeField] private float MinThresholdUnloadingPositionForBoom = 75;

        /// <summary>
        /// Both curves are evaluated at the current BoomValue to give the bucket span used when
        /// choosing a top or bottom kickout slot.
        /// </summary>
        [SerializeField] private AnimationCurve bucketMinValueCurve;
        [SerializeField] private AnimationCurve bucketMaxValueCurve;

        /// <summary>
        /// Source span that SaveKickoutBoomPos maps BoomValue from, into the boom range
        /// controller's span.
        /// </summary>
        [SerializeField] private float _boomMinValue;
        [SerializeField] private float _boomMaxValue;

        /// <summary>
        /// The null check is on BoomPrismatic, but the value comes from the boom hinge, negated.
        /// Without a boom prismatic it reads 0.
        /// </summary>
        public float BoomValue
        {
            get
            {
                if (BoomPrismatic != null)
                    return -GetHingeDegrees(_boomHinge);

                return 0;
            }
        }

        public float BucketValue
        {
            get
            {
                if (BucketPrismatic != null)
                    return -GetHingeDegrees(_bucketHinge);

                return 0;
            }
        }

        private SteerSingleHingeAGX _singleHingeSteer;
        /// <summary>
        /// When set, Update rescales the bucket's range every frame, in every scene.
        /// </summary>
        [SerializeField] private bool is982;

        /// <summary>
        /// Inject dependencies into the current component.
        /// </summary>
        /// <param name="container">the container holding the dependencies</param>
        public override void InjectDependencies(IContainer container)
        {
            // In a test scene, Start later replaces this with a lookup in the parent objects.
            base.InjectDependencies(container);
            _hydraulicLock = container.GetVehicleComponent<IHydraulicLock>();
        }

        protected override void Start()
        {
            // The kickout slots start as NaN so that no kickout can run before a position has been
            // saved.
            base.Start();
            _wheelLoaderDriveTrain = GetComponent<WheelLoaderDriveTrain>();
            KickoutBoomTopPosSaved = Single.NaN;
            KickoutBoomBottomPosSaved = Single.NaN;

            KickoutBucketTopPosSaved = Single.NaN;
            KickoutBucketBottomPosSaved = Single.NaN;

            if (!isTestScene)
                return;

            _singleHingeSteer = GetComponent<SteerSingleHingeAGX>();
            _singleHingeSteer.Init();
            _hydraulicLock = GetComponentInParent<IHydraulicLock>();
        }

        private void Update()
        {
            // _init is set only by InitializeConstraintsReferences, so nothing runs before the
            // controllers are cached.
            if (!_init)
                return;

            if (is982)
            {
                // Runs before the test-scene check, so the bucket limit follows the boom outside
                // test scenes too.
                SetRange();
            }

            if (!isTestScene)
                return;

            if (!controllerEnabled)
            {
                if (_singleHingeSteer.SteerHinge)
                    SetSteer(_steer);

                if (BoomPrismatic)
                    SetBoom(_boom);

                if (BucketPrismatic)
                    SetBucket(_bucket);
            }

            // Steering is updated every frame in a test scene, whether or not the sliders are in
            // use.
            _singleHingeSteer.OnUpdate();
        }

        public bool IsHydraulicLocked()
        {
            return _hydraulicLock.IsLocked;
        }

        public void SetSteer(float value)
        {
            // The sign is flipped: a value of 0.5 becomes a steer of -0.5.
            _singleHingeSteer.NormalizedSteer = -value;
        }

        public void SetBoom(float value)
        {
            // The lock must be released first, or it would hold the joint against the new speed.
            _boomLockController.Enable = false;

            SetPrismaticSpeed(_boomNativePrismatic, _boomSpeedController, value, boomMod, RPMmod);
            // Marking the boom active is what lets a later LockBoom engage again.
            _boomActive = true;
        }

        public void SetBucket(float value)
        {
            _bucketLockController.Enable = false;

            SetPrismaticSpeed(_bucketNativePrismatic, _bucketSpeedController, value, bucketMod, RPMmod);
            _bucketActive = true;
        }

        /// <summary>
        /// Caches the speed, lock and range controllers and the native joint for each prismatic
        /// that is set. _init is set even when one or both are missing.
        /// </summary>
        protected override void InitializeConstraintsReferences()
        {
            // Initialize BOOM related variables & components
            if (BoomPrismatic)
            {
                _boomSpeedController = GetTargetSpeedController(this.BoomPrismatic);
                _boomLockController = GetLockController(this.BoomPrismatic);
                _boomNativePrismatic = InitializeNativePrismatic(BoomPrismatic);
                _boomRangeController = BoomPrismatic.GetController<RangeController>();
            }
            if (BucketPrismatic)
            {
                _bucketSpeedController = GetTargetSpeedController(this.BucketPrismatic);
                _bucketLockController = GetLockController(this.BucketPrismatic);
                _bucketNativePrismatic = InitializeNativePrismatic(BucketPrismatic);
                _bucketRangeController = BucketPrismatic.GetController<RangeController>();
            }

            _init = true;
        }

        protected override void LockConstraints()
        {
            LockBoom();
            LockBucket();
        }

        protected override void SetConstraintsSpeed()
        {
            // While locked, neither joint gets a new speed or lock, so each stays in whatever
            // state it had.
            if (IsHydraulicLocked())
                return;
            
            SetBoomSpeed();
            SetBucketSpeed();
        }

        protected override void ControllerConstraintsReset()
        {
            ResetConstraint(BoomPrismatic, _boomSpeedController, _boomLockController);
            ResetConstraint(BucketPrismatic, _bucketSpeedController, _bucketLockController);
        }

        /// <summary>
        /// Checks run in a fixed order. With the engine off, the boom locks. A running kickout is
        /// cancelled by a negative command and otherwise keeps going. In floating mode, a positive
        /// command leaves floating mode but moves nothing this call. Otherwise a non-zero command
        /// drives the boom unless it pushes past a range limit, which locks it instead.
        /// </summary>
        private void SetBoomSpeed()
        {
            if (engineOn)
            {
                if (!IsKickoutBoomTopWorking() && !IsKickoutBoomBottomWorking())
                {
                    if (!FloatingMode)
                    {
                        if (HasValue(NormalizedBoomSpeedCmd))
                        {
                            // Example: at the upper limit a command of 0.6 locks the boom, while
                            // -0.6 still moves it away.
                            if (!IsConstraintOnMaxRange(BoomPrismatic, NormalizedBoomSpeedCmd, _boomRangeController) &&
                                !IsConstraintOnMinRange(BoomPrismatic, NormalizedBoomSpeedCmd, _boomRangeController))
                            {
                                SetBoom(NormalizedBoomSpeedCmd);
                            }
                            else
                            {
                                LockBoom();
                            }
                        }
                        else
                        {
                            LockBoom();
                        }
                    }
                    else
                    {
                        if (NormalizedBoomSpeedCmd > 0)
                        {
                            // Only a positive command ends floating mode. A zero or negative
                            // command leaves the boom free.
                            FloatingModeEnabled(false);
                        }
                        else
                        {
                            // Floating Mode
                        }
                    }
                }
                else
                {
                    // A zero or positive command keeps the kickout going. Only a negative one
                    // cancels it.
                    if (NormalizedBoomSpeedCmd < 0)
                    {
                        DeactivateKickoutBoomTopAndBottomMode();
                    }
                    else
                    {
                        KickoutBoomController();
                    }
                }
            }
            else
            {
                LockBoom();
            }
        }

        /// <summary>
        /// Follows the same order as SetBoomSpeed but has no floating mode and no range-limit check
        /// before moving.
        /// </summary>
        private void SetBucketSpeed()
        {
            if (engineOn)
            {
                if (!IsKickoutBucketTopWorking() && !IsKickoutBucketBottomWorking())
                {
                    if (HasValue(NormalizedBucketSpeedCmd))
                    {
                        SetBucket(NormalizedBucketSpeedCmd);
                    }
                    else
                    {
                        LockBucket();
                    }
                }
                else
                {
                    if (NormalizedBucketSpeedCmd < 0)
                    {
                        DeactivateKickoutBucketTopAndBottomMode();
                    }
                    else
                    {
                        KickoutBucketController();
                    }
                }
            }
            else
            {
                LockBucket();
            }
        }

        private void LockBoom()
        {
            // Returns early when the lock is already engaged, so calling this every frame does not
            // redo LockConstraint.
            if (_boomLockController.Enable)
                return;

            // enabled is the Unity component flag and Enable is the controller's own flag. The
            // component is switched on first so that LockConstraint can take effect.
            if (!this._boomLockController.enabled)
                this._boomLockController.enabled = true;

            LockConstraint(BoomPrismatic, _boomSpeedController, _boomLockController);
            _boomActive = false;
        }

        private void LockBucket()
        {
            if (_bucketLockController.Enable)
                return;

            if (!this._bucketLockController.enabled)
                this._bucketLockController.enabled = true;

            LockConstraint(BucketPrismatic, _bucketSpeedController, _bucketLockController);
            _bucketActive = false;
        }

        public bool IsFloatingModeEnabled()
        {
            return FloatingMode;
        }

        /// <summary>
        /// Does nothing if the mode is unchanged. Turning floating mode on frees the boom and
        /// cancels both boom kickout modes. Turning it off restores the range and speed controllers
        /// at zero speed, but leaves the lock off until LockBoom runs.
        /// </summary>
        public void FloatingModeEnabled(bool value)
        {
            if (FloatingMode == value)
                return;

            FloatingMode = value;
            if (FloatingMode)
            {
                BoomPrismaticForceDisable();
                KickoutBoomTopModeActive = false;
                KickoutBoomBottomModeActive = false;
            }
            else
            {
                BoomPrismaticForceEnable();
            }
        }

        private void BoomPrismaticForceEnable()
        {
            _boomRangeController.Enable = true;
            _boomSpeedController.Enable = true;
            _boomSpeedController.Speed = 0;
        }

        private void BoomPrismaticForceDisable()
        {
            _boomSpeedController.Speed = 0;
            _boomRangeController.Enable = false;
            _boomSpeedController.Enable = false;

            // The lock is cleared at both levels, the controller flag and the component, so
            // nothing holds the boom while floating.
            _boomLockController.Enable = false;
            if (this._boomLockController.enabled)
                this._boomLockController.enabled = false;
        }

        public void SetKickoutBoomButtonActive(bool value)
        {
            if (KickoutBoomButtonActive == value)
                return;

            KickoutBoomButtonActive = value;

            // Releasing the button cancels any running boom kickout but keeps the saved positions.
            if (!KickoutBoomButtonActive)
                DeactivateKickoutBoomTopAndBottomMode();
        }

        public void ActivateKickoutBoomTopOrFloatingMode()
        {
            // With the button on, this starts a top kickout if a top position was saved and
            // otherwise does nothing. With the button off, it enters floating mode instead.
            if (KickoutBoomButtonActive)
            {
                if (!float.IsNaN(KickoutBoomTopPosSaved))
                {
                    if (this._boomLockController.enabled)
                        this._boomLockController.enabled = false;

                    boomReachedPosition = false;
                    KickoutBoomTopModeActive = true;
                    KickoutBoomBottomModeActive = false;
                    FloatingModeEnabled(false);
                }
            }
            else
            {
                FloatingModeEnabled(true);
            }
        }

        public void ActivateKickoutBoomBottomMode()
        {
            if (KickoutBoomButtonActive && !float.IsNaN(KickoutBoomBottomPosSaved))
            {
                if (this._boomLockController.enabled)
                    this._boomLockController.enabled = false;

                boomReachedPosition = false;
                KickoutBoomBottomModeActive = true;
                KickoutBoomTopModeActive = false;
                FloatingModeEnabled(false);
            }
        }

        public void DeactivateKickoutBoomTopAndBottomMode()
        {
            KickoutBoomTopModeActive = false;
            KickoutBoomBottomModeActive = false;
        }

        public void SaveKickoutBoomPos()
        {
            if (KickoutBoomButtonActive)
            {
                // Compares the boom's position, mapped into the range controller's span, with the
                // midpoint of that span. For example, with Min 0 and Max 1 the midpoint is 0.5, so
                // a mapped value of 0.7 is saved as top and 0.3 as bottom.
                float hotzone = (_boomRangeController.Range.Max + _boomRangeController.Range.Min) * 0.5f;
                if (MathUtils.Scale(BoomValue, _boomMinValue, _boomMaxValue, _boomRangeController.Range.Min, _boomRangeController.Range.Max) >= hotzone)
                {
                    SaveKickoutBoomTopPos();
                }
                else
                {
                    SaveKickoutBoomBottomPos();
                }
            }
        }

        public void SaveKickoutBoomTopPos()
        {
            KickoutBoomTopPosSaved = BoomValue;
        }

        private void SaveKickoutBoomBottomPos()
        {
            KickoutBoomBottomPosSaved = BoomValue;
        }

        private bool IsKickoutBoomTopWorking()
        {
            return KickoutBoomButtonActive && KickoutBoomTopModeActive && !float.IsNaN(KickoutBoomTopPosSaved);
        }

        private bool IsKickoutBoomBottomWorking()
        {
            return KickoutBoomButtonActive && KickoutBoomBottomModeActive && !float.IsNaN(KickoutBoomBottomPosSaved);
        }

        private void KickoutBoomController()
        {
            if (IsKickoutBoomTopWorking())
            {
                KickoutBoomGoToTarget(KickoutBoomTopPosSaved);
            }
            else if (IsKickoutBoomBottomWorking())
            {
                KickoutBoomGoToTarget(KickoutBoomBottomPosSaved);
            }
        }

        private void KickoutBoomGoToTarget(float boomTarget)
        {
            // If the boom is exactly on target or has already arrived, the else branch ends the
            // kickout and locks the boom.
            if (BoomValue != boomTarget && !boomReachedPosition)
            {
                // Example: target 30 and current 20 give an error of 10, so the speed is +0.35. At
                // 29.8 the difference of 0.2 is below 0.35, so the boom is marked as arrived, and
                // the next call locks it.
                float error = boomTarget - BoomValue;
                float diff = Mathf.Abs(error);
                float sign = Mathf.Sign(error);
                float maxRange = kickoutBoomSpeed;
                if (diff < maxRange)
                {
                    boomReachedPosition = true;
                }
                else
                {
                    float outVal = sign * maxRange;
                    _boomLockController.Enable = false;
                    _boomActive = true;

                    // Speed and RPM scales of 1 make the kickout speed independent of boomMod and
                    // RPMmod.
                    SetPrismaticSpeed(_boomNativePrismatic, _boomSpeedController, outVal, 1, 1);
                }
            }
            else
            {
                DeactivateKickoutBoomTopAndBottomMode();
                LockBoom();
            }
        }

        public void SetKickoutBucketButtonActive(bool value)
        {
            // Has no equality check, unlike the boom version: every false call cancels the bucket
            // kickout modes.
            KickoutBucketButtonActive = value;

            if (!KickoutBucketButtonActive)
                DeactivateKickoutBucketTopAndBottomMode();
        }

        /// <summary>
        /// Unlike the boom version, this never touches floating mode and does nothing when the
        /// button is off.
        /// </summary>
        public void ActivateKickoutBucketTopOrFloatingMode()
        {
            if (KickoutBucketButtonActive && !float.IsNaN(KickoutBucketTopPosSaved))
            {
                if (this._bucketLockController.enabled)
                    this._bucketLockController.enabled = false;

                // The lock is released at both the component level and the controller level here,
                // because KickoutBucketGoToTarget does not release it.
                if (_bucketLockController.Enable)
                    _bucketLockController.Enable = false;

                bucketReachedPosition = false;
                KickoutBucketTopModeActive = true;
                KickoutBucketBottomModeActive = false;
            }
        }

        public void ActivateKickoutBucketBottomMode()
        {
            if (KickoutBucketButtonActive && !float.IsNaN(KickoutBucketBottomPosSaved))
            {
                if (this._bucketLockController.enabled)
                    this._bucketLockController.enabled = false;

                if (_bucketLockController.Enable)
                    _bucketLockController.Enable = false;

                bucketReachedPosition = false;
                KickoutBucketBottomModeActive = true;
                KickoutBucketTopModeActive = false;
            }
        }

        public void DeactivateKickoutBucketTopAndBottomMode()
        {
            KickoutBucketTopModeActive = false;
            KickoutBucketBottomModeActive = false;
        }

        public void SaveKickoutBucketPos()
        {
            if (KickoutBucketButtonActive)
            {
                // The bucket's span depends on the boom angle. The current bucket value is scaled
                // into 0..1 within that span, and a result of 0.5 or more saves the top slot.
                float bucketMinThreshold = bucketMinValueCurve.Evaluate(BoomValue);
                float bucketMaxThreshold = bucketMaxValueCurve.Evaluate(BoomValue);
                if (MathUtils.Scale(BucketValue, bucketMinThreshold, bucketMaxThreshold, 0, 1.0f) >= 0.5f)
                {
                    SaveKickoutBucketTopPos();
                }
                else
                {
                    SaveKickoutBucketBottomPos();
                }
            }
        }

        public void SaveKickoutBucketTopPos()
        {
            KickoutBucketTopPosSaved = BucketValue;
        }

        private void SaveKickoutBucketBottomPos()
        {
            KickoutBucketBottomPosSaved = BucketValue;
        }

        private bool IsKickoutBucketTopWorking()
        {
            return KickoutBucketButtonActive && KickoutBucketTopModeActive && !float.IsNaN(KickoutBucketTopPosSaved);
        }

        private bool IsKickoutBucketBottomWorking()
        {
            return KickoutBucketButtonActive && KickoutBucketBottomModeActive && !float.IsNaN(KickoutBucketBottomPosSaved);
        }

        private void KickoutBucketController()
        {
            if (IsKickoutBucketTopWorking())
            {
                KickoutBucketGoToTarget(KickoutBucketTopPosSaved);
            }
            else if (IsKickoutBucketBottomWorking())
            {
                KickoutBucketGoToTarget(KickoutBucketBottomPosSaved);
            }
        }

        private void KickoutBucketGoToTarget(float bucketTarget)
        {
            if (BucketValue != bucketTarget && !bucketReachedPosition)
            {
                float error = bucketTarget - BucketValue;
                float diff = Mathf.Abs(error);
                float sign = Mathf.Sign(error);
                float maxRange = kickoutBucketSpeed;
                // Fixed tolerance of 1, whatever kickoutBucketSpeed is set to. For example, target
                // -20 and current -20.5 count as arrived.
                if (diff < 1f)
                {
                    bucketReachedPosition = true;
                }
                else
                {
                    float outVal = sign * maxRange;
                    _bucketActive = true;
                    SetPrismaticSpeed(_bucketNativePrismatic, _bucketSpeedController, outVal, 1, 1);
                }
            }
            else
            {
                DeactivateKickoutBucketTopAndBottomMode();
                LockBucket();
            }
        }

        public bool IsUnloadingPosition
        {
            // True when the bucket is above -50 and the boom above 75, with the default
            // thresholds.
            get { return BucketValue > MinThresholdUnloadingPositionForBucket && BoomValue > MinThresholdUnloadingPositionForBoom; }
        }

        public bool IsUnloading
        {
            // True when the bucket is below -65 and the boom above 75, with the default
            // thresholds.
            get { return BucketValue < MinThresholdInLoadingForBucket && BoomValue > MinThresholdUnloadingPositionForBoom; }
        }

        public void SetRange()
        {
            // Keeps the current lower limit and replaces only the upper limit with the curve's
            // value at the current boom angle.
            _bucketRangeController.Range = new RangeReal(
                _bucketRangeController.Range.Min,
                bucketMaxRangeCurve.Evaluate(BoomValue));
        }

        protected override float CalculateSpeed(float desiredSpeed, float currentSpeed, float maxAcceleration)
        {
            // Returns the desired speed unchanged, so commands take effect without any
            // acceleration limit.
            return desiredSpeed;
        }

        public bool IsBoomInRange()
        {
            return IsConstraintInRange(BoomPrismatic, _boomRangeController);
        }

        public bool IsBucketInRange()
        {
            return IsConstraintInRange(BucketPrismatic, _bucketRangeController);
        }

        /// <summary>
        /// True only when the joint is at or past Max and the input pushes further. For example,
        /// with Max 1.2 and angle 1.25, input 0.5 gives true and input -0.5 gives false.
        /// </summary>
        private bool IsConstraintOnMaxRange(Constraint constraint, float input, RangeController rangeController)
        {
            if (rangeController.Range.Max <= constraint.GetCurrentAngle(Constraint.ControllerType.Primary) && input > 0)
                return true;
            else
                return false;
        }

        /// <summary>
        /// The mirror case of the Max check: true only when the joint is at or below Min and the
        /// input is negative.
        /// </summary>
        private bool IsConstraintOnMinRange(Constraint constraint, float input, RangeController rangeController)
        {
            if (rangeController.Range.Min >= constraint.GetCurrentAngle(Constraint.ControllerType.Primary) && input < 0)
                return true;
            else
                return false;
        }
    }
}
