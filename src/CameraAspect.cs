/*
 * Forces the camera's aspect to a fixed ratio, optionally printing the original first.
 */
using UnityEngine;
using UnityEngine.UI;

public class CameraAspect : MonoBehaviour
{
    public bool printOrgAspect;

    void Start()
    {
        if (printOrgAspect) { print(GetComponent<Camera>().aspect); }
        GetComponent<Camera>().aspect = 1.7066f;
    }
}
