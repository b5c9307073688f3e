/*
 * Queues an action on the WPF application's dispatcher at Background priority and returns at once;
 * without an application or dispatcher, the action is dropped.
 */
using System;
using System.Windows;
using System.Windows.Threading;

namespace DorsaTia.Helpers
{
    public static class DispatcherHelper
    {
        public static void Execute(Action action)
        {
            if (Application.Current == null || Application.Current.Dispatcher == null)
            {
                return;
            }

            Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Background, action);
        }
    }
}
