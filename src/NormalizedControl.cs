/*
 * Base for controls that compute a normalized position. Subclasses supply CalculateNormalizedValue
 * and call Update, which stores the result and derives RawValue by interpolating between min and
 * max.
 */
using UnityEngine;

/**
 * Linearly mapped normalized control position.
 * The normalized value stays in [0, 1], while
 * the raw value is mapped across [min, max].
 */
public abstract class NormalizedControl
{

    protected abstract float CalculateNormalizedValue();

    public float min;
    public float max;

    public float NormalizedValue { get; protected set; }
    public float RawValue { get; protected set; }

    public virtual void Init()
    {
    }

    protected void Update()
    {
        float newNormalizedValue = CalculateNormalizedValue();
        SetNormalizedValue(newNormalizedValue);
    }

    private void SetNormalizedValue(float newNormalizedValue)
    {
        NormalizedValue = newNormalizedValue;
        RawValue = CalculateRawValue();
    }

    private float CalculateRawValue()
    {
        // Mathf.Lerp clamps its parameter, so RawValue stays between min and max even if a
        // subclass returns a value outside [0, 1].
        return Mathf.Lerp(min, max, NormalizedValue);
    }

    public void Reset()
    {
        min = 0;
        max = 1;
        NormalizedValue = 0;
        RawValue = 0;
    }

    /// <summary>
    /// Unlike Reset, this keeps min and max.
    /// </summary>
    public void ResetValues() {
        NormalizedValue = 0;
        RawValue = 0;
    }

}
