/*
 * Shows a row of toggles for the exclusive children of the node it is given, plus a Back button
 * that fades in and out. Assigning node clears the old toggles and builds new ones, and Back
 * clears the selection on that node's parent. Start loads the prefab and finds the components the
 * node setter uses, so it must run first.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;

public class Submenu : MonoBehaviour
{
    private Model.Node _node;
    private HorizontalLayoutGroup layoutGroup;
    private ToggleGroup toggleGroup;
    private GameObject togglePrefab;

    public Submenu() { }

    public Model.Node node
    {
        set
        {
            if (_node == value) { return; }
            _node = value;
            foreach (Transform tr in transform)
            {
                // Every child except Back is removed. Destroy is deferred to the end of the frame,
                // so the old toggles remain until then.
                if (tr.name != "Back") { Destroy(tr.gameObject); }
            }

            if (value != null && value.hasExclusiveChilds)
            {
                MenuToggle toggle;
                int i = 0;
                foreach (var node in value.exclusiveChilds)
                {
                    toggle = Instantiate(togglePrefab).GetComponent<MenuToggle>();
                    toggle.label = node.label;
                    toggle.transform.SetParent(transform);
                    toggle.transform.localScale = Vector3.one;
                    toggle.group = toggleGroup;
                    toggle.node = node;
                    i++;
                }
                // Right padding shrinks as toggles are added but never goes below 200. Three
                // toggles give 1230 - 390 - 80 = 760; seven give 80, which becomes 200.
                layoutGroup.padding.right = Mathf.Max(200, 1230 - 130 * i - 40 * (i - 1));
            }
        }
    }

    private bool _isBackVisible;
    public bool isBackVisible
    {
        get { return _isBackVisible; }
        set
        {
            if (_isBackVisible == value) { return; }
            _isBackVisible = value;
            StartCoroutine(Fade(0.25f, value ? 1 : 0));
        }
    }

    private Image backImage;

    private IEnumerator Fade(float duration, float alpha)
    {
        if (!backImage.isActiveAndEnabled) { backImage.gameObject.SetActive(true); }  

        var color = backImage.color;
        if (color.a < alpha)
        {
            // Alpha steps by deltaTime/duration each frame, so a full 0.25 s fade at 60 fps takes
            // about 15 frames. The lines after the loop snap alpha to the exact target and hide
            // the object at 0.
            while (color.a < alpha)
            {
                color.a += Time.deltaTime / duration;
                backImage.color = color;
                yield return null;
            }
        } else
        {
            while (color.a > alpha)
            {
                color.a -= Time.deltaTime / duration;
                backImage.color = color;
                yield return null;
            }
        }
        color.a = alpha;
        backImage.color = color;
        if(alpha == 0f) { backImage.gameObject.SetActive(false); }
    }

    void Start()
    {
        layoutGroup = GetComponent<HorizontalLayoutGroup>();
        toggleGroup = GetComponent<ToggleGroup>();
        togglePrefab = Resources.Load("Prefabs" + System.IO.Path.AltDirectorySeparatorChar + "gui" + System.IO.Path.AltDirectorySeparatorChar + "drawer" + System.IO.Path.AltDirectorySeparatorChar + "SubmenuToggle") as GameObject;

        var back = transform.FindChild("Back");
        backImage = back.GetComponent<Image>();
        var color = backImage.color;
        color.a = 0f;
        backImage.color = color;
        backImage.gameObject.SetActive(false);
        // The backing field is set directly, so Back starts hidden with no fade.
        _isBackVisible = false;

        back.GetComponent<Button>().onClick.AddListener(OnBackClick);
    }

    void OnBackClick()
    {
        // Clears the selection on the parent of the node this submenu shows.
        _node.parent.selectedChild = null;
    }
}
