/*
 * Loads quest steps from an array-shaped decoder, keyed by each entry's array position, and looks
 * steps up by that key.
 */
using NanoUtils;
using UnityEngine;

namespace Quests
{
    public class QuestProgression : IDecodable {
        public PairList<int, QuestStep> Steps = new PairList<int, QuestStep>();

        public QuestProgression() {}

        public QuestStep GetStep(int stepId)
        {
            return Steps.GetByKey(stepId).Value;
        }

        public bool Decode(IDecoder coder)
        {
            //Steps
            for (int i = 0; i < coder.Count; ++i)
            {
                QuestStep step = new QuestStep();
                coder.Get(i, ref step);

                if (step != null)
                {
                    // Null entries are skipped, so keys follow array positions and can have gaps.
                    Steps.Add(i, step);
                }
            }

            return true;
        }
    }
}
