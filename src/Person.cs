/*
 * A selectable person that shows its Static child while standing and its Move child while moving,
 * following Movable.isStatic. It runs its animator only while MainNode is playing.
 */
using UnityEngine;
using Model;

public class Person : Selectable {

  private Animator animator;
  private GameObject staticPeople, movePeople;

  public override void Start()
  {
    base.Start();
    staticPeople = transform.FindChild("Static").gameObject;
    movePeople = transform.FindChild("Move").gameObject;
    animator = GetComponentInChildren<Animator>();
    // A random start offset within the first second keeps people from animating in step with each
    // other.
    animator.SetTime(Random.value * 1f);
    MainNode.instance.isPlayingChange.AddListener(OnIsPlayingChange);
    var movable = GetComponent<Movable>();
    movable.isStaticChange.AddListener(OnIsStaticChange);
    // Applies the current state once, because the listener fires only on later changes.
    OnIsStaticChange(movable.isStatic);
  }

  private void OnIsStaticChange(bool isStatic) {
    if (isStatic){
      if(!staticPeople.activeSelf){
        staticPeople.SetActive(true);
      }
      if (movePeople.activeSelf) {
        movePeople.SetActive(false);
      }

    }else{
      if(staticPeople.activeSelf){
        staticPeople.SetActive(false);
      }
      if (!movePeople.activeSelf) {
        movePeople.SetActive(true);
      }
    }
  }

  void OnIsPlayingChange(bool isPlaying)
  {
    animator.enabled = isPlaying;
  }
}
