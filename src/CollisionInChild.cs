/*
 * Forwards trigger entries on a racer's child collider to the parent AI_Control as a coroutine.
 */
using UnityEngine;
using UnityEngine.UI;

public class CollisionInChild : MonoBehaviour
{
    AI_Control control;

    void Start()
    {
        control = transform.parent.GetComponent<AI_Control>();
    }

    void OnTriggerEnter2D(Collider2D other)
    {
        StartCoroutine(control.OnTriggerEnter2D_Child(other));
    }
}
