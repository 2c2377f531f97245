/*
 * Holds one cycle's load, speed, distance and time values and a list of integer infractions, with
 * start and finish hooks.
 */
using System.Collections.Generic;
using UnityEngine;


public class Cycle : MonoBehaviour
{
    public float load;
    public float avergaSpeed;
    public float maxSpeed;
    public float distance;
    public float time;

    public List<int> infractions;

    public void EventStartCycle()
    {
    }

    public void EventFinshCycle()
    {
    }
}
