/*
 * Exposes the left and right chain renderers and a splash collider for other code to read. It
 * broadcasts a chains on/off flag through OnChains, either when EnabledChains is set or when a
 * boolean network message reaches onEvent.
 */
using System;
using TellaDor.Services.Network;
using UnityEngine;

public class Chains : MonoBehaviour, IChains
{

    public event Action<bool> OnChains;

    [SerializeField]
    private MeshRenderer[] visualLeft;
    [SerializeField]
    private MeshRenderer[] visualRight;
    [SerializeField]
    private GameObject splashCollider;

    private bool enabledChains;

    // =============================================================================================
    // NETWORK HANDLERS
    // =============================================================================================

    void onEvent(Messages.BaseNetMessage netMsg)
    {
        // Messages of any other type are ignored; a received value is forwarded to listeners
        // without being stored in enabledChains.
        var actionClassMsg = netMsg as Messages.SingleBoolNetMessage;
        if (ObjectUtil.IsNotNull(OnChains) && ObjectUtil.IsNotNull(actionClassMsg))
        {
            OnChains(actionClassMsg.value);
        }
    }


    // =============================================================================================
    // PROPERTIES
    // =============================================================================================

    public MeshRenderer[] GetVisualLeft
    {
        get
        {
            return visualLeft;
        }
    }

    public MeshRenderer[] GetVisualRight
    {
        get
        {
            return visualRight;
        }
    }

    public GameObject GetSplashCollider
    {
        get
        {
            return splashCollider;
        }
    }
    
    public bool EnabledChains
    {
        get
        {
            return enabledChains;
        }
        // The event fires on every assignment, even when the value does not change.
        set
        {
            enabledChains = value;
            if (ObjectUtil.IsNotNull(OnChains))
            {
                OnChains(EnabledChains);
            }
        }
    }
}
