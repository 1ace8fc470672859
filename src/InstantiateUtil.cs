/*
 * Creates scene objects for model nodes and prefabs, and keeps two static registries keyed first
 * by idPrefix and then by id: one for registered GameObjects, one for those that carry a
 * Selectable. Every creation method ends in RegisterView, which fills both registries.
 * RemoveViewById clears both entries and destroys the object. The lookups differ on a miss: view
 * lookups throw, selectable lookups return null.
 */
using UnityEngine;

using System;
using System.IO;
using System.Collections.Generic;

public class InstantiateUtil {

  public static Dictionary<string, Dictionary<string, GameObject>> views = new Dictionary<string, Dictionary<string, GameObject>>();
  private static Dictionary<string, Dictionary<string, Selectable>> selectables = new Dictionary<string, Dictionary<string, Selectable>>();
  private static Dictionary<string, int> ids = new Dictionary<string, int>();

  public static GameObject AddNodeView(Model.Node node, Transform parent = null)
  {

    // A node without an id gets its viewType plus a running count, so the first two TrafficView
    // nodes become TrafficView-0 and TrafficView-1.
    if (node.id == null)
    {
      string viewType = node.viewType;
      if (!ids.ContainsKey(viewType))
      {
        ids.Add(viewType, 0);
      }
      node.id = node.id + viewType + "-" + ids[viewType]++;
    }

    // The id prefix is read from the node's parent, so the node needs a parent here.
    var nodeView = AddPrefabView(
      node.parent.idPrefix,
      node.id,
      node.viewType,
      parent,
      new Vector3(node.x, node.y, node.z),
      new Vector3(node.rotationX, node.rotationY, node.rotationZ),
      new Vector3(node.scaleX, node.scaleY, node.scaleZ)
    );
    var viewComponent = nodeView.GetComponent<NodeView>();
    if (viewComponent != null)
    {
      viewComponent.node = node;
    }


    return nodeView;
  }

  public static GameObject AddPrefabView(
    string idPrefix,
    string id,
    string viewType = null,
    Transform parent = null,
    Vector3 localPosition = new Vector3(),
    Vector3 localRotation = new Vector3(),
    Vector3 localScale = new Vector3()
    )
  {
    GameObject view;
    if (viewType == null)
    {
      view = new GameObject(idPrefix + '-' + id);
    }
    else
    {
      // Loads the prefab from Resources under Prefabs/<viewType>. Both branches name the object
      // prefix-id.
      view = UnityEngine.Object.Instantiate(Resources.Load("Prefabs" + Path.AltDirectorySeparatorChar + viewType)) as GameObject;
      view.name = idPrefix + '-' + id;
    }

    var transform = view.transform;
    transform.localPosition = localPosition;
    // A zero rotation keeps the prefab's own rotation. A zero scale, the default, becomes (1,1,1).
    if (localRotation != Vector3.zero)
    {
      transform.localRotation = Quaternion.Euler(localRotation);
    }
    transform.localScale = localScale != Vector3.zero ? localScale : Vector3.one;
    if (parent != null)
    {
      // With worldPositionStays false, the values just set become local to the parent.
      transform.SetParent(parent, false);
    }
    RegisterView(view, idPrefix, id);
    return view;
  }

  public static GameObject AddPrefabView(
    UnityEngine.Object prefab,
    string idPrefix,
    string id
    )
  {
    // Instantiates the given prefab with its own transform unchanged, and names and registers it
    // like the other overload.
    GameObject view = UnityEngine.Object.Instantiate(prefab) as GameObject;
    view.name = idPrefix + '-' + id;
    RegisterView(view, idPrefix, id);
    return view;
  }

	public static GameObject RegisterView(GameObject view, string idPrefix, string id)
	{
		if (!views.ContainsKey(idPrefix))
		{
			views.Add(idPrefix, new Dictionary<string, GameObject>());
		}
    // Dictionary.Add throws on an id already used under this prefix, so ids must be unique within
    // a prefix.
    views[idPrefix].Add(id, view);

		if (view.GetComponent<Selectable>() != null)
		{
			RegisterSelectable(view.GetComponent<Selectable>(), idPrefix, id);
		}
		return view;
	}

	public static Selectable RegisterSelectable(Selectable selectable, string idPrefix, string id)
	{
		if (!selectables.ContainsKey(idPrefix))
		{
			selectables.Add(idPrefix, new Dictionary<string, Selectable>());
		}
		selectables[idPrefix].Add(id, selectable);
		return selectable;
	}

  public static void RemoveViewById(string idPrefix, string id)
  {
    // The indexers throw KeyNotFoundException for an unknown prefix or id. The Selectable entry is
    // removed first, so the two registries stay in step.
    var go = views[idPrefix][id];
    if (go.GetComponent<Selectable>() != null)
    {
      UnregisterSelectable(idPrefix, id);
    }
    views[idPrefix].Remove(id);
    UnityEngine.Object.Destroy(go);
  }

	public static void UnregisterSelectable(string idPrefix, string id)
	{
		selectables[idPrefix].Remove(id);
	}

  /// <summary>
  /// Throws UnityException on a missing prefix or id, unlike FindSelectable, which returns null.
  /// </summary>
  public static GameObject FindView(string idPrefix, string id)
  {
    if (!views.ContainsKey(idPrefix))
    {
      throw new UnityException("There is no objects on stage with idPrefix " + idPrefix);
    }
    if (!views[idPrefix].ContainsKey(id))
    {
      throw new UnityException("There is no object on stage with idPrefix + " + idPrefix + " and id " + id);
    }
    return views[idPrefix][id];
  }

  public static Dictionary<string, GameObject> FindViews(string idPrefix) {
    if (!views.ContainsKey(idPrefix)) {
      throw new UnityException("There is no objects on stage with idPrefix " + idPrefix);
    }
    return views[idPrefix];
  }

	public static Selectable FindSelectable(string idPrefix, string id)
	{
    if (!selectables.ContainsKey(idPrefix))
		{
			return null;
		}
		if (!selectables[idPrefix].ContainsKey(id))
		{
			return null;
		}
		return selectables[idPrefix][id];
	}

  public static Dictionary<string, Selectable> FindSelectables(string idPrefix)
  {
    if (!selectables.ContainsKey(idPrefix))
    {
      return null;
    }
    return selectables[idPrefix];
  }

}
