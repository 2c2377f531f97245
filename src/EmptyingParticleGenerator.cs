using UnityEngine;

/// <summary>
/// Emits the soil falling from a bucket that is being emptied, at the points it is given.
/// </summary>
[RequireComponent(typeof(ParticleSystem))]
public class EmptyingParticleGenerator : MonoBehaviour
{
    public void GenerateParticleAt(Vector3 position)
    {
        GetComponent<ParticleSystem>().Emit(new ParticleSystem.EmitParams { position = position }, 1);
    }

    public void StopParticlesGenaration()
    {
        GetComponent<ParticleSystem>().Stop();
    }
}
