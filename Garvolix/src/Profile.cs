/*
 * Root of the profile types: it reads the numeric id and display name shared by every profile, is
 * called from each subclass Decode, and formats both for logs.
 */
using UnityEngine;

public class Profile : IDecodable
{
	public Profile() {

    }

    public int ProfileId { get; protected set; }
    public virtual string Name { get; protected set; }

    public virtual bool Decode(IDecoder coder)
    {
        bool success = true;
        int val;
        // A missing profileId makes Decode return false, but the name is still read.
        if (coder.Get("profileId", out val, 0))
        {
            ProfileId = val;
        }
        else
        {
            success = false;
        }

		string _name;
		// Name defaults to the runtime type name, for example "RoadProfile".
		coder.Get("name", out _name, this.GetType().ToString());
		Name = _name;

		return success;
    }

    public override string ToString()
    {
        // Gives, for example, "[20000] RoadProfile".
        return string.Format("[{0}] {1}", ProfileId, Name);
    }


    protected static NanoLog logger = NanoLog.CreateLogger("Profile", new Color(1.0f, 0.59f, 0.29f), true);
}
