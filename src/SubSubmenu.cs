/*
 * A MonoBehaviour whose Start and Update methods have empty bodies.
 */
using UnityEngine;

public class SubSubmenu : MonoBehaviour
{
	void Start ()
    {
        
	}
	
	void Update ()
    {
	}
}
