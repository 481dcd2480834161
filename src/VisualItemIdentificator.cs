/*
 * A MonoBehaviour whose Start and Update methods have empty bodies.
 */
using VeldeFen.Library;
using UnityEngine;

public class VisualItemIdentificator : MonoBehaviour
{
    void Start()
    {
    }

    void Update()
    {

    }
}
