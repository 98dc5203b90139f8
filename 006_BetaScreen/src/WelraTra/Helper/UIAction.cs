/*
 * Runs actions on the WPF application's dispatcher thread. Invoke blocks until the action has run
 * and rethrows its exception on the caller. BeginInvoke queues the action and returns at once.
 * Both run the action inline when there is no current Application, when the caller already has
 * dispatcher access, or when there is no dispatcher.
 */
using System;
using System.Windows;
using System.Windows.Threading;

namespace WelraTra.Helper
{
    public static class UIAction
    {
        public static void Invoke<T>(Action<T> action, T parameter)
        {
            UIAction.Invoke(() => action(parameter));
        }

        public static void Invoke(Action action)
        {
            var dispatchObject = Application.Current as DispatcherObject;
            // The null test comes first so the later checks never dereference a missing
            // Application; CheckAccess being true means the caller is already on the UI thread.
            if (dispatchObject == null || dispatchObject.CheckAccess() || dispatchObject.Dispatcher == null) 
            {
                action();
            }
            else
            {
                UIAction.InternalInvoke(action);
            }
        }

        private static void InternalInvoke(Action action)
        {
            // The exception is captured inside the delegate and thrown again here, on the calling
            // thread, once Invoke returns.
            Exception ex = null;
            
            // Invoke is used here, because it waits for the UI thread.
            Application.Current.Dispatcher.Invoke(new Action(
                () =>
                {
                    try
                    {
                        action();
                    }
                    catch (Exception e)
                    {
                        ex = e;
                    }
                }));

            if (ex != null)
            {
                throw ex;
            }
        }
        
        public static void BeginInvoke<T>(Action<T> action, T parameter)
        {
            BeginInvoke(() => action(parameter));
        }

        public static void BeginInvoke(Action action)
        {
            var dispatchObject = Application.Current as DispatcherObject;
            if (dispatchObject == null || dispatchObject.CheckAccess() || dispatchObject.Dispatcher == null)
            {
                // The inline path runs the action to completion before returning, unlike the
                // queued path.
                action();
                return;
            }

            UIAction.InternalBeginInvoke(action);
        }

        private static void InternalBeginInvoke(Action action)
        {
            Exception ex = null;
            
            // BeginInvoke is used here, because it is important that the Invoke method returns asynchronously.
            Application.Current.Dispatcher.BeginInvoke(
                new Action(
                    () =>
                    {
                        // Any exception here surfaces on the dispatcher thread, because
                        // BeginInvoke has already returned to the caller.
                        try
                        {
                            action();
                        }
                        catch (Exception)
                        {
                            throw;
                        }
                    }));

            if (ex != null)
            {
                throw ex;
            }
        }
    }
}
