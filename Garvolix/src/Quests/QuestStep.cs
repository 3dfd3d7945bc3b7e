using System.Collections.Generic;
using NanoUtils;
using UnityEngine;

namespace Quests
{
    public class QuestStep : IDecodable
    {
        public GameEvent Action { get; private set; }
        public bool Skippable { get; private set; }
        public int SkipCost { get; private set; }

        private Dictionary<string, object> parameterDictionary;
        public List<string> ParameterKeys { get { return new List<string>(parameterDictionary.Keys); } }

        /// <summary>
        /// Decode always inserts "amount", so the 1 fallback only applies to steps never decoded.
        /// </summary>
        public int Amount { get { return GetInt("amount", 1); } }

        public T Get<T>(string key)
        {
            object value;
            parameterDictionary.TryGetValue(key, out value);

            if (value is GuideParameters)
            {
                if (typeof (T) == typeof (Vector2))
                {
                    value = ((GuideParameters) value).ToVector2();
                }
                else if (typeof (T) == typeof (Vector3))
                {
                    value = ((GuideParameters) value).ToVector3();
                }
            }

            if (value is T)
            {
                return (T) value;
            }

            return default(T);
        }

        public T Get<T>(string key, T fallback)
        {
            object value;
            parameterDictionary.TryGetValue(key, out value);

            if (value is GuideParameters)
            {
                if (typeof(T) == typeof(Vector2))
                {
                    value = ((GuideParameters)value).ToVector2();
                }
                else if (typeof(T) == typeof(Vector3))
                {
                    value = ((GuideParameters)value).ToVector3();
                }
            }

            if (value is T)
            {
                return (T)value;
            }

            return fallback;
        }

        public bool ContainsParameter(string key)
        {
            return parameterDictionary.ContainsKey(key);
        }
        
        /// <summary>
        /// Numbers are stored as double, so ints are read through Get&lt;double&gt; and truncated,
        /// e.g. 2.9 gives 2.
        /// </summary>
        public int GetInt(string parameterName, int fallback = 0)
        {
            return (int) Get<double>(parameterName, fallback);
        }

        public string GetString(string parameterName, string fallback = "")
        {
            return Get(parameterName, fallback);
        }

        public float GetFloat(string parameterName, float fallback = 0f)
        {
            return (float) Get<double>(parameterName, fallback);
        }

        public bool TryGetInt(string parameterName, out int value)
        {
            // int.MinValue serves as the not-found marker, so a real stored int.MinValue reads as
            // missing.
            value = (int)Get<double>(parameterName, int.MinValue);
            if (value != int.MinValue)
            {
                return true;
            }
            value = 0;
            return false;
        }

        #region Save / Load Methods

        public bool Decode(IDecoder coder)
        {
            string action;
            coder.Get("action", out action, "None");
            Action = Utility.EnumFromString<GameEvent>(action, GameEvent.None);

            IDecoder parameters;
            coder.Get("parameters", out parameters);
            parameterDictionary = new Dictionary<string, object>();
            if (parameters != null)
            {
                for (int i = 0; i < parameters.Count; ++i)
                {
                    string key;
                    parameters.GetKey(i, out key);

                    bool b;
                    double d;
                    string s;
                    IDecoder pair;
                    parameters.Get(i, out pair);
                    parameters.Get(i, out pair);

                    // Order matters: bool is tried before double, string and nested object, which
                    // Get turns into a vector.
                    if (parameters.Get(i, out b))
                    {
                        parameterDictionary.Add(key, b);
                    }
                    else if (parameters.Get(i, out d))
                    {
                        parameterDictionary.Add(key, d);
                    }
                    else if (parameters.Get(i, out s))
                    {
                        parameterDictionary.Add(key, s);
                    }
                    else if (parameters.Get(i, out pair))
                    {
                        parameterDictionary.Add(key, GuideParameters.Create().Load(pair));
                    }
                }
            }

            if (!parameterDictionary.ContainsKey("amount"))
            {
                // Inserted as a boxed int, not double, so GetInt does not see it and Amount
                // returns its own fallback of 1.
                parameterDictionary.Add("amount", 1);
            }

            bool skippable;
            coder.Get("skippable", out skippable, true);
            Skippable = skippable;

            int skipPrize;
            coder.Get("skipCost", out skipPrize, 1);
            SkipCost = skipPrize;

            return true;
        }

        #endregion
    }
}
