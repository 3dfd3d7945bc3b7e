/// <summary>
/// Turns an order's optional cost and reward into generators. Each stays null when its key does not
/// decode, and only the base Profile result is returned.
/// </summary>
public class OrderProfile : Profile
{

    public DirectRewardGenerator Reward;
    public DirectCostGenerator Cost;

    public override bool Decode(IDecoder coder)
    {
       ResourceInfo costInfo = null;
       if(coder.Get("cost", ref costInfo)){
          Cost = new DirectCostGenerator(costInfo);
       }
       ResourceInfo rewardInfo = null;
       if(coder.Get("reward", ref rewardInfo)){
            Reward = new DirectRewardGenerator(rewardInfo);	   
        }
       return base.Decode(coder);
    }
}
