/*
 * A guide step that picks one of two action lists. On Activate it evaluates a copy of its decoded
 * conditions against the passed parameters, then runs the true or false actions through the base
 * class's ActivationLoop, starting from the given checkpoint.
 */
using NanoUtils;
using System.Collections.Generic;

public sealed class GuideConditional : GuideSequence
{
	private ConditionDictionary conditions;
	private ConditionDictionary activeConditions;
	
	private List<Pair<IGuideAction, GuideParameters>> falseActions;

	public GuideConditional () {}

	private GuideConditional (string _name, List<Pair<IGuideAction, GuideParameters>> _actions, List<Pair<IGuideAction, GuideParameters>> _falseActions, ConditionDictionary _conditions)
		: base(_name, _actions) {
		falseActions = _falseActions;
		conditions = _conditions;
	}

	public override bool Activate (IGuideActionListener _parent, GuideParameters _parameters, int checkpoint = 0) {
		parent = _parent;
		parameters = _parameters;

		activeConditions = conditions.Copy();
		// Parameters are loaded into the result of conditions.Copy() rather than into conditions
		// itself.
		activeConditions.LoadGuideParameters(_parameters);

		enumerator = activeConditions.IsFulfilled() ?
			actions.GetEnumerator() :
			falseActions.GetEnumerator();

		return ActivationLoop(true, checkpoint);
	}

	public void Decode(IDecoder coder) {
		Name = "Condition";

		IDecoder condition;
		coder.Get("condition", out condition);
		conditions = new ConditionDictionary();
		// A missing "condition" entry leaves an empty ConditionDictionary.
		if (condition != null)
			conditions.Decode(condition);

		actions = new List<Pair<IGuideAction, GuideParameters>>();
		IDecoder actionCoder;
		coder.Get("trueActions", out actionCoder);
		ParseActions(ref actions, actionCoder);

		falseActions = new List<Pair<IGuideAction, GuideParameters>>();
		coder.Get("falseActions", out actionCoder);
		ParseActions(ref falseActions, actionCoder);
	}

	public override IGuideAction Copy () {
		// The copy receives this instance's action lists and condition dictionary references.
		return new GuideConditional(Name, actions, falseActions, conditions);
	}
}
