/*
 * Pressing M writes the current AGX simulation to a fixed .agx file path.
 */
using AGXUnity;
using UnityEngine;

public class SceneAGX : AGXUnity.ScriptComponent 
{
    private void Update() {
        if(Input.GetKeyDown(KeyCode.M)){

            string filePath = "C:\\Simulators\\scene.agx";
            this.GetSimulation().write(filePath);

        }
    }


}
