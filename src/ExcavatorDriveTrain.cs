/*
 * Builds an AGX power line in which one engine shaft splits into a left and a right branch. Each
 * branch has its own clutch and gear and drives every hinge on that side. Track inputs only choose
 * the sign of each side's gear and whether its clutch engages, while the speed comes from the
 * throttle. Initialize has to finish before any setter is called, because the setters use the
 * sides it creates.
 */
using System.Linq;
using AGXUnity;
using agxDriveTrain;
using agxPowerLine;
using UnityEngine;

/// <summary>
/// Drive train of the excavator on tracks: the engine drives the left and the right side each through its
/// own clutch and gear, whose direction follows that side's input. The brakes hold every side hinge.
/// </summary>
public class ExcavatorDriveTrain : DriveTrainController
{
    [SerializeField] private Constraint[] _leftHinges;
    [SerializeField] private Constraint[] _rightHinges;
    [SerializeField] private float gearRatio = 1;
    [SerializeField] private float brakeForce = 250000;

    private Side _left;
    private Side _right;

    private class Side
    {
        /// <summary>
        /// Each Side owns a new clutch and a new gear, so the two branches never share a component.
        /// </summary>
        public readonly DryClutch clutch = new DryClutch();
        public readonly Gear gear = new Gear();
        public agx.Hinge[] hinges;
    }

    protected override bool Initialize()
    {
        base.Initialize();

        CreateEngine();

        Shaft motorShaft = new Shaft();
        _combustionEngine.connect(motorShaft);
        _left = CreateSide(motorShaft, _leftHinges);
        _right = CreateSide(motorShaft, _rightHinges);

        CalculateMass();
        return true;
    }

    private Side CreateSide(Shaft motorShaft, Constraint[] hinges)
    {
        var side = new Side { hinges = hinges.Select(h => h.GetInitialized<Constraint>().Native.asHinge()).ToArray() };
        Shaft clutchShaft = new Shaft();
        Shaft gearShaft = new Shaft();
        motorShaft.connect(side.clutch);
        side.clutch.connect(clutchShaft);
        clutchShaft.connect(side.gear);
        side.gear.connect(gearShaft);
        foreach (var hinge in side.hinges)
            gearShaft.connect(new RotationalActuator(hinge));
        return side;
    }

    public override void SetThrottle(float throttle)
    {
        _combustionEngine.setThrottle(throttle);
    }

    public override void SetBrake(float value)
    {
        // Both sides get the same brake value, so the tracks cannot be braked separately.
        HingeBrakes.Apply(_left.hinges, value, brakeForce);
        HingeBrakes.Apply(_right.hinges, value, brakeForce);
    }

    public void SetGearDirectionTracks(float left, float right)
    {
        // Mathf.Sign returns 1 for zero, so an input of 0 selects the forward ratio and the clutch
        // alone decides whether that side moves. Example with gearRatio 1: left -0.4 and right 0.7
        // give ratios -1 and 1, so the two sides turn in opposite directions.
        _left.gear.setGearRatio(Mathf.Sign(left) * gearRatio);
        _right.gear.setGearRatio(Mathf.Sign(right) * gearRatio);
    }

    public void SetTracksDirectionAndClutch(float left, float right)
    {
        SetGearDirectionTracks(left, right);
        _left.clutch.setEngage(left != 0);
        _right.clutch.setEngage(right != 0);
    }
}
