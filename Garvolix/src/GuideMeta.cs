using UnityEngine;

/// <summary>
/// Container class for the attributes that apply to guide sequences.
/// Normally does not need to be overriten.
/// </summary>
public class GuideMeta : IDecodable
{
	/// <summary>
	/// Disable everything in the scene.
	/// </summary>
	public bool BlockTouch;
	
	/// <summary>
	/// Disable Billboards.
	/// </summary>
	public bool BlockBillboards;
	
	/// <summary>
	/// Disable the HUD.
	/// </summary>
	public bool BlockHUD;
	
	/// <summary>
	/// This is a feature tutorial.
	/// </summary>
	public bool IsFeatureTutorial;
	
	/// <summary>
	/// This is a walkthrugh.
	/// </summary>
	public bool IsWalkthrough;
	
	/// <summary>
	/// Block the refreshing of the residentials during this quest.
	/// </summary>
	public bool BlockResidentialRefresh;
	
	/// <summary>
	/// End the the tutorial after the first level finish.
	/// </summary>
	public bool InstantFinish;
	
	/// <summary>
	/// Prevent space objects from block construction off road.
	/// </summary>
	public bool BlockOffRoadConstruction;
	
	/// <summary>
	/// Activate auto powering after this quest.
	/// </summary>
	public bool AutoPowering;
	
	/// <summary>
	/// Defualt constructor used by the Decoder.
	/// </summary>
	public GuideMeta()
	{
	}
	
	/// <summary>
	/// Populates itself with values from the specified decoder.
	/// </summary>
	/// <param name='coder'>
	/// The Decoder class.
	/// </param>
	public bool Decode(IDecoder coder)
	{
		// Every flag is off unless the data sets it.
		coder.Get("BlockTouch", out BlockTouch, false);
		coder.Get("BlockBillboards", out BlockBillboards, false);
		coder.Get("BlockHUD", out BlockHUD, false);
		coder.Get("IsWalkthrough", out IsWalkthrough, false);
		coder.Get("IsFeatureTutorial", out IsFeatureTutorial, false);
		coder.Get("BlockResidentialRefresh", out BlockResidentialRefresh, false);
		coder.Get("InstantFinish", out InstantFinish, false);
		coder.Get("BlockOffRoadConstruction", out BlockOffRoadConstruction, false);
		coder.Get("AutoPowering", out AutoPowering, false);
		return true;
	}
}
