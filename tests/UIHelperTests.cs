/*
 * Checks UIHelper's timeouts on the test thread's WPF dispatcher. SetTimeout's action must run
 * once, on the thread that scheduled it, while that dispatcher is pumped. ClearTimeout returns
 * true only for a key that is still pending. Pump keeps the dispatcher running for a fixed time so
 * timers that fall due can fire.
 */
using System;
using System.Threading;
using System.Windows.Threading;
using UI;
using Xunit;

namespace UI.Tests
{
    public class UIHelperTests
    {
        [Fact]
        public void SetTimeoutRunsItsActionOnceOnTheDispatcher()
        {
            int runs = 0;
            Thread ranOn = null;
            int key = UIHelper.SetTimeout(10, () => { runs++; ranOn = Thread.CurrentThread; });

            Pump(300);

            Assert.Equal(1, runs);
            Assert.Same(Thread.CurrentThread, ranOn);
            // Once the action has run, its key is spent, so clearing it returns false.
            Assert.False(UIHelper.ClearTimeout(key));
        }

        [Fact]
        public void ClearTimeoutCancelsAPendingTimeoutOnlyOnce()
        {
            bool ran = false;
            int key = UIHelper.SetTimeout(50, () => ran = true);

            Assert.True(UIHelper.ClearTimeout(key));
            Assert.False(UIHelper.ClearTimeout(key));
            Assert.False(UIHelper.ClearTimeout(-1));
            // Pumping well past the 50 ms delay after the clear shows the cancelled action never
            // runs.
            Pump(300);
            Assert.False(ran);
        }

        /// <summary>
        /// Runs this thread's dispatcher for the given time.
        /// </summary>
        private static void Pump(int milliseconds)
        {
            DispatcherFrame frame = new DispatcherFrame();
            DispatcherTimer stop = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(milliseconds) };
            stop.Tick += (sender, e) => { stop.Stop(); frame.Continue = false; };
            stop.Start();
            Dispatcher.PushFrame(frame);
        }
    }
}
