/// <summary>
/// Wraps a residential cost in a generator when cost decodes. Otherwise Cost stays null, and the
/// base Profile result is returned.
/// </summary>
public class ResidentialCostProfile : Profile
{

    public DirectCostGenerator Cost;

    public override bool Decode(IDecoder coder)
    {
       ResourceInfo costInfo = null;
       if(coder.Get("cost", ref costInfo)){
          Cost = new DirectCostGenerator(costInfo);
       }

       return base.Decode(coder);
    }
}
