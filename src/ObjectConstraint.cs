/*
 * Each frame copies the target's world position, and its rotation when withRotation is set, into
 * this object's local transform; disabling or destroying clears the target.
 */
using UnityEngine;


public class ObjectConstraint : MonoBehaviour
{
    public Transform target;

    public bool withRotation;

    private void OnDestroy()
    {
        target = null;
    }

    private void OnDisable()
    {
        target = null;
    }

    private void Update()
    {
        if (target)
        {
            transform.localPosition = target.position;

            if (withRotation)
            {
                transform.localRotation = target.rotation;
            }
        }
    }
}
