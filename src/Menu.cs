/*
 * Fills the top menu in Awake with one MenuToggle per exclusive child of the main node, all in
 * this object's ToggleGroup.
 */
using UnityEngine;
using UnityEngine.UI;

public class Menu : MonoBehaviour
{
    void Awake()
    {
        var group = GetComponent<ToggleGroup>();
        var prefab = Resources.Load<GameObject>("Prefabs" + System.IO.Path.AltDirectorySeparatorChar + "gui" + System.IO.Path.AltDirectorySeparatorChar + "drawer" + System.IO.Path.AltDirectorySeparatorChar + "MenuToggle");
        
        MenuToggle toggle;
        foreach (var node in Model.Main.instance.mainNode.exclusiveChilds)
        {
            toggle = Instantiate(prefab).GetComponent<MenuToggle>();
            toggle.label = node.label;
            // Passing false keeps the prefab's local layout values; scale is then reset to one.
            toggle.transform.SetParent(transform, false);
            toggle.transform.localScale = Vector3.one;
            toggle.group = group;
            toggle.node = node;
        }
    }
}
