/*
 * Asset storing a dumper's maximum and optimal load weights, created from the editor menu.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "DumperLoadParameters", menuName = "ScriptableObject/DumperLoadParameters", order = 1)]
public class DumperLoadParameters : ScriptableObject
{
    public float maxLoadWeight;
    public float optimalLoadWeight;
}
