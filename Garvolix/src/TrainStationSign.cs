/*
 * A departure sign for a train. It spreads a city name over per-letter labels and shows the
 * remaining time as six digit labels, hh mm ss. Each Tick also refreshes the gem cost of a
 * speed-up.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class TrainStationSign : BaseUIElement
{
	[SerializeField] private List<Text> cityName;
	[SerializeField] private List<Text> time;

	[SerializeField] private Text speedUpCost;

	private int remaining;

	public void Init(string name, int cost, long time)
	{
		speedUpCost.text = NanoText.ToThousandsString(cost);
		for (int i = 0; i < cityName.Count; i++)
		{
			// Labels past the end of the name are blanked, and letters past the label count are
			// not shown.
			if (i >= name.Length)
			{
				cityName[i].text = string.Empty;
			}
			else
			{
				cityName[i].text = name[i].ToString();
			}
		}
	}

	public void Tick(long remainingTime)
	{
		speedUpCost.text = NanoText.ToThousandsString(Parameters.Instance.GetSpeedupGemsCostForDuration(remainingTime));
		remaining = (int) remainingTime;
		
		// Splits seconds into hours, minutes and seconds. For example, 3725 gives 5 seconds, then
		// 62 minutes, which becomes 2 minutes and 1 hour, shown as 01 02 05.
		var seconds = remaining % 60;
		remaining = (remaining - seconds) / 60;
		var minutes = remaining % 60;
		var hours = (remaining - minutes) / 60;

		var hString = hours.ToString();
		var mString = minutes.ToString();
		var sString = seconds.ToString();

		// Single-digit values get a leading "0" in the tens label.
		if (hString.Length > 1)
		{
			time[0].text = hString[0].ToString();
			time[1].text = hString[1].ToString();
		}
		else if (hString.Length > 0)
		{
			time[0].text = "0";
			time[1].text = hString[0].ToString();
		}

		if (mString.Length > 1)
		{
			time[2].text = mString[0].ToString();
			time[3].text = mString[1].ToString();
		}
		else if (mString.Length > 0)
		{
			time[2].text = "0";
			time[3].text = mString[0].ToString();
		}

		if (sString.Length > 1)
		{
			time[4].text = sString[0].ToString();
			time[5].text = sString[1].ToString();
		}
		else if (sString.Length > 0)
		{
			time[4].text = "0";
			time[5].text = sString[0].ToString();
		}
	}
}
