/*
 * Runs one registered callback per label: Update calls the current state's callback, and
 * ChangeState must name a label already given to AddState, or the dictionary lookup throws.
 */
using System;
using System.Collections.Generic;

public sealed class SimpleStateMachine<TState>
{
	private class StateAction
	{
		public readonly Action OnUpdate;

		public StateAction(Action OnUpdate)
		{
			this.OnUpdate = OnUpdate;
		}
	}

	private readonly Dictionary<TState, StateAction> stateDictionary;
	private StateAction currentState;

	public SimpleStateMachine()
	{
		stateDictionary = new Dictionary<TState, StateAction>();
	}

	public TState CurrentState { get; private set; }

	public void AddState(TState label, Action OnUpdate)
	{
		stateDictionary[label] = new StateAction(OnUpdate);
	}

	public void ChangeState(TState newState)
	{
		currentState = stateDictionary[newState];
		CurrentState = newState;
	}

	public void Update()
	{
		// Before the first ChangeState, or when the callback is null, Update does nothing.
		if (currentState != null && currentState.OnUpdate != null)
			currentState.OnUpdate();
	}
}
