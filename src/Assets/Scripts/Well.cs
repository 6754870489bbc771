/*
 * Registers each well in a shared list used for targeting and spawning.
 */
using System.Collections.Generic;
using UnityEngine;

public class Well : MonoBehaviour
{
    public static List<Transform> wellList = new List<Transform>();

    private void Start()
    {
        wellList.Add(transform);
    }

}
