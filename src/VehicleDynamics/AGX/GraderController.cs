/*
 * Drives the joints of a motor grader in an AGX simulation. Each moldboard, circle, ripper,
 * articulation, wheel steer, wheel lean, lift cylinder and drawbar joint is a constraint assigned
 * in the inspector, and InitializeConstraintsReferences looks up its target speed, lock and range
 * controllers once. Each joint then has a Set method that releases its lock and drives it at a
 * scaled speed, and a Lock method that holds it and clears its active flag. Commands come either
 * through the Normalized*Cmd properties, which SetConstraintsSpeed turns into Set or Lock calls,
 * or, in a test scene with the controller disabled, from the inspector sliders that Update reads.
 * Read-only properties report joint angles in degrees with the sign flipped, and EnableAutoCenter
 * switches the articulation hinge between speed control and a lock at zero.
 */
namespace VehicleDynamics.AGX
{
    using UnityEngine;
    using AGXUnity;
    using System;

    /// <summary>
    /// Grader main script for setting and moving functions of it
    /// </summary>
    public class GraderController : MachineryAGXController, IGraderAGX, ISteer {

        /// <summary>
        /// Inspector slider for the moldboard tip, read by Update only in a test scene while the
        /// controller is disabled; zero locks the joint, and any other value in -1..1 drives it.
        /// </summary>
        [SerializeField]
        [Range( -1f, 1f)]
        private float _moldboardTip;
        /// <summary>
        /// Test-scene slider for the moldboard side shift, with the same rule that zero locks and
        /// any other value drives.
        /// </summary>
        [SerializeField]
        [Range( -1f, 1f)]
        private float _moldboardSideShift;
        /// <summary>
        /// Test-scene slider for the circle rotation hinge.
        /// </summary>
        [SerializeField]
        [Range( -1f, 1f)]
        private float _circleRotation;
        [SerializeField]
        [Range( -1f, 1f)]
        private float _ripper;
        /// <summary>
        /// Test-scene slider that Update passes to SetArticulationAutoCenter as a speed command for
        /// the articulation hinge; autoCenterTest is the separate toggle for centering.
        /// </summary>
        [SerializeField]
        [Range( -1f, 1f)]
        private float _articulationAutoCenter;
        [SerializeField]
        [Range( -1f, 1f)]
        protected float _drive;
        /// <summary>
        /// One slider drives both the left and the right steer hinge in Update.
        /// </summary>
        [SerializeField]
        [Range( -1f, 1f)]
        protected float _wheelSteer;
        /// <summary>
        /// One slider drives both lean hinges in Update.
        /// </summary>
        [SerializeField]
        [Range( -1f, 1f)]
        protected float _wheelLean;
        /// <summary>
        /// The left and right lift cylinders have separate sliders, so each cylinder can be driven
        /// on its own.
        /// </summary>
        [SerializeField]
        [Range( -1f, 1f)]
        protected float _leftLiftCylinder;
        [SerializeField]
        [Range( -1f, 1f)]
        protected float _rightLiftCylinder;
        /// <summary>
        /// Test-scene slider for the drawbar shift hinge.
        /// </summary>
        [SerializeField]
        [Range( -1f, 1f)]
        protected float _drawbarShift;

        /// <summary>
        /// Constraints assigned in the inspector. Any of them may be left empty:
        /// InitializeConstraintsReferences then skips it, its Lock method returns early, and a
        /// value property that checks it reports 0.
        /// </summary>
        [SerializeField]
        private Constraint MoldboardTipPrismatic;
        [SerializeField]
        private Constraint MoldboardSideShiftPrismatic;
        [SerializeField]
        private Constraint CircleRotationHinge;
        [SerializeField]
        private Constraint RipperPrismatic;
        [SerializeField]
        private Constraint ArticulationHinge;
        [SerializeField]
        private Constraint LeftWheelSteerHinge;
        [SerializeField]
        private Constraint RightWheelSteerHinge;
        [SerializeField]
        private Constraint LeftWheelLeanHinge;
        [SerializeField]
        private Constraint RightWheelLeanHinge;
        [SerializeField]
        private Constraint LeftLiftCylinderPrismatic;
        [SerializeField]
        private Constraint RightLiftCylinderPrismatic;
        [SerializeField]
        private Constraint DrawbarShiftHinge;
        /// <summary>
        /// The hinge that MoldboardTipValue reads its angle from. InitializeConstraintsReferences
        /// fetches no controllers for it.
        /// </summary>
        [SerializeField]
        private Constraint _moldboardTipHinge;

        /// <summary>
        /// Speed controllers drive a joint toward a target velocity. One is fetched for each
        /// assigned constraint, and the fields for unassigned constraints stay null.
        /// </summary>
        private TargetSpeedController _moldboardTipSpeedController, _moldboardSideShiftSpeedController, 
                                      _circleRotationSpeedController, _ripperSpeedController, _articulationSpeedController, 
                                      _leftWheelSteerSpeedController, _rightWheelSteerSpeedController, _leftWheelLeanSpeedController, 
                                      _rightWheelLeanSpeedController, _leftLiftCylinderSpeedController, _rightLiftCylinderSpeedController,                                        
                                      _drawbarShiftSpeedController;
        
        /// <summary>
        /// Lock controllers hold a joint at a position. The Lock methods also use their Enable flag
        /// to tell whether the joint is already locked.
        /// </summary>
        private LockController _moldboardTipLockController, _moldboardSideShiftLockController,
                               _circleRotationLockController, _ripperLockController, _articulationLockController,
                               _leftWheelSteerLockController, _rightWheelSteerLockController, _leftWheelLeanLockController, 
                               _rightWheelLeanLockController, _leftLiftCylinderLockController, _rightLiftCylinderLockController,
                               _drawbarShiftLockController;

        /// <summary>
        /// Native AGX joint objects, passed to SetPrismaticSpeed or SetHingeSpeed together with the
        /// matching speed controller.
        /// </summary>
        private agx.Prismatic _moldboardTipNativePrismatic, _moldboardSideShiftNativePrismatic, _ripperNativePrismatic, 
                          _leftLiftCylinderNativePrismatic, _rightLiftCylinderNativePrismatic;

        private agx.Hinge _circleRotationNativeHinge, _articulationNativeHinge, _leftWheelSteerNativeHinge, 
                      _rightWheelSteerNativeHinge, _leftWheelLeanNativeHinge, _rightWheelLeanNativeHinge, _drawbarShiftNativeHinge;

        /// <summary>
        /// Range controllers for the Is*InRange checks. InitializeConstraintsReferences fetches
        /// none for the steer and lean hinges.
        /// </summary>
        private RangeController _moldboardTipRangeController, _moldboardSideShiftRangeController, _circleRotationRangeController, _ripperRangeController,
                                _articulationRangeController, _leftWheelSteerRangeController, _rightWheelSteerRangeController, _leftWheelLeanRangeController,
                                _rightWheelLeanRangeController, _leftLiftCylinderRangeController, _rightLiftCylinderRangeController, _drawbarShiftRangeController;

        /// <summary>
        /// A flag is set when a joint's Set method drives it and cleared when its Lock method
        /// actually locks it. The public Is*Active properties also require the joint's range check
        /// to pass.
        /// </summary>
        private bool _moldboardTipActive, _moldboardSideShiftActive, _circleRotationActive, _ripperActive, _articulationActive, _leftWheelSteerActive,
                     _rightWheelSteerActive, _leftWheelLeanActive, _rightWheelLeanActive, _leftLiftCylinderActive, _rightLiftCylinderActive, _drawbarShiftActive;

        /// <summary>
        /// Per-joint factors passed with RPMmod to SetPrismaticSpeed or SetHingeSpeed. Wheel steer,
        /// wheel lean and the lift cylinders each use one factor for both the left and the right
        /// joint.
        /// </summary>
        [SerializeField]
        private float moldboardTipMod = 0.2f;
        [SerializeField]
        private float moldboardSideShiftMod = 4f;
        [SerializeField]
        private float circleRotationMod = 6f;
        [SerializeField]
        private float ripperMod = 0.8f;
        [SerializeField]
        private float articulationAutoCenterMod = 0.8f;
        [SerializeField]
        private float wheelSteerMod = 0.5f;
        [SerializeField]
        private float wheelLeanMod = 0.5f;
        [SerializeField]
        private float liftCylinderMod = 0.5f;
        [SerializeField]
        private float drawbarShiftMod = 0.5f;

        /// <summary>
        /// The previous side shift command. The next call compares its sign with the new command,
        /// so a reversal locks the joint for one call before it moves the other way.
        /// </summary>
        float lastMoldboardSideShiftValue;
        /// <summary>
        /// The previous circle rotation command, kept for the same sign comparison.
        /// </summary>
        float lastCircleRotationValue;
        /// <summary>
        /// The previous ripper command, kept for the same sign comparison.
        /// </summary>
        float lastRipperValue;
        float lastArticulationValue;
        /// <summary>
        /// Test-scene toggle that Update passes to EnableAutoCenter.
        /// </summary>
        public bool autoCenterTest;
        /// <summary>
        /// The last auto-center state applied. It starts false, so EnableAutoCenter changes nothing
        /// until it is first asked to turn centering on.
        /// </summary>
        bool lastAutoCenterValue;
        /// <summary>
        /// Normalized commands read by SetConstraintsSpeed. While the engine is on, a command that
        /// HasValue accepts drives its joint; any other command locks it.
        /// </summary>
        public float NormalizedMoldboardTipSpeedCmd { get; set; }
        public float NormalizedMoldboardSideShiftSpeedCmd { get; set; }
        public float NormalizedCircleRotationSpeedCmd { get; set; }
        public float NormalizedRipperSpeedCmd { get; set; }
        public float NormalizedArticulationCmd { get; set; }
        public float NormalizedLeftWheelSteerCmd { get; set; }
        public float NormalizedRightWheelSteerCmd { get; set; }
        public float NormalizedFrontWheelsLeanCmd { get; set; }
        public float NormalizedLeftLiftCylinderCmd { get; set; }
        public float NormalizedRightLiftCylinderCmd { get; set; }
        public float NormalizedDrawbarShiftCmd { get; set; }
        /// <summary>
        /// Auto-center request, applied through EnableAutoCenter at the end of SetConstraintsSpeed.
        /// </summary>
        public bool NormalizedArticulationAutoCenterCmd { get; set; }
        public bool InputsBlocked { get; set; }
        /// <summary>
        /// Steering command that SetConstraintsSpeed feeds to both wheel steer hinges.
        /// </summary>
        public float NormalizedSteer { get; set; }
        public float Effectiveness { get; set; }

        /// <summary>
        /// Comes from the left steer hinge only, in the same flipped sign as SteerValue.
        /// </summary>
        public float CurrentSteer => SteerValue;
        /// <summary>
        /// True only while the joint was last driven and not locked, and its range check passes.
        /// </summary>
        public bool IsMoldboardTipActive { get => _moldboardTipActive && IsMoldboardTipInRange(); }
        public bool IsMoldboardSideShiftActive { get => _moldboardSideShiftActive && IsMoldboardSideShiftInRange(); }
        public bool IsCircleRotationActive { get => _circleRotationActive && IsCircleRotationInRange(); }
        public bool IsRipperActive { get => _ripperActive && IsRipperInRange(); }
        public bool IsArticulationAutoCenterActive { get => _articulationActive && IsArticulationAutoCenterInRange(); }

        public override void Init()
        {
            base.Init();
        }

        /// <summary>
        /// Moldboard tip angle in degrees, read from _moldboardTipHinge with the sign flipped; it
        /// is 0 when MoldboardTipPrismatic is unassigned.
        /// </summary>
        public float MoldboardTipValue
        {
            get
            {
                if (MoldboardTipPrismatic != null)
                {
                    return -GetHingeDegrees(_moldboardTipHinge);
                }
                return 0;
            }
        }
        public float MoldboardSideShiftValue {
            get { if (MoldboardSideShiftPrismatic != null)
                {
                    return 0;
                }
                

                return 0;
            }
        }
        /// <summary>
        /// Circle angle in degrees with the sign flipped. For example, if GetHingeDegrees gives 30,
        /// this reads -30; it is 0 when no hinge is assigned.
        /// </summary>
        public float CircleRotationValue
        {
            get
            {
                if (CircleRotationHinge != null)
                {
                    return -GetHingeDegrees(CircleRotationHinge);
                }
                return 0;
            }
        }
        /// <summary>
        /// Articulation angle, negated like the other angles; ArticulationDirection is derived from
        /// it.
        /// </summary>
        public float ArticulationValue
        {
            get
            {
                if (ArticulationHinge != null)
                {
                    return -GetHingeDegrees(ArticulationHinge);
                }
                return 0;
            }
        }
        /// <summary>
        /// Read from the left steer hinge alone; the right hinge is not consulted.
        /// </summary>
        public float SteerValue
        {
            get
            {
                if (LeftWheelSteerHinge != null)
                {
                    return -GetHingeDegrees(LeftWheelSteerHinge);
                }
                return 0;
            }
        }
        /// <summary>
        /// Read from the left lean hinge alone, with the sign flipped.
        /// </summary>
        public float LeanValue
        {
            get
            {
                if (LeftWheelLeanHinge != null)
                {
                    return -GetHingeDegrees(LeftWheelLeanHinge);
                }
                return 0;
            }
        }
        public float LeftLiftCylinderValue { get {
                return 0;
            } }
        public float RightLiftCylinderValue { get {
                return 0;
            }
        }
        /// <summary>
        /// Drawbar angle in degrees with the sign flipped, or 0 when the hinge is unassigned.
        /// </summary>
        public float DrawbarShiftValue
        {
            get
            {
                if (DrawbarShiftHinge != null)
                {
                    return -GetHingeDegrees(DrawbarShiftHinge);
                }
                return 0;
            }
        }


        /// <summary>
        /// Encodes the articulation side as 1 for a positive ArticulationValue, 2 for a negative
        /// one and 0 when it is exactly zero. For example, a hinge at +5 degrees gives
        /// ArticulationValue -5, so the result is 2.
        /// </summary>
        public int ArticulationDirection { get {
                if (ArticulationValue > 0)
                    return 1;
                if (ArticulationValue < 0)
                    return 2;

                return 0;
        } }

        /// <summary>
        /// Test-scene driver that applies the inspector sliders to the joints on every frame.
        /// </summary>
        protected void Update()
        {
            // Runs only in a test scene and only after InitializeConstraintsReferences has set
            // _init, because the Set and Lock methods use the controllers it fetches.
            if (!isTestScene) return;
            if (!_init) return;


            // The sliders are applied only while controllerEnabled is false.
            if (!controllerEnabled)
            {
                // Each joint moves when its constraint is assigned and its slider is nonzero, and
                // is locked otherwise. The Lock methods return early when the joint is already
                // locked, so calling them every frame repeats no work.
                if (MoldboardTipPrismatic && _moldboardTip != 0)
                    SetMoldboardTip(_moldboardTip);
                else LockMoldboardTip();
                if (MoldboardSideShiftPrismatic && _moldboardSideShift != 0)
                    SetMoldboardSideShift(_moldboardSideShift);
                else LockMoldboardSideShift();
                if (CircleRotationHinge && _circleRotation != 0)
                    SetCircleRotation(_circleRotation);
                else LockCircleRotation();
                // Drives the articulation hinge at the slider's speed; centering is handled
                // separately by EnableAutoCenter below.
                if (ArticulationHinge && _articulationAutoCenter != 0)
                {
                    SetArticulationAutoCenter(_articulationAutoCenter);
                }
                
                else LockArticulationAutoCenter();
                // Both steer hinges follow the single _wheelSteer slider, each with its own Set or
                // Lock call.
                if (LeftWheelSteerHinge && _wheelSteer != 0)
                    SetLeftWheelSteer(_wheelSteer);
                else LockLeftWheelSteer();
                if (RightWheelSteerHinge && _wheelSteer != 0)
                    SetRightWheelSteer(_wheelSteer);
                else LockRightWheelSteer();
                if (LeftWheelLeanHinge && _wheelLean != 0)
                    SetLeftWheelLean(_wheelLean);
                else LockLeftWheelLean();
                if (RightWheelLeanHinge && _wheelLean != 0)
                    SetRightWheelLean(_wheelLean);
                else LockRightWheelLean();
                // The left and right lift cylinders follow their own sliders, so one side can move
                // while the other stays locked.
                if (LeftLiftCylinderPrismatic && _leftLiftCylinder != 0)
                    SetLeftLiftCylinder(_leftLiftCylinder);
                else LockLeftLiftCylinder();
                if(RightLiftCylinderPrismatic && _rightLiftCylinder != 0)
                    SetRightLiftCylinder(_rightLiftCylinder);
                else LockRightLiftCylinder();
                if (DrawbarShiftHinge && _drawbarShift != 0)
                    SetDrawbarShift(_drawbarShift);
                else LockDrawbarShift();
                // Applied last, so a change of autoCenterTest in this frame overrides the
                // articulation lock state set above.
                EnableAutoCenter(autoCenterTest);
            }
        }


        /// <summary>
        /// Releases the lock first, because an enabled lock would hold the joint against the speed
        /// controller. It then drives the native prismatic with the tip factor and RPMmod and marks
        /// the joint active.
        /// </summary>
        public void SetMoldboardTip(float value)
        {
            _moldboardTipLockController.Enable = false;

            SetPrismaticSpeed(_moldboardTipNativePrismatic, _moldboardTipSpeedController, value, moldboardTipMod, RPMmod);
            _moldboardTipActive = true;
        }
        /// <summary>
        /// Follows the same release-then-drive pattern as SetMoldboardTip, using the side shift
        /// factor.
        /// </summary>
        public void SetMoldboardSideShift(float value)
        {
            _moldboardSideShiftLockController.Enable = false;

            SetPrismaticSpeed(_moldboardSideShiftNativePrismatic, _moldboardSideShiftSpeedController, value, moldboardSideShiftMod, RPMmod);
            _moldboardSideShiftActive = true;
        }
        /// <summary>
        /// Release-then-drive for the circle hinge, using circleRotationMod.
        /// </summary>
        public void SetCircleRotation(float value)
        {
            _circleRotationLockController.Enable = false;

            SetHingeSpeed(_circleRotationNativeHinge, _circleRotationSpeedController, value, circleRotationMod, RPMmod);
            _circleRotationActive = true;
        }
        /// <summary>
        /// Release-then-drive for the ripper prismatic, using ripperMod.
        /// </summary>
        public void SetRipper(float value)
        {
            _ripperLockController.Enable = false;

            SetPrismaticSpeed(_ripperNativePrismatic, _ripperSpeedController, value, ripperMod, RPMmod);
            _ripperActive = true;
        }
        /// <summary>
        /// Drives the articulation hinge at a commanded speed. Centering itself happens in
        /// EnableAutoCenter, not here.
        /// </summary>
        public void SetArticulationAutoCenter(float value)
        {
            _articulationLockController.Enable = false;

            SetHingeSpeed(_articulationNativeHinge, _articulationSpeedController, value, articulationAutoCenterMod, RPMmod);
            _articulationActive = true;
        }
        /// <summary>
        /// The left and right steer hinges share wheelSteerMod, so equal commands get the same
        /// scaling on both sides.
        /// </summary>
        public void SetLeftWheelSteer(float value)
        {
            _leftWheelSteerLockController.Enable = false;

            SetHingeSpeed(_leftWheelSteerNativeHinge, _leftWheelSteerSpeedController, value, wheelSteerMod, RPMmod);
            _leftWheelSteerActive = true;
        }
        public void SetRightWheelSteer(float value)
        {
            _rightWheelSteerLockController.Enable = false;

            SetHingeSpeed(_rightWheelSteerNativeHinge, _rightWheelSteerSpeedController, value, wheelSteerMod, RPMmod);
            _rightWheelSteerActive = true;
        }
        /// <summary>
        /// The lean hinges share wheelLeanMod in the same way.
        /// </summary>
        public void SetLeftWheelLean(float value)
        {
            _leftWheelLeanLockController.Enable = false;

            SetHingeSpeed(_leftWheelLeanNativeHinge, _leftWheelLeanSpeedController, value, wheelLeanMod, RPMmod);
            _leftWheelLeanActive = true;
        }
        public void SetRightWheelLean(float value)
        {
            _rightWheelLeanLockController.Enable = false;

            SetHingeSpeed(_rightWheelLeanNativeHinge, _rightWheelLeanSpeedController, value, wheelLeanMod, RPMmod);
            _rightWheelLeanActive = true;
        }
        /// <summary>
        /// Both lift cylinders are prismatic joints that share liftCylinderMod.
        /// </summary>
        public void SetLeftLiftCylinder(float value)
        {
            _leftLiftCylinderLockController.Enable = false;

            SetPrismaticSpeed(_leftLiftCylinderNativePrismatic, _leftLiftCylinderSpeedController, value, liftCylinderMod, RPMmod);
            _leftLiftCylinderActive = true;
        }
        public void SetRightLiftCylinder(float value)
        {
            _rightLiftCylinderLockController.Enable = false;

            SetPrismaticSpeed(_rightLiftCylinderNativePrismatic, _rightLiftCylinderSpeedController, value, liftCylinderMod, RPMmod);
            _rightLiftCylinderActive = true;
        }
        /// <summary>
        /// The drawbar is a hinge driven with drawbarShiftMod.
        /// </summary>
        public void SetDrawbarShift(float value)
        {
            _drawbarShiftLockController.Enable = false;

            SetHingeSpeed(_drawbarShiftNativeHinge, _drawbarShiftSpeedController, value, drawbarShiftMod, RPMmod);
            _drawbarShiftActive = true;
        }

        /// <summary>
        /// For each assigned constraint, fetches its target speed and lock controllers, its native
        /// AGX joint and, except for the four steer and lean hinges, its range controller. The
        /// fields for unassigned constraints stay null.
        /// </summary>
        protected override void InitializeConstraintsReferences()
        {
            if (MoldboardTipPrismatic)
            {
                _moldboardTipSpeedController = GetTargetSpeedController(MoldboardTipPrismatic);
                _moldboardTipLockController = GetLockController(MoldboardTipPrismatic);

                _moldboardTipNativePrismatic = InitializeNativePrismatic(MoldboardTipPrismatic);
                _moldboardTipRangeController = MoldboardTipPrismatic.GetController<RangeController>();
            }

            if (MoldboardSideShiftPrismatic)
            {
                _moldboardSideShiftSpeedController = GetTargetSpeedController(MoldboardSideShiftPrismatic);
                _moldboardSideShiftLockController = GetLockController(MoldboardSideShiftPrismatic);

                _moldboardSideShiftNativePrismatic = InitializeNativePrismatic(MoldboardSideShiftPrismatic);
                _moldboardSideShiftRangeController = MoldboardSideShiftPrismatic.GetController<RangeController>();
            }

            if (CircleRotationHinge)
            {
                _circleRotationSpeedController = GetTargetSpeedController(CircleRotationHinge);
                _circleRotationLockController = GetLockController(CircleRotationHinge);

                _circleRotationNativeHinge = InitializeNativeHinge(CircleRotationHinge);
                _circleRotationRangeController = CircleRotationHinge.GetController<RangeController>();
            }

            if (RipperPrismatic)
            {
                _ripperSpeedController = GetTargetSpeedController(RipperPrismatic);
                _ripperLockController = GetLockController(RipperPrismatic);

                _ripperNativePrismatic = InitializeNativePrismatic(RipperPrismatic);
                _ripperRangeController = RipperPrismatic.GetController<RangeController>();
            }

            if (ArticulationHinge)
            {
                _articulationSpeedController = GetTargetSpeedController(ArticulationHinge);
                _articulationLockController = GetLockController(ArticulationHinge);

                _articulationNativeHinge = InitializeNativeHinge(ArticulationHinge);
                _articulationRangeController = ArticulationHinge.GetController<RangeController>();
            }

            if (LeftWheelSteerHinge)
            {
                _leftWheelSteerSpeedController = GetTargetSpeedController(LeftWheelSteerHinge);
                _leftWheelSteerLockController = GetLockController(LeftWheelSteerHinge);

                _leftWheelSteerNativeHinge = InitializeNativeHinge(LeftWheelSteerHinge);
            }

            if (RightWheelSteerHinge)
            {
                _rightWheelSteerSpeedController = GetTargetSpeedController(RightWheelSteerHinge);
                _rightWheelSteerLockController = GetLockController(RightWheelSteerHinge);

                _rightWheelSteerNativeHinge = InitializeNativeHinge(RightWheelSteerHinge);
            }

            if (LeftWheelLeanHinge)
            {
                _leftWheelLeanSpeedController = GetTargetSpeedController(LeftWheelLeanHinge);
                _leftWheelLeanLockController = GetLockController(LeftWheelLeanHinge);

                _leftWheelLeanNativeHinge = InitializeNativeHinge(LeftWheelLeanHinge);
            }

            if (RightWheelLeanHinge)
            {
                _rightWheelLeanSpeedController = GetTargetSpeedController(RightWheelLeanHinge);
                _rightWheelLeanLockController = GetLockController(RightWheelLeanHinge);

                _rightWheelLeanNativeHinge = InitializeNativeHinge(RightWheelLeanHinge);
            }

            if (LeftLiftCylinderPrismatic)
            {
                _leftLiftCylinderSpeedController = GetTargetSpeedController(LeftLiftCylinderPrismatic);
                _leftLiftCylinderLockController = GetLockController(LeftLiftCylinderPrismatic);

                _leftLiftCylinderNativePrismatic = InitializeNativePrismatic(LeftLiftCylinderPrismatic);
                _leftLiftCylinderRangeController = LeftLiftCylinderPrismatic.GetController<RangeController>();
            }
            if (RightLiftCylinderPrismatic)
            {
                _rightLiftCylinderSpeedController = GetTargetSpeedController(RightLiftCylinderPrismatic);
                _rightLiftCylinderLockController = GetLockController(RightLiftCylinderPrismatic);

                _rightLiftCylinderNativePrismatic = InitializeNativePrismatic(RightLiftCylinderPrismatic);
                _rightLiftCylinderRangeController = RightLiftCylinderPrismatic.GetController<RangeController>();
            }

            if (DrawbarShiftHinge)
            {
                _drawbarShiftSpeedController = GetTargetSpeedController(DrawbarShiftHinge);
                // Only the drawbar has its speed controller switched on and its lock switched off
                // here. Because the Lock methods skip joints whose lock is already enabled, this
                // lets the first LockDrawbarShift call take effect.
                _drawbarShiftSpeedController.Enable = true;
                _drawbarShiftLockController = GetLockController(DrawbarShiftHinge);
                _drawbarShiftLockController.Enable = false;

                _drawbarShiftNativeHinge = InitializeNativeHinge(DrawbarShiftHinge);
                _drawbarShiftRangeController = DrawbarShiftHinge.GetController<RangeController>();
            }

            // Set after all lookups are done; Update checks it before it touches any controller.
            _init = true;
        }

        /// <summary>
        /// Locks all twelve joints; each Lock method skips a joint that has no lock controller or
        /// is already locked.
        /// </summary>
        protected override void LockConstraints()
        {
            LockMoldboardTip();
            LockMoldboardSideShift();
            LockCircleRotation();
            LockRipper();
            LockArticulationAutoCenter();
            LockLeftWheelSteer();
            LockRightWheelSteer();
            LockLeftWheelLean();
            LockRightWheelLean();
            LockLeftLiftCylinder();
            LockRightLiftCylinder();
            LockDrawbarShift();
        }
        /// <summary>
        /// Turns each normalized command into a Set or Lock call for its joint, then applies the
        /// auto-center flag.
        /// </summary>
        protected override void SetConstraintsSpeed()
        {
            SetMoldboardTipSpeed();
            SetMoldboardSideShiftSpeed();
            SetCircleRotationSpeed();
            SetRipperSpeed();
            SetArticulationAutoCenter();
            SetLeftWheelSteer();
            SetRightWheelSteer();
            SetLeftWheelLean();
            SetRightWheelLean();
            SetLeftLiftCylinder();
            SetRightLiftCylinder();
            SetDrawbarShift();
            // Runs after SetArticulationAutoCenter, so when centering is switched on in this call,
            // the lock at zero set by EnableAutoCenter is what remains.
            EnableAutoCenter(NormalizedArticulationAutoCenterCmd);
        }
        /// <summary>
        /// Passes each of these eleven joints, with its speed and lock controllers, to
        /// ResetConstraint.
        /// </summary>
        protected override void ControllerConstraintsReset()
        {
            ResetConstraint(MoldboardTipPrismatic, _moldboardTipSpeedController, _moldboardTipLockController);
            ResetConstraint(MoldboardSideShiftPrismatic, _moldboardSideShiftSpeedController, _moldboardSideShiftLockController);
            ResetConstraint(CircleRotationHinge, _circleRotationSpeedController, _circleRotationLockController);
            ResetConstraint(ArticulationHinge, _articulationSpeedController, _articulationLockController);
            ResetConstraint(LeftWheelSteerHinge, _leftWheelSteerSpeedController, _leftWheelSteerLockController);
            ResetConstraint(RightWheelSteerHinge, _rightWheelSteerSpeedController, _rightWheelSteerLockController);
            ResetConstraint(LeftWheelLeanHinge, _leftWheelLeanSpeedController, _leftWheelLeanLockController);
            ResetConstraint(RightWheelLeanHinge, _rightWheelLeanSpeedController, _rightWheelLeanLockController);
            ResetConstraint(LeftLiftCylinderPrismatic, _leftLiftCylinderSpeedController, _leftLiftCylinderLockController);
            ResetConstraint(RightLiftCylinderPrismatic, _rightLiftCylinderSpeedController, _rightLiftCylinderLockController);
            ResetConstraint(DrawbarShiftHinge, _drawbarShiftSpeedController, _drawbarShiftLockController);
        }


        /// <summary>
        /// Does nothing when there is no lock controller or the lock is already enabled.
        /// LockConstraint therefore runs once for each switch from moving to locked rather than on
        /// every frame, and only then is the active flag cleared.
        /// </summary>
        private void LockMoldboardTip()
        {
            if (!_moldboardTipLockController || _moldboardTipLockController.Enable)
                return;
            LockConstraint(MoldboardTipPrismatic, _moldboardTipSpeedController, _moldboardTipLockController);
            _moldboardTipActive = false;
        }
        /// <summary>
        /// Uses the same once-per-transition guard as LockMoldboardTip.
        /// </summary>
        private void LockMoldboardSideShift()
        {
            if (!_moldboardSideShiftLockController || _moldboardSideShiftLockController.Enable)
                return;
            LockConstraint(MoldboardSideShiftPrismatic, _moldboardSideShiftSpeedController, _moldboardSideShiftLockController);
            _moldboardSideShiftActive = false;
        }
        private void LockCircleRotation()
        {
            if (!_circleRotationLockController || _circleRotationLockController.Enable)
                return;
            LockConstraint(CircleRotationHinge, _circleRotationSpeedController, _circleRotationLockController);
            _circleRotationActive = false;
        }
        /// <summary>
        /// Same guard; the ripper is locked only after it has been driven and released.
        /// </summary>
        private void LockRipper()
        {
            if (!_ripperLockController || _ripperLockController.Enable)
                return;
            LockConstraint(RipperPrismatic, _ripperSpeedController, _ripperLockController);
            _ripperActive = false;
        }
        /// <summary>
        /// Same guard. EnableAutoCenter can enable this lock directly, in which case this method
        /// returns early.
        /// </summary>
        private void LockArticulationAutoCenter()
        {
            if (!_articulationLockController || _articulationLockController.Enable)
                return;
            LockConstraint(ArticulationHinge, _articulationSpeedController, _articulationLockController);
            _articulationActive = false;
        }
        private void LockLeftWheelSteer()
        {
            if (!_leftWheelSteerLockController || _leftWheelSteerLockController.Enable)
                return;
            LockConstraint(LeftWheelSteerHinge, _leftWheelSteerSpeedController, _leftWheelSteerLockController);
            _leftWheelSteerActive = false;
        }
        private void LockRightWheelSteer()
        {
            if (!_rightWheelSteerLockController || _rightWheelSteerLockController.Enable)
                return;
            LockConstraint(RightWheelSteerHinge, _rightWheelSteerSpeedController, _rightWheelSteerLockController);
            _rightWheelSteerActive = false;
        }
        /// <summary>
        /// Same guard for the left lean hinge.
        /// </summary>
        private void LockLeftWheelLean()
        {
            if (!_leftWheelLeanLockController || _leftWheelLeanLockController.Enable)
                return;
            LockConstraint(LeftWheelLeanHinge, _leftWheelLeanSpeedController, _leftWheelLeanLockController);
            _leftWheelLeanActive = false;
        }
        private void LockRightWheelLean()
        {
            if (!_rightWheelLeanLockController || _rightWheelLeanLockController.Enable)
                return;
            LockConstraint(RightWheelLeanHinge, _rightWheelLeanSpeedController, _rightWheelLeanLockController);
            _rightWheelLeanActive = false;
        }
        private void LockLeftLiftCylinder()
        {
            if (!_leftLiftCylinderLockController || _leftLiftCylinderLockController.Enable)
                return;
            LockConstraint(LeftLiftCylinderPrismatic, _leftLiftCylinderSpeedController, _leftLiftCylinderLockController);
            _leftLiftCylinderActive = false;
        }
        private void LockRightLiftCylinder()
        {
            if (!_rightLiftCylinderLockController || _rightLiftCylinderLockController.Enable)
                return;
            LockConstraint(RightLiftCylinderPrismatic, _rightLiftCylinderSpeedController, _rightLiftCylinderLockController);
            _rightLiftCylinderActive = false;
        }
        /// <summary>
        /// Same guard for the drawbar, whose lock InitializeConstraintsReferences leaves disabled
        /// at start.
        /// </summary>
        private void LockDrawbarShift()
        {
            if (!_drawbarShiftLockController || _drawbarShiftLockController.Enable)
                return;
            LockConstraint(DrawbarShiftHinge, _drawbarShiftSpeedController, _drawbarShiftLockController);
            _drawbarShiftActive = false;
        }


        /// <summary>
        /// Drives the tip while the engine is on and HasValue accepts the command; otherwise locks
        /// it.
        /// </summary>
        private void SetMoldboardTipSpeed()
        {
            if (engineOn && HasValue(NormalizedMoldboardTipSpeedCmd))
                SetMoldboardTip(NormalizedMoldboardTipSpeedCmd);
            else LockMoldboardTip();
        }
        /// <summary>
        /// Mathf.Sign returns 1 for zero as well as for positive values, so the joint moves only
        /// when the previous and current commands fall on the same side. For example, last 0.5 and
        /// now -0.3 give 1 against -1, so this call locks; the stored -0.3 then lets a following
        /// -0.3 move. Starting from 0, a positive command moves at once, while a negative one waits
        /// one call.
        /// </summary>
        private void SetMoldboardSideShiftSpeed()
        {
            var sign = Mathf.Sign(lastMoldboardSideShiftValue);

            if (engineOn && HasValue(NormalizedMoldboardSideShiftSpeedCmd) && sign == Mathf.Sign(NormalizedMoldboardSideShiftSpeedCmd))
                SetMoldboardSideShift(NormalizedMoldboardSideShiftSpeedCmd);
            else LockMoldboardSideShift();
            // Stored on every call, including calls that lock, so the next call compares against
            // this command.
            lastMoldboardSideShiftValue = NormalizedMoldboardSideShiftSpeedCmd;
        }
        /// <summary>
        /// Uses the same one-call lock on reversal as the side shift.
        /// </summary>
        private void SetCircleRotationSpeed()
        {
            float sign = Mathf.Sign(lastCircleRotationValue);

            if (engineOn && HasValue(NormalizedCircleRotationSpeedCmd) && sign == Mathf.Sign(NormalizedCircleRotationSpeedCmd))
                SetCircleRotation(NormalizedCircleRotationSpeedCmd);
            else LockCircleRotation();
            lastCircleRotationValue = NormalizedCircleRotationSpeedCmd;
        }
        /// <summary>
        /// Uses the same one-call lock on reversal for the ripper.
        /// </summary>
        private void SetRipperSpeed()
        {
            float sign = Mathf.Sign(lastRipperValue);

            if (engineOn && HasValue(NormalizedRipperSpeedCmd) && sign == Mathf.Sign(NormalizedRipperSpeedCmd))
                SetRipper(NormalizedRipperSpeedCmd);
            else LockRipper();
            lastRipperValue = NormalizedRipperSpeedCmd;

        }
        /// <summary>
        /// Unlike side shift, circle and ripper, the articulation has no reversal gate: a sign
        /// change drives it the other way at once.
        /// </summary>
        private void SetArticulationAutoCenter()
        {
            if (engineOn && HasValue(NormalizedArticulationCmd))
            {
                SetArticulationAutoCenter(NormalizedArticulationCmd);
            }
            else LockArticulationAutoCenter();

        }
        /// <summary>
        /// Both steer methods read the same NormalizedSteer command.
        /// </summary>
        private void SetLeftWheelSteer()
        {
            if (engineOn && HasValue(NormalizedSteer))
                SetLeftWheelSteer(NormalizedSteer);
            else LockLeftWheelSteer();
        }
        private void SetRightWheelSteer()
        {
            if (engineOn && HasValue(NormalizedSteer))
                SetRightWheelSteer(NormalizedSteer);
            else LockRightWheelSteer();

        }
        /// <summary>
        /// Both lean hinges follow NormalizedFrontWheelsLeanCmd.
        /// </summary>
        private void SetLeftWheelLean()
        {
            if (engineOn && HasValue(NormalizedFrontWheelsLeanCmd))
                SetLeftWheelLean(NormalizedFrontWheelsLeanCmd);
            else LockLeftWheelLean();
        }
        private void SetRightWheelLean()
        {
            if (engineOn && HasValue(NormalizedFrontWheelsLeanCmd))
                SetRightWheelLean(NormalizedFrontWheelsLeanCmd);
            else LockRightWheelLean();
        }
        /// <summary>
        /// Each lift cylinder reads its own command, so one can lock while the other moves.
        /// </summary>
        private void SetLeftLiftCylinder()
        {
            if (engineOn && HasValue(NormalizedLeftLiftCylinderCmd))
                SetLeftLiftCylinder(NormalizedLeftLiftCylinderCmd);
            else LockLeftLiftCylinder();
        }
        private void SetRightLiftCylinder()
        {
            if (engineOn && HasValue(NormalizedRightLiftCylinderCmd))
                SetRightLiftCylinder(NormalizedRightLiftCylinderCmd);
            else LockRightLiftCylinder();

        }
        /// <summary>
        /// Drives or locks the drawbar from NormalizedDrawbarShiftCmd under the same engine and
        /// HasValue rule.
        /// </summary>
        private void SetDrawbarShift()
        {
            if (engineOn && HasValue(NormalizedDrawbarShiftCmd))
                SetDrawbarShift(NormalizedDrawbarShiftCmd);
            else LockDrawbarShift();
        }

        /// <summary>
        /// Delegates to IsConstraintInRange with the joint and its range controller;
        /// IsMoldboardSideShiftActive uses the result.
        /// </summary>
        private bool IsMoldboardSideShiftInRange()
        {
            return IsConstraintInRange(MoldboardSideShiftPrismatic, _moldboardSideShiftRangeController);
        }
        private bool IsCircleRotationInRange()
        {
            return IsConstraintInRange(CircleRotationHinge, _circleRotationRangeController);
        }
        private bool IsRipperInRange()
        {
            return IsConstraintInRange(RipperPrismatic, _ripperRangeController);
        }
        /// <summary>
        /// Feeds IsMoldboardTipActive, paired with MoldboardTipPrismatic rather than the tip hinge.
        /// </summary>
        private bool IsMoldboardTipInRange()
        {
            return IsConstraintInRange(MoldboardTipPrismatic, _moldboardTipRangeController);
        }
        /// <summary>
        /// Feeds IsArticulationAutoCenterActive.
        /// </summary>
        private bool IsArticulationAutoCenterInRange()
        {
            return IsConstraintInRange(ArticulationHinge, _articulationRangeController);
        }
        /// <summary>
        /// The wheel, lift and drawbar range checks follow the same pattern, each with its own
        /// constraint and range controller.
        /// </summary>
        private bool IsLeftWheelSteer()
        {
            return IsConstraintInRange(LeftWheelSteerHinge, _leftWheelSteerRangeController);
        }
        private bool IsRightWheelSteer()
        {
            return IsConstraintInRange(RightWheelSteerHinge, _rightWheelSteerRangeController);
        }
        private bool IsLeftWheelLean()
        {
            return IsConstraintInRange(LeftWheelLeanHinge, _leftWheelLeanRangeController);
        }
        private bool IsRightWheelLean()
        {
            return IsConstraintInRange(RightWheelLeanHinge ,_rightWheelLeanRangeController);
        }
        private bool IsLeftLiftCylinder()
        {
            return IsConstraintInRange(LeftLiftCylinderPrismatic, _leftLiftCylinderRangeController);
        }
        private bool IsRightLiftCylinder()
        {
            return IsConstraintInRange(RightLiftCylinderPrismatic, _rightLiftCylinderRangeController);
        }
        private bool IsDrawbarShift()
        {
            return IsConstraintInRange(DrawbarShiftHinge ,_drawbarShiftRangeController);
        }

        /// <summary>
        /// Acts only when the requested state differs from the last one applied, so repeated calls
        /// with the same flag leave the articulation controllers alone. Turning centering on
        /// disables the speed controller, enables the lock and sets its target to 0. Turning it off
        /// re-enables the speed controller, disables the lock and keeps the lock's position.
        /// </summary>
        private void EnableAutoCenter(bool value)
        {
            if(value != lastAutoCenterValue)
            {
                lastAutoCenterValue = value;

                _articulationSpeedController.Enable = !lastAutoCenterValue;
                // LockAtZeroSpeed follows the speed controller's enabled state.
                _articulationSpeedController.LockAtZeroSpeed = !lastAutoCenterValue;

                _articulationLockController.Enable = lastAutoCenterValue;
                // The lock target becomes 0 when centering; otherwise the lock keeps the position
                // it already had.
                _articulationLockController.Position = (lastAutoCenterValue) ? 0: _articulationLockController.Position;

                // Logs the lock position and the new state to the Unity console on each change.
                print("Position " + _articulationLockController.Position + " Value " + lastAutoCenterValue);


            }
        }


    }

}
