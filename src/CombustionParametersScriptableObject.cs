/*
 * Stores an idle RPM editable as a Unity asset and hands it out in a new AGX
 * CombustionEngineParameters on each GetParameters call.
 */
using agxDriveTrain;
using UnityEngine;

[CreateAssetMenu(fileName = "CombustionParameters", menuName = "ScriptableObject/CombustionParameters", order = 1)]
public class CombustionParametersScriptableObject : ScriptableObject
{
    public double idleRPM = 800;

    public CombustionEngineParameters GetParameters()
    {
        return new CombustionEngineParameters { idleRPM = idleRPM };
    }
}
