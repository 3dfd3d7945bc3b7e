// Stand-in for the Adjust SDK (com.adjust.sdk): off a device the SDK has no attribution and no
// device id, so both getters answer null.
namespace com.adjust.sdk
{
	public class AdjustAttribution
	{
		public string campaign { get; set; }
		public string adgroup { get; set; }
		public string creative { get; set; }
		public string network { get; set; }
	}

	public class Adjust
	{
		public static AdjustAttribution getAttribution()
		{
			return null;
		}

		public static string getAdid()
		{
			return null;
		}
	}
}
