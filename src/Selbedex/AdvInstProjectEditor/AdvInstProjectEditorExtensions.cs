/*
 * Adds DoEvents to the WPF Application: it queues an empty delegate at Background priority and
 * blocks until it runs, so higher-priority queued work runs first.
 */
using System;
using System.Windows.Threading;
using System.Windows;

namespace Selbedex.AdvInstProjectEditor
{
    public static class AdvInstProjectEditorExtensions
    {
        public static void DoEvents(this Application aApp)
        {
            aApp.Dispatcher.Invoke(DispatcherPriority.Background, new Action(delegate { }));
        }
    }
}
