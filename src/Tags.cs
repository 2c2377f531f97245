using System.Collections.Generic;
using UnityEngine;

public enum Tags { AGXBucketProp }

/// <summary>
/// The tags of a GameObject.
/// </summary>
public class MultiTag : MonoBehaviour
{
    public List<Tags> Tags = new List<Tags>();
}
