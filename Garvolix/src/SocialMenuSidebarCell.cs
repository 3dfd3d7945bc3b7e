using UnityEngine;

/// <summary>
/// Category cell entry for Social Menu's side menu.
/// </summary>
public class SocialMenuSidebarCell : MenuSidebarCell {
    #region Inspectors

    /// <summary>
    /// Type of category that is used to identify the social tab behind it. Unique type in the tab context.
    /// </summary>
    [SerializeField] public SocialMenu.SocialMenuCategory Category;

    /// <summary>
    /// List of objects to hide when this category is chosen as the active one.
    /// </summary>
    [SerializeField] private GameObject[] hiddenObjects;

    /// <summary>
    /// List of objects to show even when this category is chosen as the active one. (Used for a constant background tint.)
    /// </summary>
    [SerializeField] private GameObject[] shownObjects;

    /// <summary>
    /// The title of the tab menu for this category.
    /// </summary>
    [SerializeField] public string MenuTitle;

    /// <summary>
    /// The primary resource icon for this category.
    /// </summary>
    [SerializeField] public Sprite PrimaryResourceIcon;

    /// <summary>
    /// The basic cell that gets cloned for each entry.
    /// </summary>
    [SerializeField] public SocialMenuCell TemplateCell;

    /// <summary>
    /// The basic cell that gets cloned for each player entry ("bottom" player cell is separate).
    /// </summary>
    [SerializeField] public SocialMenuCell TemplatePlayerCell;

    /// <summary>
    /// The player cell that is positioned at the bottom of the menu and tracks the user that owns the city being visited.
    /// </summary>
    [SerializeField] public SocialMenuCell BottomPlayerCell;

    #endregion

    /// <summary>
    /// Handles duplicate settings of the cell once it has been copied from the Sidebar.
    /// </summary>
    /// <param name="category">The category that will be assigned to this cell</param>
    public void InitWithType(SocialMenu.SocialMenuCategory category) {
        // Only the category is copied; the object lists and templates keep whatever the cell
        // already had.
        this.Category = category;
    }
    /// <summary>
    /// Changes the interior styling once this category gets toggled active/inactive.
    /// </summary>
    /// <param name="_isOn">Set to <c>true</c> if this category is selected.</param>
    public void Activate(bool _isOn) {
        // Hidden and shown objects are always toggled in opposite states, so each object should
        // sit in only one of the two lists.
        for (int i = 0; i < this.hiddenObjects.Length; ++i)
            this.hiddenObjects[i].SetActive(!_isOn);
        for (int i = 0; i < this.shownObjects.Length; ++i)
            this.shownObjects[i].SetActive(_isOn);
    }
}
