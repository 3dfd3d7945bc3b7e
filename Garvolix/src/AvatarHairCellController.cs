/*
 * Handles one hair style cell in the avatar menu. Setup binds it to the hair profile at its index.
 * RefreshCell syncs the highlight with the avatar and can re-render the thumbnail. A click applies
 * the style and reports the index.
 */
using UnityEngine;
using UnityEngine.UI;

public class AvatarHairCellController : MonoBehaviour, AvatarCellController
{
    public GameObject NormalBg;
    public GameObject SelectedBg;
    public RawImage ThumbImage;

    private AvatarMenu avatarMenu;
    private int index;

    private SkinProfile hair;
    private RenderTexture thumbTexture;

    public void Setup(AvatarMenu target, int cellIndex)
    {
        avatarMenu = target;
        index = cellIndex;
        hair = target.GetHairProfiles()[cellIndex];
        RefreshCell(true);
    }

    public void RefreshCell(bool reloadThumb)
    {
        // Highlighted when the avatar currently has this hair skin.
        SetSelected(avatarMenu.avatar.HasSkin(hair));

        if (reloadThumb)
        {
            RectTransform rect = (RectTransform)ThumbImage.transform;
            // The thumbnail texture is passed by ref so the menu can create or replace it before
            // it is assigned to the RawImage.
            avatarMenu.GenerateHairThumb(rect.rect.size, hair, ref thumbTexture);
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
        // Setting the skin is skipped when the avatar already wears it, but the menu is notified
        // on every click.
        if (!avatarMenu.avatar.HasSkin(hair)) avatarMenu.avatar.SetSkin(hair);
        avatarMenu.OnAppearanceCellClicked(index);
    }
}
