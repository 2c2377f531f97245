/*
 * Holds one truck cargo cycle's load, speed, distance and time values, its Cycle components, and
 * start and finish hooks.
 */
using System.Collections.Generic;
using UnityEngine;


public class TruckCargoCycle : MonoBehaviour
{
    public float load;
    public float avergaSpeed;
    public float maxSpeed;
    public float distance;
    public float time;

    public List<Cycle> cycles;

    public void EventStartTruckCargoCycle()
    {
    }

    public void EventFinshTruckCargoCycle()
    {
    }
}
