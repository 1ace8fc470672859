/*
 * Publishes this object's Canvas through a static field once Start runs.
 */
using UnityEngine;

public class MainCanvas : MonoBehaviour
{
    public static Canvas instance;

    void Start() { instance = GetComponent<Canvas>(); }
}
