using System;
using MeldaNia.COM;
using System.Windows.Threading;

namespace MeldaNia
{
    /// <summary>
    /// Timer source for the native runtime. DispatcherTimer fires on the UI thread, where the
    /// observer touches UI elements.
    /// </summary>
    internal class TimerSingleton : IMAFTimerSource
    {
        //Use Timer from windows.threading namespace because we handle UI elements
        private DispatcherTimer timer;
        
        private IMAFTimerObserver observer;
        private static TimerSingleton singletonInstance = null;
        
        public static TimerSingleton GetSingletonInstance()
        {
            if (singletonInstance == null)
            {
                singletonInstance = new TimerSingleton();
            }
            return singletonInstance;
        }
        
        private TimerSingleton()
        {
            timer = new DispatcherTimer();

            timer.Tick += new EventHandler( timer_Tick );

        }

        // Note: because we cannot pass ERROR code on TimOut, hence it is assumed to be success, due to API limitation
        private void timer_Tick(object sender, EventArgs e)
        {
            // One-shot: the observer must call Start again to get another timeout.
            timer.Stop();
            // Throws if the observer was cleared between Start and the tick.
            observer.TimeOut(this);
        }

        public void SetObserver(IMAFTimerObserver observer)
        {
            this.observer = observer;
            if (observer == null)
            {
                // A cleared observer also stops any pending timeout.
                timer.Stop();
            }
        }

        public void Start( uint ms )
        {
            if (timer.IsEnabled)
            {
                timer.Stop();
            }
            if (observer == null)
            {
                // Start refuses to run without an observer, so every tick has one to call.
                throw new Exception("No timer observer defined");
            }
            // One TimeSpan tick is 100 ns, so 10000 ticks make 1 ms; 250 ms gives 2,500,000 ticks.
            timer.Interval = new TimeSpan(10000 * ms);
            timer.Start();
        }

    }
}
