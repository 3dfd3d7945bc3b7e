/*
 * Inspector references for a lock ribbon's label, icon, lock and stars.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class ConstructionMenuLockRibbon : MonoBehaviour
{
	public Text Label;

	public Image Icon;

	public GameObject Lock;

	public List<GameObject> Stars;
}
