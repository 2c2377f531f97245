/*
 * Spawns physics-enabled variants of the exercise's assets and registers their rigid bodies with a
 * collision service. On scene initialization, each asset flagged for AGX physics has its prefab
 * name looked up in a fixed mapping. The mapped entity is loaded with GetEntity and passed to
 * NetCreate, and the spawn callback names it, wraps it in a SmartAsset registered with TmService,
 * and places its AGX rigid body at the asset's pose. Collected rigid bodies let FinalizeInScene
 * unregister them and drop the list.
 */
using System.Collections.Generic;
using System;
using System.Linq;
using TellaDor.Services;
using UnityEngine;
using Zenject;
using AGXUnity;
using MojoSharp.SmartObjects;
using AGXUnity.Collide;
using AGXUnity.Utils;
using TextureArrayInspector;

public class AGXAssetTMStep : BaseTrainingManagerStep
{
    [Inject]
    readonly IGameObjectCreationService goCreationService;
    [Inject]
    DiContainer container;
    [InjectOptional]
    readonly TellaDor.Services.Algoryx.IAlgoryxCollisionsService _collisionsService;

    /// <summary>
    /// Keys are exercise asset Prefab values and values are the entity names passed to GetEntity;
    /// the lookup is exact, so spaces and commas must match the configured string.
    /// </summary>
    private Dictionary<string, string> tmToAlgoryxMapping = new Dictionary<string, string>() {
        { "NPC_CAT_982XE2_Prop_PF_TM",  "NPC_CAT_982XE2_Prop_PF_AGX_Variant" },
        { "NPC_CAT374_Prop_PF_Variant_TM",  "NPC_CAT374_Prop_PF_AGX_Variant" },
        { "NPC_Caterpillar775G_StaticPose_Prop_PF_TM",  "NPC_Caterpillar775G_StaticPose_Prop_PF_AGX_Variant" },
        { "NPC_Caterpillar775G_StaticLoadProp_PF Variant_TM",  "NPC_Caterpillar775G_StaticLoadProp_PF AGX Variant" },
        { "Chancadora_Prop_PF_Variant_TM",  "Chancadora_Prop_PF_AGX_Variant" },
        { "DumperAD63_LoadProp Variant_TM",  "DumperAD63_LoadProp AGX Variant" },
        { "NPC_EX3600_Prop_PF_Variant_TM",  "NPC_EX3600_Prop_PF_AGX_Variant" },
        { "Truck_PF Variant_TM",  "Truck_PF AGX Variant" },
        { "tolvaRamp_PF Variant_TM",  "tolvaRamp_PF AGX Variant" },
        { "heightLimitGantry_3,6m_PF_Variant_TM",  "heightLimitGantry_3,6m_PF_AGX_Variant" },
        { "heightLimitGantry_6,5m_PF_Variant_TM",  "heightLimitGantry_6,5m_PF_AGX_Variant" },
        { "heightLimitGantry_8m_PF_Variant_TM",  "heightLimitGantry_8m_PF_AGX_Variant" },
        { "heightLimitGantry_14,5m_PF_Variant_TM",  "heightLimitGantry_14,5m_PF_AGX_Variant" },
        { "BigCone_PF",  "BigCone_PF_Base_AGX_Variant" },
        { "SMB_Exercise_PF_TM",  "SMB_Exercise_PF_AGX_Variant" },
        { "TrenDeMachaqueo_PF_Variant_TM",  "TrenDeMachaqueo_PF_AGX_Variant" },
        { "Truck_Small_PF Variant_TM",  "Truck_Small_PF AGX Variant" },
        { "tolvaSmall_PF Variant_TM",  "tolvaSmall_PF AGX Variant" }
    };

    const string AGXColliderTag = "TMColliderAGX";

    /// <summary>
    /// Filled by the spawn callbacks rather than by CreateAssets itself, and emptied by
    /// FinalizeInScene.
    /// </summary>
    List<RigidBody> spawnedMachines = new List<RigidBody>();

    public override void InitializeInScene(TellaDor.IExerciseConfiguration _exerciseConfiguration)
    {
        CreateAssets(_exerciseConfiguration);
    }

    void CreateAssets (TellaDor.IExerciseConfiguration exerciseConfiguration)
    {
        // Assets without AgxPhysics are skipped; a flagged asset missing from the mapping is only
        // logged, and the loop goes on with the rest.
        foreach (var asset in exerciseConfiguration.ExerciseTemplate.TrainingManagerExercise.Assets)
        {
            // If asset mechanics are required, create AGX asset
            if (asset.AgxPhysics)
            {
                if (tmToAlgoryxMapping.ContainsKey(asset.Prefab))
                {
                    var agxMachine = tmToAlgoryxMapping[asset.Prefab];
                    // The asset is prepared only after two nested callbacks, load and then create.
                    // The lambda captures the foreach variable, which C# scopes per iteration, so
                    // each callback sees its own asset.
                    goCreationService.GetEntity(agxMachine, (loadedObject) => {
                        goCreationService.NetCreate(loadedObject, (spawned) => {
                            OnAGXAssetSpawned(asset, spawned);
                        });
                    });
                } else
                {
                    Debug.LogError($"Could not find \"{asset.Prefab}\" in TM-AGX mapping dictionary");
                }
            }
        }

    }

    void OnAGXAssetSpawned (TrainingManager.TMAsset asset, GameObject spawned)
    {
        spawned.name = asset.Name;
        spawned.SetActive(asset.Enabled);

        // Created through the Zenject container so the new SmartAsset receives its injections, and
        // its parent is set before it is handed to TmService.
        var smartObject = container.InstantiateComponent<SmartAsset>(spawned);
        smartObject.ParentObject = spawned;
        TmService.AddSmartObject(smartObject);

        PrepareAGXAsset(asset, spawned);
    }
    void PrepareAGXAsset(TrainingManager.TMAsset asset, GameObject spawned)
    {
        // Check if it has a MultiTag component
        if (ObjectUtil.IsNotNull(spawned.GetComponent<MultiTag>()))
        {
            
            // Only objects carrying a MultiTag are posed here. The body is initialized before its
            // Native handle is used, and the asset's position and Euler angles are converted to
            // AGX handedness.
            if (spawned.TryGetComponent<RigidBody>(out RigidBody agxComponent))
            {
                agxComponent = agxComponent.GetInitialized<RigidBody>();
                agxComponent.Native.setPosition(asset.Position.ToHandedVec3());
                agxComponent.Native.setRotation(asset.Angle.EulerToQuat().ToHandedQuat());
                if(spawned.GetComponent<MultiTag>().Tags.Contains(Tags.AGXBucketProp)){
                    InitializeLoadableAsset(spawned);
                }
                spawnedMachines.Add(agxComponent);
            } else
            {
                Debug.LogError($"Could not find AGX.Rigidbody component in TM loadable asset: {asset.Prefab}");
            }
        }
        // Every spawned object is offered to the collision service, tagged or not. This second add
        // covers untagged rigid bodies, so each body found enters spawnedMachines once: tagged
        // ones above, untagged ones here.
        var agxRb = spawned.GetComponent<RigidBody>();
        var agxMultiTag = spawned.GetComponent<MultiTag>();
        _collisionsService?.RegisterDynamicRigidBody(agxRb, agxMultiTag);
        if (agxMultiTag == null && agxRb != null)
            spawnedMachines.Add(agxRb);
    }

    private void InitializeLoadableAsset(GameObject spawned){
        var manager = spawned.GetComponentInChildren<BucketManager>();
        var detector = spawned.GetComponentInChildren<AGXParticlesDetector>();
        if(manager != null){
            manager.InitBucket();
        }
        detector?.InitParticlesDetector();
    }

    /// <summary>
    /// Replaces each descendant BoxCollider, including inactive ones but not one on the root, with
    /// an AGX Box under a new AGXComponents child. The collider's object is deactivated, and the
    /// box takes half the collider size as half extents (size 2,4,6 gives 1,2,3), plus the collider
    /// centre's world position and its rotation. It also gets a collision group tagged
    /// AGXColliderTag.
    /// </summary>
    private void AddAGXComponents(GameObject go)
    {
        GameObject agxComponents = new GameObject("AGXComponents");
        agxComponents.transform.SetParent(go.transform, false);

        var childColliders = go.GetComponentsInChildren<BoxCollider>(true).Where(collider => collider.gameObject != go);
        foreach (var collider in childColliders.ToArray())
        {
            GameObject AGXColliderGameObject = new GameObject("AGXBox");
            AGXColliderGameObject.transform.SetParent(agxComponents.transform, false);
            // Deactivate the Unity collider and create an AGX collider
            collider.gameObject.SetActive(false);
            var boundRepresentation = AGXColliderGameObject.AddComponent<Box>();

            boundRepresentation.HalfExtents = collider.size / 2;
            var boundRepresentationPos = collider.transform.TransformPoint(collider.center);
            boundRepresentation.transform.SetPositionAndRotation(boundRepresentationPos, collider.transform.rotation);
            //Collision group
            var algoryxCollisionGroups = AGXColliderGameObject.AddComponent<CollisionGroups>();

            var agxCollisionsGroup = new CollisionGroupEntry { Tag = AGXColliderTag };
            algoryxCollisionGroups.Groups.Add(agxCollisionsGroup);
        }
    }

    /// <summary>
    /// Builds a single AGX Box from the bounds of the first MeshFilter on the object or its
    /// children, using the mesh extents as half extents and identity rotation; the mesh centre goes
    /// to world space, then into the root's local space.
    /// </summary>
    private void AddAGXBoxColliderFromMesh(GameObject go)
    {
        GameObject AGXComponents = new GameObject("AGXComponents");
        AGXComponents.transform.SetParent(go.transform, false);
        var boxCollider = AGXComponents.AddComponent<AGXUnity.Collide.Box>();
        MeshFilter meshFilter = go.GetComponentInChildren<MeshFilter>();
        Bounds mesh = meshFilter.sharedMesh.bounds;

        boxCollider.HalfExtents = mesh.extents;
        var boundRepresentationPos  = meshFilter.transform.TransformPoint(mesh.center);
        var localBoundRepresentationPos = go.transform.InverseTransformPoint(boundRepresentationPos);
        AGXComponents.transform.SetPositionAndRotation(localBoundRepresentationPos, UnityEngine.Quaternion.identity);
    }
    public override void FinalizeInScene()
    {
        // Unregisters each collected body only if the optional service was injected.
        foreach (var item in spawnedMachines)
        {
            _collisionsService?.DesregisterDynamicRigidBody(item);
        }
        spawnedMachines.Clear();
        spawnedMachines = null;
    }
}
