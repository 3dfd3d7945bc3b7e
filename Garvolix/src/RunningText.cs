/*
 * Types out a rich-text string one character at a time. Setting text resets the cursor and calls
 * Reinitialize, which splits the string on spaces, moves each word's leading and trailing tags
 * into per-word open and close lists, and wraps lines by measuring the Text's preferred width.
 * Update advances a fractional counter and, for each whole character passed, rebuilds the display
 * with FormattedText. FormattedText replays the tags up to that character and closes any that are
 * still open. StopText shows everything at once.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Text;
using System.Collections.Generic;

[RequireComponent(typeof(Text))]
public class RunningText : MonoBehaviour
{
    public bool IsRunning { get; private set; }

    [SerializeField]
    [Range(1f, 100f)]
    private float speed = 1f;

    [SerializeField]
    private Text textComponent;

    private string fullText = string.Empty;
    private string strippedText = string.Empty;
    private List<string> words = new List<string>();
    /// <summary>
    /// Indexed like words: startTags[i] holds tag contents, without brackets, to open before word
    /// i, and endTags[i] holds those to close after it.
    /// </summary>
    private List<List<string>> startTags = new List<List<string>>();
    private List<List<string>> endTags = new List<List<string>>();
    public int Lines;

    private int currentPosition;
    private float counter;

    public string text
    {
        get { return fullText; }
        set
        {
            fullText = value;
            IsRunning = true;
            currentPosition = 0;
            counter = 0;
            Reinitialize();
        }
    }

    void Update()
    {
        if (IsRunning)
        {
            counter += Time.deltaTime * speed;
            // Several characters can be shown in one frame. With speed 10 and a 0.25 s frame,
            // counter goes from 0 to 2.5 and indexes 0, 1 and 2 are rendered.
            while (currentPosition < counter)
            {
                textComponent.text = FormattedText(currentPosition);
                currentPosition++;
                if (currentPosition >= strippedText.Length)
                {
                    IsRunning = false;
                    break;
                }
            }
        }

    }

    /// <summary>
    /// Reinitialize the text.
    /// </summary>
    private void Reinitialize()
    {
        //Reinitialize variables.
        StringBuilder builder = new StringBuilder();
        this.words.Clear();
        startTags.Clear();
        endTags.Clear();
        Lines = 1;

        //Calculate the preferred width and the one given.
        float width = textComponent.preferredWidth;
        // The Text component doubles as a measuring buffer. Each word is appended, and
        // preferredWidth is compared with this rect width to decide where to wrap.
        float widthGiven = textComponent.rectTransform.sizeDelta.x;

        //Reinitialize text component.
        textComponent.text = string.Empty;

        //Split full text to words and store.
        string[] words = fullText.Split(' ');
        this.words.AddRange(words);

        //Variables for start and end of tag.
        List<string> startTag = new List<string>();
        List<string> endTag = new List<string>();
        for (int i = 0; i < this.words.Count; i++)
        {
            //Check if this word contains a tag
            List<string> fix = new List<string>(),
                        fixEnd = new List<string>();

            //Add the start and end tag to the current word
            if (startTag.Count > 0)
            {
                fix.AddRange(startTag);
                startTag.Clear();
            }
            if (endTag.Count > 0)
            {
                fixEnd.AddRange(endTag);
                endTag.Clear();
            }

            string currentWord = this.words[i];
            string tagContent = null;
            bool isEndTag = false;

            // Peels off every leading tag. "<b><i>Hi" yields open tags b then i and leaves "Hi"; a
            // leading closing tag goes into this word's close list.
            while (currentWord.StartsWith("<") && currentWord.IndexOf('>') >= 0)
            {
                tagContent = currentWord.Substring(1, currentWord.IndexOf('>') - 1);
                if (tagContent.StartsWith("/"))
                {
                    tagContent = tagContent.Substring(1);
                    isEndTag = true;
                }
                string[] currents = currentWord.Split(new char[] { '>' }, 2);
                if (currents.Length > 1)
                {
                    currentWord = currents[1];
                }
                else
                {
                    currentWord = string.Empty;
                }
                if (tagContent != null)
                {
                    if (isEndTag)
                    {
                        fixEnd.Add(tagContent);
                    }
                    else
                    {
                        fix.Add(tagContent);
                    }
                }
                tagContent = null;
                isEndTag = false;
            }
            // Trailing tags are read right to left, so inserting each one at this fixed index
            // keeps text order: "hi</i></b>" gives the close list i, b.
            int endInsert = fixEnd.Count;
            while (currentWord.EndsWith(">") && currentWord.LastIndexOf('<') >= 0)
            {
                int tagStart = currentWord.LastIndexOf('<');
                tagContent = currentWord.Substring(tagStart + 1, currentWord.Length - tagStart - 2);
                if (tagContent.StartsWith("/"))
                {
                    tagContent = tagContent.Substring(1);
                    isEndTag = true;
                }
                if (tagStart >= 0)
                {
                    currentWord = currentWord.Substring(0, tagStart);
                }
                if (tagContent != null)
                {
                    if (isEndTag)
                    {
                        fixEnd.Insert(endInsert, tagContent);
                    }
                    else
                    {
                        startTag.Insert(0, tagContent);
                    }
                }
                tagContent = null;
                isEndTag = false;
            }

            textComponent.text += currentWord;
            width = textComponent.preferredWidth;
            // At the given width less a 5 px margin, any word after the first starts a new line.
            // It gets a newline prefix, Lines is incremented, and the measuring buffer restarts
            // from that word.
            if (width >= widthGiven - 5f) // subtracting 5px for just in case.
            {
                if (i > 0)
                {
                    currentWord = "\n" + currentWord;
                    Lines++;
                }
                textComponent.text = currentWord;
            }
            else
            {
                // Unwrapped words are joined by a space and wrapped words by their newline, which
                // is the same layout FormattedText counts indexes against.
                if (i > 0)
                    builder.Append(" ");
                textComponent.text += " ";
            }
            builder.Append(currentWord);
            //Store the stripped word, including any added line break
            this.words[i] = currentWord;

            //Store tags added
            startTags.Add(fix);
            endTags.Add(fixEnd);
        }

        strippedText = builder.ToString();
    }

    /// <summary>
    /// Outputs formatted text
    /// </summary>
    public string FormattedText(int toIndex)
    {
        //Using StringBuilder to save memory from garbage collector.
        StringBuilder front = new StringBuilder();
        StringBuilder strippedFront = new StringBuilder();
        List<string> currentTags = new List<string>();
        for (int i = 0; i < words.Count; i++)
        {
            List<string> starts = startTags[i];

            foreach (string tag in starts)
            {
                front.AppendFormat("<{0}>", tag);
                currentTags.Add(tag);
            }

            // Mirrors the separators in strippedText so indexes line up: a space goes before each
            // later word unless the word already starts with a newline.
            if (i > 0 && !words[i].StartsWith("\n"))
            {
                strippedFront.Append(" ");
                front.Append(" ");
            }
            strippedFront.Append(words[i]);
            if (strippedFront.Length - 1 >= toIndex)
            {
                // Cuts the word so output ends at toIndex inclusive. For words "Hello" and "world"
                // with toIndex 7, strippedFront has length 11, remainder = 5 - (10 - 7) = 2, and
                // the output is "Hello wo".
                int remainder = words[i].Length - (strippedFront.Length - 1 - toIndex);

                string cSub = words[i].Substring(0, remainder);

                front.Append(cSub);
                break;
            }

            front.Append(words[i]);

            List<string> ends = endTags[i];

            foreach (string tag in ends)
            {
                string val = tag;
                string existVal = tag;
                // A closing color tag must remove its full open entry, such as "color=#ff0000",
                // from currentTags, so the first open tag starting with "color" is looked up.
                if (val.StartsWith("color"))
                {
                    val = "color";

                    //Loop through the currentTags list to get the open color tag
                    foreach (string s in currentTags)
                    {
                        if (s.StartsWith("color"))
                        {
                            existVal = s;
                            break;
                        }
                    }
                }
                front.AppendFormat("</{0}>", tag);
                currentTags.Remove(existVal);
            }
        }

        // Tags left open by a cut word close innermost first. A color tag's value is dropped, so
        // "color=..." closes as "</color>".
        currentTags.Reverse();
        foreach (string currentTag in currentTags)
        {
            string val = currentTag;
            if (currentTag.StartsWith("color"))
                val = "color";

            front.AppendFormat("</{0}>", val);
        }

        return front.ToString();
    }

    public void StopText()
    {
        // fullText, with its tags, is never shorter than strippedText. This index therefore lies
        // past the last visible character, and every word and closing tag is emitted.
        textComponent.text = FormattedText(fullText.Length);
        IsRunning = false;
    }
}
