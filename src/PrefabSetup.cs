/*
 * Holds inspector references to a prefab's turret object and firing point.
 */
using UnityEngine;

public class PrefabSetup : MonoBehaviour
{
	public GameObject turretObject;
	public Transform dummyFire;
}
