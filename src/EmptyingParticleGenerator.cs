using UnityEngine;

/// <summary>
/// Emits the soil falling from a bucket that is being emptied, at the point it is given.
/// </summary>
[RequireComponent(typeof(ParticleSystem))]
public class EmptyingParticleGenerator : MonoBehaviour
{
    public void GenerateParticleAt(Vector3 position)
    {
        transform.position = position;
        GetComponent<ParticleSystem>().Play();
    }

    public void StopParticlesGenaration()
    {
        GetComponent<ParticleSystem>().Stop();
    }
}
