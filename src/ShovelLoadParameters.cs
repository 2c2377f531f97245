/*
 * Asset storing a shovel's maximum load weight and the maximum load percentage to cut.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "ShovelLoadParameters", menuName = "ScriptableObject/ShovelLoadParameters", order = 1)]
public class ShovelLoadParameters : ScriptableObject
{
    public float maxLoadWeight;
    public float maxLoadPercentToCut;

}
