/*
 * In any scene whose name contains "test_scene", disables every Behaviour on this GameObject, this
 * one included.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class RemoveAllComponents : MonoBehaviour
{
    private void Awake()
    {
        if(SceneManager.GetActiveScene().name.Contains("test_scene"))
        {
            foreach (var c in gameObject.GetComponents<Behaviour>())
                c.enabled = false;
        }
    }
}
