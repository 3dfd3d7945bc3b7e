/// <summary>
/// Decodes a moodlet's description, effect, reward category and response text. A missing
/// description or response text ends decoding with false at once, before the base Profile fields
/// are read.
/// </summary>
public class MoodletProfile : Profile
{
    public string Description { get; private set; }
    public string ResponseText { get; private set; }
    public MoodletRequirement Effect { get; private set; }
    public int RewardCategory { get; private set; }


    public override bool Decode(IDecoder coder)
    {
        string description;
        if (coder.Get("description", out description, string.Empty))
        {
            Description = description;
        }
        else
        {
            return false;
        }

        IDecoder effectDecoder;
        if (coder.Get("effect", out effectDecoder))
        {
            string type;
            effectDecoder.Get("type", out type, string.Empty);
            // MoodletRequirement.Create picks the effect from its type string; a missing effect
            // leaves Effect null.
            Effect = MoodletRequirement.Create(type, effectDecoder);
        }

        int temp;
        coder.Get("rewardCategory", out temp, 0);
        RewardCategory = temp;

        string responseText;
        if (coder.Get("responseText", out responseText, string.Empty))
        {
            ResponseText = responseText;
        }
        else
        {
            return false;
        }

        // A null Effect returns false, and the && then skips base.Decode, leaving ProfileId and
        // Name unset.
        return Effect != null && base.Decode(coder);
    }
}
