/*
 * Runs a caller's action on a background thread while this window, owned by MainWindow.Instance,
 * stays open. The window closes itself when that thread ends. A DispatcherTimer on the UI thread
 * checks thread.IsAlive once a second, so closing can lag the end of the work by up to about a
 * second. The action receives the window, and any UI access from it must go through Dispatcher.
 */
using System;
using System.Threading;
using System.Windows;
using System.Windows.Threading;

namespace Omega
{
    /// <summary>
    /// Interaction logic for ModalProgress.xaml
    /// </summary>
    public partial class ModalProgress : Window
    {

        Thread thread;
        Action<ModalProgress> func;
        DispatcherTimer dispatcherTimer;

        public ModalProgress(string Title, Action<ModalProgress> func)
        {
            Owner = MainWindow.Instance;
            InitializeComponent();
            this.Title = Title;
            this.func = func;
            // The thread starts inside the constructor, so func may begin running before the
            // window is shown.
            thread = new Thread(new ThreadStart(Worker));
            thread.Start();

            dispatcherTimer = new DispatcherTimer();
            dispatcherTimer.Tick += dispatcherTimer_Tick;
            dispatcherTimer.Interval = new TimeSpan(0, 0, 1);
            dispatcherTimer.Start();
        }

        private void dispatcherTimer_Tick(object sender, EventArgs e)
        {
            // Once the timer has been stopped and cleared, any later tick does nothing.
            if (dispatcherTimer == null)
                return;

            if (!thread.IsAlive)
            {
                dispatcherTimer.Stop(); dispatcherTimer = null;
                
                // Join returns at once because the thread is no longer alive, and Close then runs
                // on the UI thread.
                thread.Join();
                Close();
            }

        }

        /// <summary>
        /// An exception of func is shown on the UI thread; the thread then ends and the window
        /// closes as after a normal return.
        /// </summary>
        private void Worker()
        {
            try
            {
                func(this);
            }
            catch (Exception ex)
            {
                // Dispatcher.Invoke blocks the worker until the message box is dismissed. The
                // thread stays alive until then, so the timer cannot close the window while the
                // error is still on screen.
                Dispatcher.Invoke(() => MessageBox.Show(this, ex.Message, Resource.Error, MessageBoxButton.OK, MessageBoxImage.Error));
            }
        }

    }
}
