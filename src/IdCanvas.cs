/*
 * Shows its parent's name as a label kept at a size independent of the parent's x scale, and turns
 * every frame so its forward points away from the main camera.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;


public class IdCanvas : MonoBehaviour{
    private Camera cam;
	void Start (){
		var s = transform.parent.localScale.x;
		transform.localScale/=s;
		transform.localPosition/=s;
		GetComponentInChildren<Text>().text = transform.parent.name;
		cam = Camera.main;
        
	}
	
	void Update () {
        var look = new Quaternion();
        look.SetLookRotation(transform.position - cam.transform.position, Vector3.up);
        transform.rotation = look;
	}
}
