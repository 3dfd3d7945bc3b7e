using UnityEngine;

public class RectFollowComponent : MonoBehaviour 
{
	public RectTransform FollowTransform;

	RectTransform myTransform;

	// Use this for initialization
	void Start () 
	{
		myTransform = GetComponent<RectTransform>();
	}
	
	// Update is called once per frame
	void Update () 
	{
		// Copies world position every frame; FollowTransform must be assigned, and only position
		// is followed.
		myTransform.position = FollowTransform.position;
	}
}
