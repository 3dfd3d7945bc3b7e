using System;
using System.Text;

using UnityEngine;

/// <summary>
/// Text helpers that replace placeholders such as {cityName} and turn literal "\n" sequences into
/// real line breaks.
/// </summary>
public static class NanoText
{
    const string TWEET_COLOR_DEMAND = "#e98bff";
    const string TWEET_COLOR = "#00ffff";

    /// <summary>
    /// Formats the message and inserts the user's city name when needed.
    /// </summary>
    public static string Format(string message)
    {
        var builder = new StringBuilder();
        builder.Append(message);
        builder.Replace("{cityName}", GameState.Instance.CityState.CityName);
        builder.Replace("\\n", "\n");

        return builder.ToString();
    }

    /// Formats the message, inserts the user's city name, and inserts the name of the speaker when needed.
    public static string DialogueFormat(string message, int character)
    {
        var builder = new StringBuilder();
        builder.Append(message);
        builder.Replace("{cityName}", GameState.Instance.CityState.CityName);
        builder.Replace("{speaker}", GameProfile.Instance.NameForProfile(character));
        builder.Replace("\\n", "\n");

        return builder.ToString();
    }

    /// <summary>
    /// Formats the message, inserts the user's city name, and inserts the name of the building when needed.
    /// </summary>
    public static string TweetFormat(string message, bool isDemand, string nameOfProfile = "")
    {
        var builder = new StringBuilder();
        builder.Append(message);

        if (!string.IsNullOrEmpty(nameOfProfile))
        {
            // The name is wrapped in bold and coloured text, pink for demands and cyan otherwise.
            // With no name, {id} stays in the text.
            builder.Replace("{id}", string.Format("<b><color=" + (isDemand ? TWEET_COLOR_DEMAND : TWEET_COLOR) + ">{0}</color></b>", nameOfProfile));
        }

        builder.Replace("{cityName}", GameState.Instance.CityState.CityName);

        return builder.ToString();
    }

    /// <summary>
    /// Formats the quest text, inserting the values of the quest steps and their progress when needed.
    /// </summary>
    public static string QuestFormat(string message, Quests.QuestStep step, int progress)
    {
        // Text after "|" is plural-only. With an amount above 1 the bar is just dropped; otherwise
        // everything from the last bar onward is cut, e.g. "house|s" becomes "house".
        if (step.Amount > 1)
            message = message.Replace("|", string.Empty);
        else if (message.Contains("|"))
            message = message.Remove(message.LastIndexOf("|", StringComparison.Ordinal));

        var builder = new StringBuilder();
        builder.Append(message);

        if (step.ContainsParameter("profileId"))
            builder.Replace("{name}", GameProfile.Instance.NameForProfile(step.GetInt("profileId", 0)));

        // Runs after profileId, so once {name} has been replaced this step finds nothing left to
        // change.
        if (step.ContainsParameter("baseProfileId"))
            builder.Replace("{name}", GameProfile.Instance.NameForProfile(step.GetInt("baseProfileId", 0)));

        if (step.ContainsParameter("objectType"))
            builder.Replace("{type}", GameController.Instance.Strings.Get("ObjectType.Singular." + (LevelObjectProfile.ObjectType)step.GetInt("objectType", 0)));

        if (step.ContainsParameter("tag"))
            builder.Replace("{tag}", step.Get<string>("tag", string.Empty));

        if (step.ContainsParameter("buildingProfile"))
            builder.Replace("{building}", GameProfile.Instance.NameForProfile(step.GetInt("buildingProfile", 0)));

        if (step.ContainsParameter("level") && step.GetInt("level", 0) > 0)
            builder.Replace("{level}", step.GetInt("level", 0).ToString());

        // {type} may already have been replaced by the objectType step above.
        if (step.ContainsParameter("type"))
            builder.Replace("{type}", step.Get<string>("type"));

        if (step.ContainsParameter("reason"))
            builder.Replace("{reason}", step.Get<string>("reason"));

        // Progress is capped at the amount and shown in orange until complete, e.g. 5 of 3 shows
        // "3/3" and 1 of 3 shows an orange 1 followed by "/3".
        int min = Mathf.Min(progress, step.Amount);
        string progressText = string.Format(min == step.Amount ? "{0}/{1}" : "<color=#FF6F3D>{0}</color>/{1}", min, step.Amount);

        builder.Replace("{amount}", progressText);

        return builder.ToString();
    }

    /// <summary>
    /// Formats the demand from the celebrity with the name of the celebrity or the user's city when needed.
    /// </summary>
    public static string CelebrityFormat(string message, CelebrityProfile celebrity)
    {
        var builder = new StringBuilder();
        builder.Append(message);
        builder.Replace("{cityName}", GameState.Instance.CityState.CityName);
        builder.Replace("\\n", "\n");
        builder.Replace("{celebName}", celebrity.Name);

        return builder.ToString();
    }

    /// <summary>
    /// Returns a string representation of the number with commas
    /// </summary>
    /// <param name="number">Number.</param>
    public static string ToThousandsString(this int number)
    {
        return number.ToString("#,0");
    }
    /// <summary>
    /// Returns a string representation of the number with commas
    /// </summary>
    /// <param name="number">Number.</param>
    public static string ToThousandsString(this long number)
    {
        return number.ToString("#,0");
    }

    /// <summary>
    /// Returns a short string representation of the number with K and M
    /// </summary>
    /// <param name="number">Number.</param>
    public static string ToShortNumberString(this int number)
    {
        float n = number;
        var r = string.Empty;

        // Values below 10000 are shown in full, e.g. 9999 gives "9,999" and 12345 gives "12.35K".
        // The float conversion loses precision on very large values.
        if (n >= 1000000000)
        {
            // Nine zeros for billion
            n /= 1000000000;
            r = "B";
        }
        else if (n >= 1000000)
        {
            // Six zeroes for million
            n /= 1000000;
            r = "M";
        }
        else if (n >= 10000)
        {
            // Three zeroes for thousand
            n /= 1000;
            r = "K";
        }

        return n.ToString("#,0.##") + r;
    }

    /// <summary>
    /// Returns a short string representation of the number with K and M
    /// </summary>
    /// <param name="number">Number.</param>
    public static string ToShortNumberString(this long number)
    {
        float n = number;
        var r = string.Empty;

        if (n >= 1000000000)
        {
            // Nine zeros for billion
            n /= 1000000000;
            r = "B";
        }
        else if (n >= 1000000)
        {
            // Six zeroes for million
            n /= 1000000;
            r = "M";
        }
        else if (n >= 10000)
        {
            // Three zeroes for thousand
            n /= 1000;
            r = "K";
        }

        // The long version keeps one decimal where the int version keeps two.
        return n.ToString("#,0.#") + r;
    }
}
