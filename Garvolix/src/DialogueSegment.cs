/*
 * Holds one line of dialogue (speaker id, animation name, side, text and loop flag), filled by
 * Decode from keyed values with a default for each missing key; ToString formats the text and
 * speaker through NanoText.
 */
using UnityEngine;
using NanoUtils;

/*
 *	<summary>
 *	Used to designate the layout for a Dialogue object
 *	</summary>
 */
public class DialogueSegment : IDecodable {

	public enum CharacterPosition
	{
		Left,
		Right
	}

	public int CharacterID { get; private set; }
	public string Animation { get; private set; }
	public CharacterPosition Position { get; private set; }
	public string Speak { get; private set; }
	public bool LoopAnimation { get; private set; }


	public DialogueSegment () {

	}

	public bool Decode(IDecoder coder) {
		int val;
		coder.Get("character", out val, 70000); CharacterID = val;

		string str;
		coder.Get("animation", out str, string.Empty); Animation = str;

		// Only the exact string "L" gives Left; any other value, such as "R" or "left", gives
		// Right.
		coder.Get("position", out str, "L"); Position = (CharacterPosition)(str == "L" ? 0 : 1);

		coder.Get("speak", out str, "Hello there!"); Speak = str;

		bool loop;
		coder.Get("loopAnimation", out loop, false); LoopAnimation = loop;

		return true;
	}

	public override string ToString ()
	{
		return NanoText.DialogueFormat(Speak, CharacterID);
	}
}
