// Replacement for the Appccelerate state machine, which no registry serves: a hierarchical state
// machine with history. Events not handled in a state go to its super states; entering a super
// state enters its initial sub state, or with history the last active one; a transition's actions
// run in order, and extensions hear of every change of the active state.
using System;
using System.Collections.Generic;
using System.Linq;
using Appccelerate.StateMachine.Extensions;
using Appccelerate.StateMachine.Machine;

namespace Appccelerate.StateMachine
{
    public enum HistoryType
    {
        None,
        Shallow,
        Deep
    }

    public interface IStateMachine<TState, TEvent>
    {
        IHierarchySyntax<TState> DefineHierarchyOn(TState superState);

        void Initialize(TState initialState);

        IEntryActionSyntax<TState, TEvent> In(TState state);

        void AddExtension(ExtensionBase<TState, TEvent> extension);

        void Start();

        void Fire(TEvent eventId, object eventArgument);
    }

    public interface IHierarchySyntax<TState>
    {
        IHierarchySyntax<TState> WithHistoryType(HistoryType historyType);

        IHierarchySyntax<TState> WithInitialSubState(TState subState);

        IHierarchySyntax<TState> WithSubState(TState subState);
    }

    public interface IEntryActionSyntax<TState, TEvent>
    {
        IEntryActionSyntax<TState, TEvent> On(TEvent eventId);

        IEntryActionSyntax<TState, TEvent> If(Func<bool> guard);

        IEntryActionSyntax<TState, TEvent> Otherwise();

        IEntryActionSyntax<TState, TEvent> Goto(TState target);

        IEntryActionSyntax<TState, TEvent> Execute(Action action);

        IEntryActionSyntax<TState, TEvent> Execute<T>(Action<T> action);
    }

    /// <summary>
    /// Events fired while one is handled, from an action, an extension or another thread, wait
    /// and are handled in turn.
    /// </summary>
    public class PassiveStateMachine<TState, TEvent> : IStateMachine<TState, TEvent>, IStateMachineInformation<TState, TEvent>
    {
        private readonly Dictionary<TState, State<TState, TEvent>> _states = new Dictionary<TState, State<TState, TEvent>>();
        private readonly List<ExtensionBase<TState, TEvent>> _extensions = new List<ExtensionBase<TState, TEvent>>();
        private readonly Queue<(TEvent EventId, object Argument)> _events = new Queue<(TEvent, object)>();
        private State<TState, TEvent> _initialState;
        private State<TState, TEvent> _currentState;
        private bool _executing;

        public PassiveStateMachine(string name)
        {
            Name = name;
        }

        public string Name { get; }

        public TState CurrentStateId => _currentState.Id;

        public IHierarchySyntax<TState> DefineHierarchyOn(TState superState)
        {
            return new HierarchySyntax(this, StateOf(superState));
        }

        public void Initialize(TState initialState)
        {
            _initialState = StateOf(initialState);
        }

        public IEntryActionSyntax<TState, TEvent> In(TState state)
        {
            return new TransitionSyntax(this, StateOf(state));
        }

        public void AddExtension(ExtensionBase<TState, TEvent> extension)
        {
            _extensions.Add(extension);
        }

        public void Start()
        {
            if (_initialState == null)
                throw new InvalidOperationException("Initialize the state machine before it starts");
            SwitchTo(Enter(_initialState));
        }

        public void Fire(TEvent eventId, object eventArgument)
        {
            lock (_events)
            {
                _events.Enqueue((eventId, eventArgument));
                if (_executing) return;
                _executing = true;
            }
            while (true)
            {
                (TEvent EventId, object Argument) next;
                lock (_events)
                {
                    if (_events.Count == 0)
                    {
                        _executing = false;
                        return;
                    }
                    next = _events.Dequeue();
                }
                try
                {
                    Handle(next.EventId, next.Argument);
                }
                catch
                {
                    lock (_events)
                        _executing = false;
                    throw;
                }
            }
        }

        private void Handle(TEvent eventId, object argument)
        {
            // Unlike Appccelerate, which queues events fired before Start and handles them once
            // started, this stub throws.
            if (_currentState == null)
                throw new InvalidOperationException("The state machine has not started");
            for (var state = _currentState; state != null; state = state.Parent)
            {
                if (!state.TransitionsByEvent.TryGetValue(eventId, out var transitions)) continue;
                var transition = transitions.FirstOrDefault(candidate => candidate.Guard == null || candidate.Guard());
                // An event that no state handles is dropped silently; Appccelerate reports it
                // through its TransitionDeclined event.
                if (transition == null) continue;
                foreach (var action in transition.Actions)
                    action(argument);
                if (transition.Target != null)
                    SwitchTo(Enter(transition.Target));
                return;
            }
        }

        /// <summary>
        /// The leaf state that entering the state leads to.
        /// </summary>
        private static State<TState, TEvent> Enter(State<TState, TEvent> state)
        {
            while (state.InitialSubState != null)
            {
                if (state.HistoryType == HistoryType.Deep && state.LastActiveLeaf != null)
                    return state.LastActiveLeaf;
                state = state.HistoryType == HistoryType.Shallow && state.LastActiveSubState != null
                    ? state.LastActiveSubState
                    : state.InitialSubState;
            }
            return state;
        }

        private void SwitchTo(State<TState, TEvent> newState)
        {
            var oldState = _currentState;
            if (oldState != null)
            {
                for (State<TState, TEvent> child = oldState, parent = oldState.Parent; parent != null; child = parent, parent = parent.Parent)
                {
                    parent.LastActiveSubState = child;
                    parent.LastActiveLeaf = oldState;
                }
            }
            _currentState = newState;
            if (oldState == newState) return;
            foreach (var extension in _extensions)
                extension.SwitchedState(this, oldState, newState);
        }

        private State<TState, TEvent> StateOf(TState id)
        {
            if (!_states.TryGetValue(id, out var state))
                _states[id] = state = new State<TState, TEvent>(id);
            return state;
        }

        private class HierarchySyntax : IHierarchySyntax<TState>
        {
            private readonly PassiveStateMachine<TState, TEvent> _machine;
            private readonly State<TState, TEvent> _superState;

            public HierarchySyntax(PassiveStateMachine<TState, TEvent> machine, State<TState, TEvent> superState)
            {
                _machine = machine;
                _superState = superState;
            }

            public IHierarchySyntax<TState> WithHistoryType(HistoryType historyType)
            {
                _superState.HistoryType = historyType;
                return this;
            }

            public IHierarchySyntax<TState> WithInitialSubState(TState subState)
            {
                WithSubState(subState);
                _superState.InitialSubState = _machine.StateOf(subState);
                return this;
            }

            public IHierarchySyntax<TState> WithSubState(TState subState)
            {
                _machine.StateOf(subState).Parent = _superState;
                return this;
            }
        }

        private class TransitionSyntax : IEntryActionSyntax<TState, TEvent>
        {
            private readonly PassiveStateMachine<TState, TEvent> _machine;
            private readonly State<TState, TEvent> _state;
            private TEvent _eventId;
            private Transition<TState, TEvent> _transition;

            public TransitionSyntax(PassiveStateMachine<TState, TEvent> machine, State<TState, TEvent> state)
            {
                _machine = machine;
                _state = state;
            }

            public IEntryActionSyntax<TState, TEvent> On(TEvent eventId)
            {
                _eventId = eventId;
                return Otherwise();
            }

            public IEntryActionSyntax<TState, TEvent> If(Func<bool> guard)
            {
                if (_transition.Guard != null || _transition.Target != null || _transition.Actions.Count > 0)
                    Otherwise();
                _transition.Guard = guard;
                return this;
            }

            /// <summary>
            /// Starts the transition taken when no guard before it holds.
            /// </summary>
            public IEntryActionSyntax<TState, TEvent> Otherwise()
            {
                _transition = new Transition<TState, TEvent>(_eventId);
                if (!_state.TransitionsByEvent.TryGetValue(_eventId, out var transitions))
                    _state.TransitionsByEvent[_eventId] = transitions = new List<Transition<TState, TEvent>>();
                transitions.Add(_transition);
                return this;
            }

            public IEntryActionSyntax<TState, TEvent> Goto(TState target)
            {
                _transition.Target = _machine.StateOf(target);
                return this;
            }

            public IEntryActionSyntax<TState, TEvent> Execute(Action action)
            {
                _transition.Actions.Add(argument => action());
                return this;
            }

            /// <summary>
            /// The action gets the argument that the event was fired with.
            /// </summary>
            public IEntryActionSyntax<TState, TEvent> Execute<T>(Action<T> action)
            {
                _transition.Actions.Add(argument => action((T)argument));
                return this;
            }
        }
    }
}
