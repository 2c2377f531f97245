/*
 * Particle detector whose Initialize does nothing, leaving only the inherited event and terrain
 * field.
 */
using UnityEngine;

public class BucketParticlesDetector : AGXParticlesDetector
{
    void Start()
    {
        Initialize();
    }

    public override void Initialize() 
    {
    }
}
