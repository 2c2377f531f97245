/*
 * Integrates an input signal over time into a normalized value clamped to [0, 1], and reports how
 * fast the raw value changed as Delta.
 */
using UnityEngine;

[System.Serializable]
public class InputControl : NormalizedControl
{

    public float start = 0; // normalized value
    public float rate;

    public float Delta { get; protected set; }

    private float input;
    private float dt;
    private float lastValue;

    public override void Init()
    {
        // RawValue is not refreshed here and keeps its old value until the next Update.
        NormalizedValue = start;
    }

    public void Update(float input, float dt)
    {
        this.input = input;
        this.dt = dt;

        lastValue = RawValue;
        Update();
        // In raw units per second: with rate 0.1, input 1 and dt 0.5, normalized 0.3 becomes 0.35,
        // so raw over 0..10 goes 3 to 3.5 and Delta is 1.
        Delta = (RawValue - lastValue) / dt;
    }

    protected override float CalculateNormalizedValue()
    {
        return Mathf.Clamp01(NormalizedValue + input * rate * dt);
    }

    public new void Reset()
    {
        base.Reset();
        start = 0;
        rate = 0.1f;
    }
}
