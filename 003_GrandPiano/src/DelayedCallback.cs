using System;
using System.Threading;
using System.Windows;
using System.Windows.Threading;

namespace GrandPiano {

  public static class DelayedCallback {
    public delegate void Callback();

    public static void Invoke(TimeSpan delay, Callback callback) {
      // This timer generates only one timeout notification.
      // The work item is scheduled with the msec delay. The callback holds the timer, so the
      // timer is not collected before it fires.

      Timer timer = null;
      timer = new Timer(delegate(object state) { GC.KeepAlive(timer); HandleTimeout(state); }, callback,
          delay, Timeout.InfiniteTimeSpan);
    }

    private static void HandleTimeout(object state) {
      // Run timeout callback on the UI thread

      if (Application.Current != null) {
        // The timer fires on a thread-pool thread, so the callback is marshalled to the
        // dispatcher. With no current Application it is dropped.
        Application.Current.Dispatcher.BeginInvoke(
            DispatcherPriority.Send,
            new DispatcherOperationCallback(delegate(object arg) {
              ((Callback)state)();
              return null;
            }), null);
      }
    }
  }
}
