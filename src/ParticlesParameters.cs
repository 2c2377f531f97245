/*
 * Asset holding the weight of a single particle, created from the editor menu.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "ParticlesParameters", menuName = "ScriptableObject/ParticlesParameters", order = 1)]
public class ParticlesParameters : ScriptableObject
{
    public float particleWeight;

}
