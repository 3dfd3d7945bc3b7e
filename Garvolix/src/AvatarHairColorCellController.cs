/*
 * Handles one hair colour swatch. Setup paints it with the menu's colour at its index. The
 * swatch's own colour is the value applied to the avatar's "hair" part on click and compared with
 * it on refresh.
 */
using UnityEngine;
using UnityEngine.UI;

public class AvatarHairColorCellController : MonoBehaviour, AvatarCellController
{
    public GameObject selectedBg;
    public Image colorImage;

    private AvatarMenu avatarMenu;
    private int index;

    public void Setup(AvatarMenu target, int cellIndex)
    {
        avatarMenu = target;
        index = cellIndex;
        SetColor(target.GetHairColors()[cellIndex]);
        RefreshCell(true);
    }

    public void RefreshCell(bool reloadThumb)
    {
        // Selected when the avatar's "hair" part colour equals this swatch's colour under Color's
        // == operator. reloadThumb is ignored.
        SetSelected(avatarMenu.avatar.GetPartColor("hair") == GetColor());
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
        // The swatch colour is applied before the menu's hair-colour handler runs.
        avatarMenu.avatar.SetPartColor("hair", GetColor());
        avatarMenu.OnHairColorCellClicked(index);
    }
}
