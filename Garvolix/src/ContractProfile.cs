
/// <summary>
/// Profile of a contract.
/// </summary>
public class ContractProfile : Profile
{
	public ContractProfile() : base() {}

	/// <summary>
	/// Gets the duration.
	/// </summary>
	/// <value>The duration.</value>
	public int Duration { get; private set; }
	/// <summary>
	/// Gets the cost.
	/// </summary>
	/// <value>The cost.</value>
	public DirectCostGenerator Cost { get; private set; }
	/// <summary>
	/// Gets the reward.
	/// </summary>
	/// <value>The reward.</value>
	public ContractRewardGenerator Reward { get; private set; }
    /// <summary>
	/// Gets the path to the sound file.
	/// </summary>
	public string SoundFile { get; private set; }
    /// <summary>
	/// Gets the description of the contract, optional.
	/// </summary>
    public string Description { get; private set; } 

	/// <summary>
	/// Extracts profile data from coder, where coder should contain dictionary with 'string' keys and appropriate values.
	/// </summary>
	/// <param name="coder">IDecoder object to extract the data from.</param>
	/// <returns>True if all the data was successfully extracted, false otherwise.</returns>
	public override bool Decode(IDecoder coder)
	{
		int duration;
		coder.Get("duration", out duration, 0);
		Duration = duration;

		ResourceInfo cost = null;
		coder.Get<ResourceInfo>("cost", ref cost);
		// Generators are always created, even from a null ResourceInfo, so Cost and Reward are
		// never null after decoding.
		Cost = new DirectCostGenerator(cost);

		ResourceInfo reward = null;
		coder.Get<ResourceInfo>("reward", ref reward);
		Reward = new ContractRewardGenerator(reward);
        
		string sound;
		coder.Get("sound", out sound, string.Empty);
		SoundFile = sound;

		string description;
		coder.Get("description", out description, string.Empty);
		Description = description;

		return base.Decode(coder);
	}
}
