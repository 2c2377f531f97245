/*
 * Points oriented contact materials at the vehicle chassis and logs the contact material settings
 * half a second after start. Start schedules both calls with Invoke; the chassis assignment runs
 * only in scenes whose name contains test_scene, while the logging runs in every scene.
 */
using AGXUnity;
using UnityEngine;
using UnityEngine.SceneManagement;

public class ContactMaterialManagerInitializer : MonoBehaviour
{
    ContactMaterialManager contactMaterialManager;

    ChasisDescriptor chasisDescriptor;
    void Start()
    {
        if (SceneManager.GetActiveScene().name.Contains("test_scene"))
            Invoke(nameof(Initialize), 0.5f);


        Invoke(nameof(CheckContactMaterialManager), 0.5f);
    }

    /// <summary>
    /// Finds any ChasisDescriptor in the scene and the ContactMaterialManager on this object; if
    /// either is missing nothing changes, otherwise every oriented entry uses the chasis object as
    /// its reference.
    /// </summary>
    void Initialize()
    {
        chasisDescriptor = FindAnyObjectByType<ChasisDescriptor>();
        contactMaterialManager = GetComponent<ContactMaterialManager>();

        if (chasisDescriptor && contactMaterialManager)
        {
            foreach (var contactMaterialEntry in contactMaterialManager.ContactMaterialEntries)
            {
                if (contactMaterialEntry.IsOriented)
                {

                    contactMaterialEntry.ReferenceObject = chasisDescriptor.chasis.gameObject;

                }
            }
        }
    }

    void CheckContactMaterialManager()
    {
        contactMaterialManager = GetComponent<ContactMaterialManager>();

        foreach (var contactMaterialEntry in contactMaterialManager.ContactMaterialEntries)
        {
            print("CheckContactMaterialManager contactmaterialname: " + contactMaterialEntry.ContactMaterial.name);
            print("CheckContactMaterialManager friction: " + contactMaterialEntry.ContactMaterial.FrictionCoefficients.x);
            print("CheckContactMaterialManager visco: " + contactMaterialEntry.ContactMaterial.SurfaceViscosity.x);
        }
    }
}
