/*
 * Interface for avatar menu cells: Setup takes an AvatarMenu and cell index, RefreshCell updates
 * the cell with a reloadThumb flag.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public interface AvatarCellController
{
    void Setup(AvatarMenu target, int cellIndex);
    void RefreshCell(bool reloadThumb);
}
