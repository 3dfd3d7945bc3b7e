/*
 * Keeps an ordered list of ICondition objects built from data: each key K names a type
 * "KCondition", which is created through its parameterless constructor, given the key's value as
 * its Parameter and appended. LoadFromJson or Decode fills the list, LoadGuideParameters can then
 * replace Parameters that name guide parameters, and IsFulfilled combines every condition against
 * GameState.Instance. Neither loader clears the list, so loading twice into one instance appends
 * the conditions again.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

public class ConditionDictionary : IDecodable, IEnumerable<ICondition>, IEnumerable
{
    protected List<ICondition> list = new List<ICondition>();

    public ConditionDictionary()
    {
    }

    /// <summary>
    /// Keys with no matching type are skipped; a key whose value is an empty string, or neither a
    /// string nor a number, stops the loop and returns false, with earlier conditions left in the
    /// list.
    /// </summary>
    public bool LoadFromJson(JSONObject rootNode)
    {
        bool result = true;

        if (rootNode.isContainer)
        {
            foreach (var jsonKey in rootNode.keys)
            {
                string fullType = jsonKey + "Condition";
                // Example: key "Cash" resolves to CashCondition; this lookup is case-sensitive,
                // while Decode's ignores case.
                Type logicType = Type.GetType(fullType);
                if (logicType != null)
                {
                    ICondition condition = Activator.CreateInstance(logicType) as ICondition;
                    JSONObject field = rootNode.GetField(jsonKey);

                    string queryAsString = string.Empty;
                    if (field.IsString)
                    {
                        queryAsString = field.str;
                    }
                    else if (field.IsNumber)
                    {
                        // Numbers are written out through field.i before becoming the Parameter
                        // text.
                        queryAsString = field.i.ToString();
                    }

                    if (string.IsNullOrEmpty(queryAsString))
                    {
                        result = false;
                        break;
                    }

                    condition.Parameter = queryAsString;
                    list.Add(condition);
                }
            }
        }
        return result;
    }

    /// <summary>
    /// Resolves types case-insensitively and reads each value as a string, then as an int, then as
    /// a float, taking the first non-empty result; unknown keys are skipped and the method always
    /// returns true.
    /// </summary>
    public bool Decode(IDecoder coder)
    {
        for (int i = 0; i < coder.Count; i++)
        {
            string key;
            coder.GetKey(i, out key);
            string fullType = key + "Condition";
            Type logicType = System.Type.GetType(fullType, false, true);
            if (logicType != null)
            {
                ICondition condition = Activator.CreateInstance(logicType) as ICondition;

                // string
                string query = string.Empty;
                coder.Get(i, out query);
                if (string.IsNullOrEmpty(query))
                {
                    int queryInt = int.MinValue;
                    coder.Get(i, out queryInt);
                    // Compares with int.MinValue, the same value as the int sentinel above.
                    if (queryInt != int.MinValue)
                    {
                        query = queryInt.ToString();
                    }
                }
                if (string.IsNullOrEmpty(query))
                {
                    float queryFloat = float.MinValue;
                    coder.Get(i, out queryFloat);
                    if (queryFloat != float.MinValue)
                    {
                        query = queryFloat.ToString();
                    }
                }
                condition.Parameter = query;

                list.Add(condition);
            }
        }

        return true;
    }

    /// <summary>
    /// Each Parameter is tried as a key into parameters; on a match it is replaced by that value's
    /// text, for example a Parameter "targetCash" that becomes "5000".
    /// </summary>
    public void LoadGuideParameters(GuideParameters parameters)
    {
        foreach (var condition in list)
        {
            if (parameters.ContainsKey(condition.Parameter))
            {
                condition.Parameter = parameters.Get<object>(condition.Parameter).ToString();
            }
        }
    }

    public List<ICondition> Conditions
    {
        // Returns a fresh list each call, so callers cannot reorder this collection, though the
        // condition objects themselves are shared.
        get { return new List<ICondition>(this.list); }
    }

    public bool IsEmpty
    {
        get { return this.list.Count == 0; }
    }

    public bool IsFulfilled()
    {
        bool result = true;
        foreach (var condition in this.list)
        {
            // &= keeps evaluating the remaining conditions after one fails; an empty list gives
            // true.
            result &= condition.IsFulfilled(GameState.Instance);
        }
        return result;
    }

    public override string ToString()
    {
        StringBuilder sb = new StringBuilder();
        sb.Append("[ConditionDictionary:");

        foreach (var condition in list)
        {
            sb.AppendFormat(" [{0}: {1}] ", condition.Key, condition.Parameter);
        }
        sb.Append("]");

        return sb.ToString();
    }

    public bool HasRequirement<T>() where T : ICondition
    {
        for (int i = 0; i < this.list.Count; i++)
        {
            if (this.list[i] is T)
            {
                return true;
            }
        }
        return false;
    }

    public T GetConditionByType<T>() where T : class, ICondition
    {
        for (int i = 0; i < this.list.Count; i++)
        {
            if (this.list[i] is T)
            {
                return this.list[i] as T;
            }
        }
        return null;
    }

    /// <summary>
    /// Returns the first matching condition's Parameter as an int, or fallback when there is no
    /// match or the text does not parse.
    /// </summary>
    public int GetConditionByType<T>(int fallback) where T : ICondition
    {
        for (int i = 0; i < this.list.Count; i++)
        {
            if (this.list[i] is T)
            {
                return NanoUtils.Utility.ParseInt(this.list[i].Parameter, fallback);
            }
        }
        return fallback;
    }

    public IEnumerator<ICondition> GetEnumerator()
    {
        return this.list.GetEnumerator();
    }

    IEnumerator IEnumerable.GetEnumerator()
    {
        return this.list.GetEnumerator();
    }

    /// <summary>
    /// Each copy is a new instance of the same type given only the original's Parameter text, so
    /// any state that text does not carry starts at its default.
    /// </summary>
    public ConditionDictionary Copy()
    {
        var copy = new ConditionDictionary();
        foreach (var condition in this.list)
        {
            var copyCondition = Activator.CreateInstance(condition.GetType()) as ICondition;
            if (copyCondition != null)
            {
                copyCondition.Parameter = condition.Parameter;
                copy.list.Add(copyCondition);
            }
        }
        return copy;
    }
}
