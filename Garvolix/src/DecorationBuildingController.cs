/// <summary>
/// Adds nothing to ZoningBuildingController, so decorations use its behaviour unchanged.
/// </summary>
public class DecorationBuildingController : ZoningBuildingController
{
}
