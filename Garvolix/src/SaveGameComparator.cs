/*
 * Checks that a locally written save game matches the copy the server returns for the same id.
 * SaveGameCheckpoint writes the current GameState under a fresh GUID and asks the server for that
 * GUID, and ProcessSaveGameResponse then compares the two JSON strings. Compare parses both
 * strings, passes them through Utility.SortJSON and walks them recursively. Object fields named
 * "CLASS" are dropped before object nodes are compared.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using ELVIVEX;
using NanoUtils;

public class SaveGameComparator
{
    private static NanoLog logger = NanoLog.CreateLogger("SGComparator", Color.magenta, true);

    public SaveGameComparator()
    {
    }

	public static void SaveGameCheckpoint()
	{
		string uuid = System.Guid.NewGuid().ToString();
		// The local save must exist before the request, because the callback reads it back by the
		// same GUID.
		SaveGameController.SaveLocalSaveGame(GameState.Instance, uuid);

		GameBridge.Instance.GetSaveGame(uuid, ProcessSaveGameResponse);
	}

	private static void ProcessSaveGameResponse(Response response)
	{
		if (response.Status == ResponseStatus.Ok)
		{
			// The id is read from the response data rather than captured, so one static callback
			// serves every checkpoint.
			string uuid = (string)response.Data["uuid"];
			string serverSaveGameString = (string)response.Data["savegame"];
			string localSaveGameString = SaveGameController.GetLocalSaveGameString(uuid);

			if (!Compare(serverSaveGameString, localSaveGameString))
			{
				logger.E("Savegames different!");
			}

			// The local copy is deleted whether or not the two saves matched, but only for an Ok
			// response.
			SaveGameController.DeleteSave(uuid);
		}
	}

    public static bool Compare(string first, string second)
    {
        var firstJson = new JSONObject(first, int.MaxValue, false, false);
        var secondJson = new JSONObject(second, int.MaxValue, false, false);
        Utility.SortJSON(firstJson);
        Utility.SortJSON(secondJson);

        return Compare(firstJson, secondJson);
    }

    private static bool Compare(JSONObject first, JSONObject second)
    {
        // A type mismatch fails at once; for example, the number 1 and the string "1" are unequal.
        if (first.type != second.type)
        {
            return false;
        }

        switch (first.type)
        {
            case JSONObject.Type.ARRAY:
                if (first.Count != second.Count)
                {
                    return false;
                }

                for (int i = 0; i < first.Count; i++)
                {
                    if (!Compare(first[i], second[i]))
                    {
                        return false;
                    }
                }

                break;

            case JSONObject.Type.OBJECT:
                // Both objects are modified in place; they are the freshly parsed trees built in
                // the public Compare.
                first.RemoveField("CLASS");
                second.RemoveField("CLASS");

                if (first.Count != second.Count)
                {
                    AnalyzeDictKeys(first, second);
                    return false;
                }

                for (int i = 0; i < first.Count; i++)
                {
                    // Keys are compared by position, so both objects need the same key order after
                    // SortJSON.
                    if (first.keys[i] != second.keys[i])
                    {
                        AnalyzeDictKeys(first, second);
                        return false;
                    }

                    if (!Compare(first[i], second[i]))
                    {
                        return false;
                    }
                }

                break;

            case JSONObject.Type.BOOL:
                if (first.b != second.b)
                {
                    return false;
                }
                break;

            case JSONObject.Type.STRING:
                if (first.str != second.str)
                {
                    return false;
                }
                break;

            case JSONObject.Type.NUMBER:
                if (first.n != second.n)
                {
                    return false;
                }
                break;

            // Two NULL nodes, or two nodes of any type not listed, count as equal.
            case JSONObject.Type.NULL:
                break;

            default:
                break;
        }

        return true;
    }

    /// <summary>
    /// For first {a,b} and second {b,c}, c hits the missing-in-first branch, and the set ends
    /// holding only a, which is missing in second.
    /// </summary>
    static void AnalyzeDictKeys(JSONObject first, JSONObject second)
    {
        HashSet<string> keys = new HashSet<string>();

        // Collect first keys
        foreach (var key in first.keys)
        {
            keys.Add(key);
        }

        // Kickout second ones
        foreach (var key in second.keys)
        {
            if (!keys.Contains(key))
            {
                // Key missing in first
            }

            keys.Remove(key);
        }

        // Missing ones are missing in second
        foreach (var key in keys)
        {
            // Key missing in second
        }
    }
}
