// Replacement for the Appccelerate state machine's extension base, which no registry serves.
using Appccelerate.StateMachine.Machine;

namespace Appccelerate.StateMachine.Extensions
{
    /// <summary>
    /// Hears what the state machine does; override what is of interest.
    /// </summary>
    public abstract class ExtensionBase<TState, TEvent>
    {
        /// <summary>
        /// The active state changed; oldState is null when the machine starts.
        /// </summary>
        public virtual void SwitchedState(IStateMachineInformation<TState, TEvent> stateMachine, IState<TState, TEvent> oldState,
            IState<TState, TEvent> newState)
        {
        }
    }
}
