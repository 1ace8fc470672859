/*
 * Shows a StaticContentNode's picture in a popup that fades between nodes. Setting node while the
 * popup is shown fades the current picture out, and the fade-out completion either calls Change
 * for the new node or hides the object when node is null. Change sizes, aligns and fills the popup
 * from the node, then fades it in; popupAlpha applies one alpha to the background, close button
 * and picture. Start must find the child objects before Change can run.
 */
using System;
using System.IO;
using UnityEngine;
using UnityEngine.UI;
using Model;

public class PopupContainer : MonoBehaviour {

    private StaticContentNode _node;
    public StaticContentNode node {
        get { return _node; }
        // While a fade-out is running only the node is swapped, since its completion reads _node
        // and shows the latest one. When inactive, the object is activated and shown at once,
        // unless Start has not run yet, in which case Start shows it.
        set {
            if (_node == value)
                return;
            _node = value;
            if (isActiveAndEnabled) {
                if (!LeanTween.isTweening(fadeOutId)) {
                    if (LeanTween.isTweening(fadeInId))
                        LeanTween.cancel(fadeInId);
                    FadeOut();
                }
            } else {
                gameObject.SetActive(true);
                if (popupTransform != null)
                    Change();
            }
        }
    }

    private int fadeOutId;
    private int fadeInId;
    private RectTransform popupTransform;
    private Image popupBg;
    private Button closeBtn;
    private Image closeBtnBg;
    private RawImage content;
    private RectTransform contentTransform;

    /// <summary>
    /// Starts at -1 so the first set to 0 in Start is not skipped by the equality check and does
    /// reach the images.
    /// </summary>
    private float _popupAlpha = -1;
    private void FadeOut() {
        fadeOutId = LeanTween.value(gameObject, OnFadeUpdate, _popupAlpha, 0, 0.25f)
            .setOnComplete(OnFadeOutComplete).setUseEstimatedTime(true).id;
    }

    private void FadeIn() {
        fadeInId = LeanTween.value(gameObject, OnFadeUpdate, _popupAlpha, 1, 0.25f).setUseEstimatedTime(true).id;
    }

    private void OnFadeOutComplete() {
        if (_node != null) {
            Change();
        } else {
            gameObject.SetActive(false);
        }
    }

    private float popupAlpha {
        get { return _popupAlpha; }
        set {
            if (_popupAlpha == value)
                return;
            _popupAlpha = value;
            var color = new Color(1, 1, 1, value);
            content.color = closeBtnBg.color = popupBg.color = color;
        }
    }

    void Start() {
        popupTransform = transform.FindChild("Popup") as RectTransform;
        popupBg = popupTransform.GetComponent<Image>();
        closeBtn = popupTransform.FindChild("Close").GetComponent<Button>();
        closeBtnBg = closeBtn.GetComponent<Image>();
        contentTransform = popupTransform.FindChild("Content") as RectTransform;
        content = contentTransform.GetComponent<RawImage>();
        closeBtn.onClick.AddListener(OnCloseClick);

        popupAlpha = 0;
        if (_node != null)
            Change();
    }

    public void OnFadeUpdate(float value) {
        popupAlpha = value;
    }

    /// <summary>
    /// Needs a shown node that has a parent.
    /// </summary>
    private void OnCloseClick() {
        _node.parent.selectedChild = null;
    }

    void Change() {
        if (_node.isExclusive) {
            if (!closeBtn.gameObject.activeSelf)
                closeBtn.gameObject.SetActive(true);
        } else {
            if (closeBtn.gameObject.activeSelf)
                closeBtn.gameObject.SetActive(false);
        }
        content.texture = (_node.texture ?? LoadNodeTexture());
        float width = content.texture.width;
        float height = content.texture.height;
        var selfTransform = transform as RectTransform;
        var parentTransform = transform.parent as RectTransform;
        // Available space is the parent's size less this rect's insets; e.g. parent 800x600 with
        // offsetMin (10, 10) and offsetMax (-10, -10) gives 780x580.
        var maxSize = parentTransform.sizeDelta - selfTransform.offsetMin + selfTransform.offsetMax;
    
        // Pictures too large are scaled down keeping their aspect; e.g. 1000x500 into 800x600:
        // 800/600 is below 2, so width becomes 800 and height 400. Smaller pictures keep their
        // size.
        if (width > maxSize.x || height > maxSize.y) {
            if (maxSize.x / maxSize.y > width / height) {
                width *= maxSize.y / height;
                height = maxSize.y;
            } else {
                height *= maxSize.x / width;
                width = maxSize.x;
            }
        }

        // Alignment letters are matched anywhere in the lowercased string, l before r and t before
        // b; e.g. rb puts the popup at bottom right, and no letter centers it.
        var align = _node.align.ToLower();
        float x = 0.5f;
        float y = 0.5f;
        if (align.IndexOf("l") != -1) {
            x = 0f;
        } else if (align.IndexOf("r") != -1) {
            x = 1f;
        }
        if (align.IndexOf("t") != -1) {
            y = 1f;
        } else if (align.IndexOf("b") != -1) {
            y = 0f;
        }
        popupTransform.pivot = popupTransform.anchorMin = popupTransform.anchorMax = new Vector2(x, y);
        popupTransform.sizeDelta = new Vector2(width, height);

        FadeIn();
    }

    /// <summary>
    /// The texture is cached on the node, so later showings skip the file read; the 1x1 Texture2D
    /// is resized by LoadImage. A missing file throws a UnityException.
    /// </summary>
    private Texture2D LoadNodeTexture() {
        var picPath = Path.Combine(Model.Main.mainPath, "Pics/" + _node.src);
        if (File.Exists(picPath)) {
            _node.texture = new Texture2D(1, 1);
            _node.texture.LoadImage(File.ReadAllBytes(picPath));
            content.texture = _node.texture;
            return _node.texture;
        }
        throw new UnityException("No pic file: " + picPath);
    }

}
