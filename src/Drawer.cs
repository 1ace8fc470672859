/*
 * Runs a sliding drawer for a menu hierarchy of up to four levels. The hamburger button switches
 * between collapsed and expanded heights, and hovering gives a small peek with a shadow fade; each
 * of these LeanTween tweens cancels the running one before it starts. Selection changes on the
 * model node chain pick a layout index, with listeners added one level at a time. The layoutIndex
 * setter records the current container offsets and the deltas to the target. Update then tweens an
 * amount from 0 to 1 that moves all four containers together, and it shows the back button of the
 * active submenu. Start finds every child these members use, so it must run before any setter.
 */
using UnityEngine;
using UnityEngine.UI;

public class Drawer : MonoBehaviour
{
    /// <summary>
    /// Y targets for the slide tween: EXPANDED_Y when open, COLAPSED_Y when closed, and HOVER_Y, 6
    /// more than closed, as a peek while the pointer is over the hamburger.
    /// </summary>
    private const float EXPANDED_Y = 168f;
    private const float COLAPSED_Y = 38f;
    private const float HOVER_Y = 44f;

    private RawImage shadow;
    private RectTransform rectTransform;

    private RectTransform menuContainer;
    private RectTransform submenuContainer;
    private RectTransform subSubmenuContainer;
    private RectTransform subSubSubmenuContainer;

    private Submenu submenu;
    private Submenu subSubmenu;
    private Submenu subSubSubmenu;

    /// <summary>
    /// Ids of the running slide, shadow and layout tweens; 0 is taken to mean no tween has been
    /// started yet.
    /// </summary>
    private int moveYId;
    private int shadowId;
    private int submenuId;

    /// <summary>
    /// Starts at the collapsed value, so a first request to collapse does nothing and starts no
    /// tween.
    /// </summary>
    private float _slideY = COLAPSED_Y;

    private bool _isShadowVisible;
    private bool isShadowVisible
    {
        get { return _isShadowVisible; }
        set
        {
            if (_isShadowVisible == value) { return; }
            _isShadowVisible = value;
            // Cancel any running fade so two tweens don't write alpha at once. The new fade starts
            // from the current alpha, so reversing mid-fade carries on from where it is.
            if (shadowId != 0 && LeanTween.isTweening(shadowId)) { LeanTween.cancel(shadowId); }
            shadowId = LeanTween.value(gameObject, new System.Action<float>(updateShadowAlpha), shadow.color.a, (_isShadowVisible ? 1f : 0f), 0.25f).setUseEstimatedTime(true).id;
        }
    }

    private bool _isExpanded;
    public bool isExpanded
    {
        get { return _isExpanded; }
        set
        {
            if (value == _isExpanded) { return; }
            _isExpanded = value;
            // Expanding shows the shadow and slides to EXPANDED_Y; collapsing hides it and returns
            // to COLAPSED_Y, which also undoes a hover peek.
            isShadowVisible = value;
            slideY = (_isExpanded ? EXPANDED_Y : COLAPSED_Y);
        }
    }

    /// <summary>
    /// Tween callback that feeds the layout blend amount into submenuExpandAmount.
    /// </summary>
    private void OnSubmenuExpandAmountChange(float value) { submenuExpandAmount = value; }

    private float _submenuExpandAmount;
    /// <summary>
    /// Blends all four containers between the offsets captured by layoutIndex (at 0) and the
    /// current Layout targets (at 1). For example, if the menu max y starts at 0 and the target is
    /// 30, the delta is 30 and 0.5 gives 15.
    /// </summary>
    private float submenuExpandAmount
    {
        get { return _submenuExpandAmount; }
        set
        {
            if (_submenuExpandAmount == value) { return; }
            _submenuExpandAmount = value;

            // Only y changes; the x of each offset is kept as read.
            menuContainer.offsetMax = new Vector2(menuContainer.offsetMax.x, menuMaxY + value * menuMaxDY); 
            menuContainer.offsetMin = new Vector2(menuContainer.offsetMin.x, menuMinY + value * menuMinDY);

            submenuContainer.offsetMax = new Vector2(submenuContainer.offsetMax.x, submenuMaxY + value * submenuMaxDY);
            submenuContainer.offsetMin = new Vector2(submenuContainer.offsetMin.x, submenuMinY + value * submenuMinDY);

            subSubmenuContainer.offsetMax = new Vector2(subSubmenuContainer.offsetMax.x, subSubmenuMaxY + value * subSubmenuMaxDY);
            subSubmenuContainer.offsetMin = new Vector2(subSubmenuContainer.offsetMin.x, subSubmenuMinY + value * subSubmenuMinDY);

            subSubSubmenuContainer.offsetMax = new Vector2(subSubSubmenuContainer.offsetMax.x, subSubSubmenuMaxY + value * subSubSubmenuMaxDY);
            subSubSubmenuContainer.offsetMin = new Vector2(subSubSubmenuContainer.offsetMin.x, subSubSubmenuMinY + value * subSubSubmenuMinDY);
        }
    }

    private float slideY
    {
        get { return _slideY; }
        set
        {
            if (_slideY == value) { return; }
            _slideY = value;
            if (moveYId != 0 && LeanTween.isTweening(moveYId)) { LeanTween.cancel(moveYId); }
            // Uses easeOutCubic over 0.25 s, with estimated time so the tween is not tied to
            // Time.timeScale.
            moveYId = LeanTween.moveY(rectTransform, _slideY, 0.25f).setEase(LeanTweenType.easeOutCubic).setUseEstimatedTime(true).id; 
        }
    }

    #region Layout
    /// <summary>
    /// Target container offsets for one drawer state, plus the submenu whose back button should
    /// show; null means none.
    /// </summary>
    private class Layout
    {
        public float menuMaxY;
        public float menuMinY;
        public float submenuMaxY;
        public float submenuMinY;
        public float subSubmenuMaxY;
        public float subSubmenuMinY;
        public float subSubSubmenuMaxY;
        public float subSubSubmenuMinY;
        public Submenu activeSubmenu;

        /// <summary>
        /// Arguments come in max-then-min pairs for each container, from the top menu down.
        /// </summary>
        public Layout(float menuMaxY, float menuMinY,
                      float submenuMaxY, float submenuMinY,
                      float subSubmenuMaxY, float subSubmenuMinY,
                      float subSubSubmenuMaxY, float subSubSubmenuMinY,
                      Submenu activeSubmenu)
        {
            this.menuMaxY = menuMaxY;
            this.menuMinY = menuMinY;
            this.submenuMaxY = submenuMaxY;
            this.submenuMinY = submenuMinY;
            this.subSubmenuMaxY = subSubmenuMaxY;
            this.subSubmenuMinY = subSubmenuMinY;
            this.subSubSubmenuMaxY = subSubSubmenuMaxY;
            this.subSubSubmenuMinY = subSubSubmenuMinY;
            this.activeSubmenu = activeSubmenu;
        }
    }

    private Layout currentLayout;

    /// <summary>
    /// Offsets captured when a layout is chosen; they are the 0 end of the blend.
    /// </summary>
    private float menuMinY;
    private float menuMaxY;
    private float submenuMinY;
    private float submenuMaxY;
    private float subSubmenuMinY;
    private float subSubmenuMaxY;
    private float subSubSubmenuMinY;
    private float subSubSubmenuMaxY;

    /// <summary>
    /// Target minus captured offset for each container; the 1 end of the blend is start plus delta.
    /// </summary>
    private float menuMinDY;
    private float menuMaxDY;
    private float submenuMinDY;
    private float submenuMaxDY;
    private float subSubmenuMinDY;
    private float subSubmenuMaxDY;
    private float subSubSubmenuMinDY;
    private float subSubSubmenuMaxDY;

    /// <summary>
    /// Indexed by layoutIndex, so valid values are 0 to 3; filled in Start.
    /// </summary>
    private Layout[] layouts;

    private int _layoutIndex;
    /// <summary>
    /// Write-only. _layoutIndex starts at 0, so assigning 0 before any other index does nothing.
    /// </summary>
    public int layoutIndex
    {
        set
        {
            if (_layoutIndex == value) { return; }
            _layoutIndex = value;
            currentLayout = layouts[value];

            // Offsets are read as they are now, possibly partway through a previous blend, so a
            // new layout starts from where the containers stand instead of jumping.
            menuMinY = menuContainer.offsetMin.y;
            menuMaxY = menuContainer.offsetMax.y;
            submenuMinY = submenuContainer.offsetMin.y;
            submenuMaxY = submenuContainer.offsetMax.y;
            subSubmenuMinY = subSubmenuContainer.offsetMin.y;
            subSubmenuMaxY = subSubmenuContainer.offsetMax.y;
            subSubSubmenuMinY = subSubSubmenuContainer.offsetMin.y;
            subSubSubmenuMaxY = subSubSubmenuContainer.offsetMax.y;

            menuMinDY = currentLayout.menuMinY - menuMinY;
            menuMaxDY = currentLayout.menuMaxY - menuMaxY;
            submenuMinDY = currentLayout.submenuMinY - submenuMinY;
            submenuMaxDY = currentLayout.submenuMaxY - submenuMaxY;
            subSubmenuMinDY = currentLayout.subSubmenuMinY - subSubmenuMinY;
            subSubmenuMaxDY = currentLayout.subSubmenuMaxY - subSubmenuMaxY;
            subSubSubmenuMinDY = currentLayout.subSubSubmenuMinY - subSubSubmenuMinY;
            subSubSubmenuMaxDY = currentLayout.subSubSubmenuMaxY - subSubSubmenuMaxY;

            // The blend starts in Update, so several assignments in one frame start a single tween
            // toward the last one.
            isLayoutInvalid = true;
        }
    }
    #endregion

    private void Start()
    {
        // Relies on children named Hamburger, Shadow and Container, with the four named containers
        // inside Container.
        var icon = transform.FindChild("Hamburger").GetComponent<Button>();
        icon.onClick.AddListener(OnHamburgerClick);

        shadow = transform.FindChild("Shadow").GetComponent<RawImage>();
        rectTransform = GetComponent<RectTransform>();

        var container = transform.FindChild("Container");
        menuContainer = (RectTransform)container.FindChild("MenuContainer");
        submenuContainer = (RectTransform)container.FindChild("SubmenuContainer");
        submenu = submenuContainer.GetComponent<Submenu>();
        subSubmenuContainer = (RectTransform)container.FindChild("SubSubmenuContainer");
        subSubmenu = subSubmenuContainer.GetComponent<Submenu>();
        subSubSubmenuContainer = (RectTransform)container.FindChild("SubSubSubmenuContainer");
        subSubSubmenu = subSubSubmenuContainer.GetComponent<Submenu>();

        // Layout 0 shows only the top menu. Each higher index moves the upper levels and brings
        // the next container in at max -30, min 0, while containers not yet reached sit at
        // -128/-98.
        layouts = new Layout[]
        {
            new Layout(0, 0, -128, -98, -128, -98, -128, -98, null),
            new Layout(30, 80, -30, 0, -128, -98, -128, -98, submenu),
            new Layout(80, 130, 30, 90, -30, 0, -128, -98, subSubmenu),
            new Layout(80, 130, 80, 130, 30, 90, -30, 0, subSubSubmenu)
        };

        // Listening starts at the main node only; deeper nodes are subscribed as they become
        // selected.
        Model.Main.instance.mainNode.selectedChildChange.AddListener(OnMainNodeChange);
    }

    private bool isLayoutInvalid;
    private void Update()
    {
        if (isLayoutInvalid)
        {
            isLayoutInvalid = false;
            // The blend always runs from 0 to 1. On its first frame, 0 differs from the 1 the last
            // blend ended at, so the captured start offsets are applied.
            if (LeanTween.isTweening(submenuId)) { LeanTween.cancel(submenuId); }
            submenuId = LeanTween.value(gameObject, new System.Action<float>(OnSubmenuExpandAmountChange), 0f, 1f, 0.25f).setUseEstimatedTime(true).setEase(LeanTweenType.easeOutCubic).id;

            // Hide the back button on the previous submenu before showing it on the new layout's
            // submenu.
            if(activeSubmenu != null) { activeSubmenu.isBackVisible = false; }
            activeSubmenu = currentLayout.activeSubmenu;
            if (activeSubmenu != null) { activeSubmenu.isBackVisible = true; }
        }
    }

    private Submenu activeSubmenu;
    private Model.Node selectedUseCase;
    private Model.Node selectedSubUsecase;
    private Model.Node selectedSubSubUsecase;

    /// <summary>
    /// The listener moves from the old use case to the new one, so only child changes of the
    /// current use case arrive.
    /// </summary>
    private void OnMainNodeChange(Model.Node parent, Model.Node selectedUsecase)
    {
        if (selectedUseCase != null) { selectedUseCase.selectedChildChange.RemoveListener(OnUseCaseChildChange); }
        selectedUseCase = selectedUsecase;
        if (selectedUseCase != null) { selectedUseCase.selectedChildChange.AddListener(OnUseCaseChildChange); }

        submenu.node = selectedUsecase;
        // Layout 1 opens the submenu only when the use case has exclusive children; otherwise, or
        // on deselection, layout 0 is used.
        layoutIndex = (selectedUsecase != null && selectedUseCase.hasExclusiveChilds) ? 1 : 0;
    }

    private void OnUseCaseChildChange(Model.Node useCase, Model.Node subUsecase)
    {
        if (selectedSubUsecase != null) { selectedSubUsecase.selectedChildChange.RemoveListener(OnSubUseCaseChildChange); }
        selectedSubUsecase = subUsecase;
        if (selectedSubUsecase != null) { selectedSubUsecase.selectedChildChange.AddListener(OnSubUseCaseChildChange); }

        subSubmenu.node = selectedSubUsecase;
        // One level deeper: layout 2 when the sub use case has exclusive children, else layout 1
        // with the submenu still shown.
        layoutIndex = (subUsecase != null && subUsecase.hasExclusiveChilds) ? 2 : 1;
    }

    private void OnSubUseCaseChildChange(Model.Node subUseCase, Model.Node subSubUsecase)
    {
        selectedSubSubUsecase = subSubUsecase;

        subSubSubmenu.node = selectedSubSubUsecase;
        // Deepest level: no listener is kept on the chosen node; layout 3 when it has exclusive
        // children, else layout 2.
        layoutIndex = (subSubUsecase != null && subSubUsecase.hasExclusiveChilds) ? 3 : 2;
    }

    void OnHamburgerClick() { isExpanded = !isExpanded; }

    public void OnHamburgerEnter()
    {
        // The peek works only while collapsed; when expanded, enter and exit leave position and
        // shadow alone.
        if (!_isExpanded)
        {
            isShadowVisible = true;
            slideY = HOVER_Y;
        }
    }

    public void OnHamburgerExit()
    {
        if (!_isExpanded)
        {
            isShadowVisible = false;
            slideY = COLAPSED_Y;
        }
    }

    private void updateShadowAlpha(float alpha)
    {
        // RGB is forced to white, so only alpha carries the fade.
        shadow.color = new Color(1.0f, 1.0f, 1.0f, alpha);
    }
}
