// Stand-in for JSONTemplates of JSONObject v1.4 (global namespace): FromVector2, which writes only
// the components that are not zero.
using UnityEngine;

public static class JSONTemplates
{
	public static JSONObject FromVector2(Vector2 v)
	{
		JSONObject vdata = JSONObject.obj;
		if (v.x != 0) vdata.AddField("x", v.x);
		if (v.y != 0) vdata.AddField("y", v.y);
		return vdata;
	}
}
