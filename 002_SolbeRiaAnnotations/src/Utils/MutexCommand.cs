/*
 * Wraps the Xamarin.Forms Command so every run goes through one Gate per command. A run that
 * starts while another is in progress returns without doing anything, and CanExecute reports false
 * until the running action ends. The public constructors turn parameterless or typed delegates
 * into object delegates, and the private one builds the gate into both base delegates.
 */
using System;
using Xamarin.Forms;

namespace SolbeRia.Annotations.Utils
{
    /// <summary>
    /// A command that does not start a run while another run of it is going on, and cannot
    /// execute meanwhile.
    /// </summary>
    public class MutexCommand : Command
    {
        private class Gate
        {
            public bool IsRunning { get; private set; }

            /// <summary>
            /// The finally clears IsRunning even when the action throws, so an exception leaves the
            /// command usable. An Execute made from inside the action returns at the check.
            /// </summary>
            public void Run(Action action)
            {
                if (IsRunning)
                {
                    return;
                }

                IsRunning = true;
                try
                {
                    action();
                }
                finally
                {
                    IsRunning = false;
                }
            }
        }

        public MutexCommand(Action execute, Func<bool> canExecute = null)
            : this(_ => execute(), canExecute == null ? (Func<object, bool>)null : _ => canExecute())
        {
        }

        protected MutexCommand(Action<object> execute, Func<object, bool> canExecute)
            : this(new Gate(), execute, canExecute)
        {
        }

        private MutexCommand(Gate gate, Action<object> execute, Func<object, bool> canExecute)
            : base(p => gate.Run(() => execute(p)), p => !gate.IsRunning && (canExecute == null || canExecute(p)))
        {
        }
    }

    public class MutexCommand<T> : MutexCommand
    {
        /// <summary>
        /// Each parameter is cast to T before either delegate sees it, so a parameter of another
        /// type throws InvalidCastException.
        /// </summary>
        public MutexCommand(Action<T> execute, Func<T, bool> canExecute = null)
            : base(p => execute((T)p), canExecute == null ? (Func<object, bool>)null : p => canExecute((T)p))
        {
        }
    }
}
