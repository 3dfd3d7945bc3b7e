/*
 * Base controller for city buildings. A tap opens the menu linked from the mesh's OnTapMenu and
 * passes this controller as the target when that menu is a BuildingMenu. When construction ends,
 * the construction's ended animation plays.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class CityBuildingController : BuildingController
{
    public new CityBuildingState State
    {
        get
        {
            return (CityBuildingState)state;
        }
        set
        {
            state = value;
        }
    }

    protected override void HandleTap()
    {
        // A tap does nothing unless the mesh has a tap menu that can create a linked copy.
        if (MeshInfo.OnTapMenu != null && MeshInfo.OnTapMenu is ILinkedMenu)
        {
            BaseMenu baseMenu = ((ILinkedMenu)MeshInfo.OnTapMenu).CreateLinked() as BaseMenu;
            BuildingMenu buildingMenu = baseMenu as BuildingMenu;
            if (buildingMenu != null)
            {
                buildingMenu.Target = this;
            }
            MenuManager.Instance.ShowMenu(baseMenu);
        }
    }

    public override void ConstructionHasEnded()
    {
        base.ConstructionHasEnded();
        ShowUpgradingAnimation(State.Construction.EndedAnimation);
    }
}
