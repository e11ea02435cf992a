/*
 * Raises collection-change events so that each subscriber is notified on the thread its target
 * belongs to. Handlers whose target is a WPF DispatcherObject without access, or an
 * ISynchronizeInvoke needing invoke, get a queued Reset notification. All other handlers get the
 * original arguments synchronously.
 */
using System;
using System.Collections.Generic;
using System.Windows.Threading;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;

namespace GarvaRo.TFSBuildInspectionModel
{
  public class SafeObservableCollection<T> : ObservableCollection<T>, IList<T>, ICollection<T>, IEnumerable<T>
  {
    public override event NotifyCollectionChangedEventHandler CollectionChanged;
    protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
    {
      // Walking a local copy of the delegate list keeps the loop stable if handlers subscribe or
      // unsubscribe meanwhile.
      var eventHandler = CollectionChanged;
      if (eventHandler != null)
      {
        foreach (var handler in eventHandler.GetInvocationList())
        {
          // Static handlers have a null Target, so both casts yield null and the handler is called
          // directly.
          var dispatcherObject = handler.Target as DispatcherObject;
          var synchronizeInvoke = handler.Target as ISynchronizeInvoke;
          if (dispatcherObject != null)
          {
            var dispatcher = dispatcherObject.Dispatcher;
            if (dispatcher != null && !dispatcher.CheckAccess())
            {
              // The queued call sends Reset instead of e, so the receiver rereads the whole
              // collection rather than applying the original delta.
              dispatcher.BeginInvoke( 
                (Action) (() => ((NotifyCollectionChangedEventHandler) handler).Invoke(this, 
                    new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset))),
                DispatcherPriority.DataBind);
              // Skipping the direct call below ensures each handler is notified once.
              continue;
            }
          }
          else if (synchronizeInvoke != null && synchronizeInvoke.InvokeRequired)
          {
            // WinForms-style targets are queued asynchronously too, so they also get Reset.
            synchronizeInvoke.BeginInvoke(
              (Action) (() => ((NotifyCollectionChangedEventHandler) handler).Invoke(this,
                  new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset))), null);
            continue;
          }

          ((NotifyCollectionChangedEventHandler) handler)(this, e);
        }
      }
    }
  }
}
