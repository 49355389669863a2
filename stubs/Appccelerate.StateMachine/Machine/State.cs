// Replacement for the Appccelerate state machine's states and transitions, which no registry
// serves: what an extension may read of a state.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Appccelerate.StateMachine.Machine
{
    public interface IStateMachineInformation<TState, TEvent>
    {
        string Name { get; }

        TState CurrentStateId { get; }
    }

    public interface ITransitionInfo<TState, TEvent>
    {
        TEvent EventId { get; }
    }

    public interface ITransitionDictionary<TState, TEvent>
    {
        IEnumerable<ITransitionInfo<TState, TEvent>> GetTransitions();
    }

    public interface IState<TState, TEvent>
    {
        TState Id { get; }

        IState<TState, TEvent> SuperState { get; }

        /// <summary>
        /// The transitions defined in this state itself.
        /// </summary>
        ITransitionDictionary<TState, TEvent> Transitions { get; }
    }

    internal class Transition<TState, TEvent> : ITransitionInfo<TState, TEvent>
    {
        public Transition(TEvent eventId)
        {
            EventId = eventId;
        }

        public TEvent EventId { get; }

        public Func<bool> Guard { get; set; }

        public State<TState, TEvent> Target { get; set; }

        public List<Action<object>> Actions { get; } = new List<Action<object>>();
    }

    internal class State<TState, TEvent> : IState<TState, TEvent>, ITransitionDictionary<TState, TEvent>
    {
        public State(TState id)
        {
            Id = id;
        }

        public TState Id { get; }

        public State<TState, TEvent> Parent { get; set; }

        public IState<TState, TEvent> SuperState => Parent;

        public ITransitionDictionary<TState, TEvent> Transitions => this;

        public Dictionary<TEvent, List<Transition<TState, TEvent>>> TransitionsByEvent { get; } =
            new Dictionary<TEvent, List<Transition<TState, TEvent>>>();

        public HistoryType HistoryType { get; set; }

        public State<TState, TEvent> InitialSubState { get; set; }

        public State<TState, TEvent> LastActiveSubState { get; set; }

        public State<TState, TEvent> LastActiveLeaf { get; set; }

        public IEnumerable<ITransitionInfo<TState, TEvent>> GetTransitions()
        {
            return TransitionsByEvent.Values.SelectMany(transitions => transitions);
        }

        public override string ToString()
        {
            return Id.ToString();
        }
    }
}
