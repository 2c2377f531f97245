/*
 * Holds overall load, speed, distance and time values, a list of TruckCargoCycle components, and a
 * private cycle type picked from two values.
 */
using System.Collections.Generic;
using UnityEngine;

public class CyclesManager : MonoBehaviour
{
    public float load;
    public float avergaSpeed;
    public float maxSpeed;
    public float distance;
    public float time;
    public enum CycleType { TRUCK_CYCLE, HAULING_CYCLE }

    CycleType cycleType;

    public List<TruckCargoCycle> truckCargoCycle;

    public void EventStartTruckCargoCycle()
    {
    }

    public void EventFinshTruckCargoCycle()
    {
    }
}
