/*
 * Handles one face (tan) option cell in the avatar menu. Setup binds it to the tan profile at its
 * index; RefreshCell syncs the highlight with the avatar and can re-render the thumbnail; a click
 * applies the tan and reports the index to the menu.
 */
using UnityEngine;
using UnityEngine.UI;

public class AvatarFaceCellController : MonoBehaviour, AvatarCellController
{
    public GameObject NormalBg;
    public GameObject SelectedBg;
    public RawImage ThumbImage;

    private AvatarMenu avatarMenu;
    private int index;

    private TanProfile skin;
    private RenderTexture thumbTexture;

    public void Setup(AvatarMenu target, int cellIndex)
    {
        avatarMenu = target;
        index = cellIndex;
        // The cell index selects from the menu's tan profile list, so indices must stay within
        // that list.
        skin = target.GetTanProfiles()[cellIndex];
        RefreshCell(true);
    }

    public void RefreshCell(bool reloadThumb)
    {
        // Selected state comes from whether the avatar currently has this tan, not from the click
        // history.
        SetSelected(avatarMenu.avatar.HasSkin(skin));

        if (reloadThumb)
        {
            RectTransform rect = (RectTransform)ThumbImage.transform;
            // The texture is passed by ref so the menu can create or replace it; the RawImage is
            // then pointed at the result.
            avatarMenu.GenerateFaceThumb(rect.rect.size, skin, ref thumbTexture);
            ThumbImage.texture = thumbTexture;
        }
    }

    public void SetSelected(bool selected)
    {
        NormalBg.SetActive(!selected);
        SelectedBg.SetActive(selected);
    }

    public void OnCellClicked()
    {
        // The tan is applied before the menu is notified, so the menu's handler sees the new
        // appearance.
        avatarMenu.avatar.SetTan(skin);
        avatarMenu.OnAppearanceCellClicked(index);
    }
}
