/*
 * Handles one colour swatch for a face tan. Setup picks the tan profile at its index and paints
 * the swatch with its thumbnail colour. Selection mirrors whether the avatar has that tan, and a
 * click applies it and reports the index.
 */
using UnityEngine;
using UnityEngine.UI;

public class AvatarFaceColorCellController : MonoBehaviour, AvatarCellController
{
    public GameObject selectedBg;
    public Image colorImage;

    private AvatarMenu avatarMenu;
    private int index;

    private TanProfile skin;

    public void Setup(AvatarMenu target, int cellIndex)
    {
        avatarMenu = target;
        index = cellIndex;
        skin = target.GetTanProfiles()[cellIndex];
        SetColor(skin.ThumbColor);
        RefreshCell(true);
    }

    /// <summary>
    /// reloadThumb is ignored; there is no thumbnail, only the swatch colour.
    /// </summary>
    public void RefreshCell(bool reloadThumb)
    {
        SetSelected(avatarMenu.avatar.HasSkin(skin));
    }

    public void SetColor(Color color)
    {
        colorImage.color = color;
    }

    public Color GetColor()
    {
        return colorImage.color;
    }

    public void SetSelected(bool selected)
    {
        selectedBg.SetActive(selected);
    }

    public void OnCellClicked()
    {
        // Applies the tan first, then reports through the face-colour handler rather than the
        // appearance handler.
        avatarMenu.avatar.SetTan(skin);
        avatarMenu.OnFaceColorCellClicked(index);
    }
}
