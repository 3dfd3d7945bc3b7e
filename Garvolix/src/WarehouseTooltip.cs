/*
 * Fills a contract tooltip with the contract's name, its verbose duration and the city's stored
 * amount of its first reward collectible. An unknown contract id leaves the texts unchanged.
 */
using UnityEngine;
using UnityEngine.UI;

public class WarehouseTooltip : BaseTooltip<WarehouseTooltipTarget>
{
	[SerializeField] private Text title;
	[SerializeField] private Text duration;
	[SerializeField] private Text amountStored;

	protected override void Init(WarehouseTooltipTarget target)
	{
		ContractProfile profile = GameProfile.Instance.GetProfile<ContractProfile>(target.ContractId);
		if (profile != null)
		{
			title.text = profile.Name;
			duration.text = NanoTime.TimeToVerboseString(profile.Duration, true);
			amountStored.text = NanoText.ToThousandsString(GameState.Instance.CityState.GetCollectibleAmount(profile.Reward.GetFirstCollectible()));
		}
	}
}
