/*
 * Decodes a dialogue as an ordered list of DialogueSegment entries, one per element of "dialogue",
 * before decoding the base profile data.
 */
using System.Collections.Generic;

public class DialogueProfile : Profile
{
    /// <summary>
    /// The dictionary key to an empty string.
    /// </summary>
    public static readonly int EMPTY_DIALOGUE = 71999;

    public DialogueProfile() : base() { }
	
	public List<DialogueSegment> Dialogue{get; private set;} 

	public override bool Decode(IDecoder coder)
	{
		// Rebuilt on each Decode; with no "dialogue" entry it stays empty rather than null.
		Dialogue = new List<DialogueSegment> ();
		IDecoder dialogue;
		if (coder.Get("dialogue", out dialogue))
		{
			for (int i = 0; i < dialogue.Count; i++)
			{
				var segment = new DialogueSegment();
				dialogue.Get<DialogueSegment>(i, ref segment);

				Dialogue.Add(segment);
			}
		}

        return base.Decode(coder);
    }

}
