using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using System.Windows.Threading;


namespace UI
{
    /// <summary>
    /// JavaScript-style timeouts built on DispatcherTimer, so callbacks run on the dispatcher
    /// thread. The static dictionary has no locking and is used from that thread.
    /// </summary>
    public static class UIHelper
    {
        /// <summary>
        /// List of currently running timers
        /// </summary>
        private static Dictionary<int, DispatcherTimerContainingAction> m_Timers;
        /// <summary>
        /// Static consructor to initialize the list of timers
        /// </summary>
        static UIHelper()
        {
            m_Timers = new Dictionary<int, DispatcherTimerContainingAction>();
        }
        /// <summary>
        /// Sets a timeout to execute a method after a certain time has passed.
        /// Not exactly like Javascript (also cancellable), but pretty close.
        /// </summary>
        /// <param name="milliseconds">The amount of time before the method should execute</param>
        /// <param name="func">The method to execute</param>
        /// <returns>The hash code of the timer object. This can be used to cancel the function if necessary.</returns>
        public static int SetTimeout(int milliseconds, Action func)
        {
            DispatcherTimerContainingAction t = new DispatcherTimerContainingAction
            {
                Interval = new TimeSpan(0, 0, 0, 0, milliseconds),
                Action = func
            };
            // The key is the timer's hash code. Dictionary.Add throws ArgumentException if a live
            // timer already holds the same one.
            m_Timers.Add(t.GetHashCode(), t);
            t.Tick += new EventHandler(_onTimeout);
            t.Start();

            return t.GetHashCode();
        }
        /// <summary>
        /// Clears a timeout that was previous set via SetTimeout. This cancels the function execution before it happens.
        /// </summary>
        /// <param name="TimerHashCode">The hash code of the timer that was returned by SetTimeout</param>
        /// <returns>True if the timer was cancelled successfully, False if there was an error.</returns>
        public static bool ClearTimeout(int TimerHashCode)
        {
            // An unknown, already fired or already cleared key lands in the catch and returns
            // false, so clearing twice is harmless.
            bool _returnValue = false;
            try
            {
                DispatcherTimerContainingAction _timer = m_Timers[TimerHashCode];
                _timer.Stop();
                // The timer is stopped, its action dropped and its handler detached, so it cannot
                // fire later.
                _timer.Action = null;
                _timer.Tick -= new EventHandler(_onTimeout);
                if (m_Timers.Remove(TimerHashCode))
                {
                    _returnValue = true;
                }
                _timer = null;
            }
            catch (KeyNotFoundException)
            {
            }

            return _returnValue;
        }
        /// <summary>
        /// Event handler for the Tick method of the DispatcherTimer. This should only happen once when the timer elapses.
        /// </summary>
        /// <param name="sender">The DispatcherTimerContainingAction</param>
        /// <param name="arg">The arguments for the timer</param>
        private static void _onTimeout(object sender, EventArgs arg)
        {
            DispatcherTimerContainingAction _timer = sender as DispatcherTimerContainingAction;
            try
            {
                // The entry is removed before the action runs, so ClearTimeout for this key, from
                // inside or after the action, returns false.
                m_Timers.Remove(_timer.GetHashCode());
            }
            catch (ArgumentNullException)
            {
            }
            // DispatcherTimer repeats by default; stopping on the first tick makes each timeout
            // fire once.
            _timer.Stop();
            _timer.Action.Invoke();
            _timer.Tick -= new EventHandler(_onTimeout);
        }
    }

    /// <summary>
    /// A simple class that is inherited from DispatcherTimer. Allows linking an Action to the .NET timer so if it is ticked,
    /// the proper action can be executed.
    /// </summary>
    public class DispatcherTimerContainingAction : DispatcherTimer
    {
        #region Class fields
        private Action m_Action;
        #endregion

        #region Class methods
        public DispatcherTimerContainingAction() : base() { }
        #endregion

        #region Properties
        /// <summary>
        /// The action that should be performed when this timer elapses.
        /// </summary>
        public Action Action
        {
            get { return m_Action; }
            set { m_Action = value; }
        }
        #endregion
    }
}
