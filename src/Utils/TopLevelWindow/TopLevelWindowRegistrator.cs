/*
 * Process-wide registry that gives each WPF window its own WinForms top-level form and fixer.
 * Prepare creates both, records them, hooks the window's Closed and the form's Closing events, and
 * shows the form once its lock is released. Closes are routed through the WPF windows, as the
 * handler summaries describe. The window-to-form map is guarded by _registeredWindowsLock, and the
 * form-to-fixer map is locked on the dictionary itself; Prepare takes them in that order.
 */
namespace Lorvalor.Platform.Sandwich.Utils.TopLevelWindow
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows;
    using System.Windows.Forms;

    using Lorvalor.Platform.Sandwich.Exceptions;

    public class TopLevelWindowRegistrator
    {
        private static readonly object INSTANCE_LOCK = new object();

        private static TopLevelWindowRegistrator _instance;

        /// <summary>
        /// Keyed by WindowInfo equality; finding the windows of a given form means scanning the
        /// values.
        /// </summary>
        private readonly Dictionary<WindowInfo, Form> _registeredWindows = new Dictionary<WindowInfo, Form>();

        private readonly object _registeredWindowsLock = new object();

        private readonly Dictionary<Form, TopLevelWindowFixer> _topLevelWindowFixers = new Dictionary<Form, TopLevelWindowFixer>();

        private TopLevelWindowRegistrator()
        {
        }

        public static TopLevelWindowRegistrator Instance
        {
            get
            {
                lock (INSTANCE_LOCK)
                {
                    // Created lazily under INSTANCE_LOCK and never replaced.
                    return _instance ?? (_instance = new TopLevelWindowRegistrator());
                }
            }
        }

        public bool IsRegistered(WindowInfo windowInfo)
        {
            lock (_registeredWindowsLock)
            {
                return _registeredWindows.ContainsKey(windowInfo);
            }
        }

        /// <summary>
        /// A duplicate window throws WindowAlreadyRegisteredException, so each window gets at most
        /// one form. A creation failure throws before anything is recorded or subscribed.
        /// </summary>
        public void Prepare(WindowInfo windowInfo)
        {
            TopLevelWindowFixer fixer;

            lock (_registeredWindowsLock)
            {
                if (_registeredWindows.ContainsKey(windowInfo))
                {
                    throw new WindowAlreadyRegisteredException();
                }

                var creationResult = TopLevelWindowCreator.CreateTopLevelForm(windowInfo);
                if (creationResult == null)
                {
                    throw new TopLevelFormCreationFailedException();
                }

                var topLevelForm = creationResult.Item1;
                fixer = creationResult.Item2;

                windowInfo.Window.Closed += Window_Closed;
                topLevelForm.Closing += FormOnClosing;

                _registeredWindows.Add(windowInfo, topLevelForm);

                lock (_topLevelWindowFixers)
                {
                    _topLevelWindowFixers.Add(topLevelForm, fixer);
                }
            }

            // The fixer captured under the lock is shown with it released.
            TopLevelWindowCreator.ShowTopLevelForm(fixer, windowInfo.Window);
        }

        /// <summary>
        /// Closing the form does not close it directly. It closes the WPF windows registered to this
        /// form and cancels, and each window's Closed handler then closes its own form. Once no
        /// window of the form is left in the registry, the close goes ahead.
        /// </summary>
        private void FormOnClosing(object sender, System.ComponentModel.CancelEventArgs cancelEventArgs)
        {
            KeyValuePair<WindowInfo, Form>[] registeredWindows;

            lock (_registeredWindowsLock)
            {
                // A copy is taken because closing a window runs Window_Closed, which removes
                // entries while the loop below is still going.
                registeredWindows = _registeredWindows.Where(kvp => Equals(kvp.Value, sender)).ToArray();
            }

            Console.WriteLine($"-------- OPENED WINDOWS: {registeredWindows.Length}");

            // No windows are left for this form, so the close goes ahead.
            if (registeredWindows.Length == 0)
            {
                return;
            }

            foreach (var nextRegisteredWindowPair in registeredWindows)
            {
                nextRegisteredWindowPair.Key.Window?.Close();
            }

            cancelEventArgs.Cancel = true;
        }

        /// <summary>
        /// Returns null for a window that has never been registered or has already been removed.
        /// </summary>
        public Form GetSandwichTopLevelForm(WindowInfo windowInfo)
        {
            lock (_registeredWindowsLock)
            {
                if (!_registeredWindows.ContainsKey(windowInfo))
                {
                    return null;
                }

                return _registeredWindows[windowInfo];
            }
        }

        /// <summary>
        /// Only disposes the form's fixer; the window entry is removed by Window_Closed.
        /// </summary>
        internal void Unregister(Form unregisteredForm)
        {
            DisposeFixer(unregisteredForm);
        }

        private void DisposeFixer(Form unregisteredForm)
        {
            TopLevelWindowFixer fixer = null;

            lock (_topLevelWindowFixers)
            {
                if (_topLevelWindowFixers.ContainsKey(unregisteredForm))
                {
                    fixer = _topLevelWindowFixers[unregisteredForm];
                    _topLevelWindowFixers.Remove(unregisteredForm);
                }
            }

            fixer?.Dispose();
        }

        /// <summary>
        /// Removes the window's registry entry, releases its form's fixer and closes the form. That
        /// close finds no window of the form in the registry and is not cancelled.
        /// </summary>
        private void Window_Closed(object sender, EventArgs e)
        {
            var window = (Window)sender;
            window.Closed -= Window_Closed;

            Form form;
            lock (_registeredWindowsLock)
            {
                // Finds the entry by comparing window references.
                var kvp = _registeredWindows.FirstOrDefault(kvp2 => Equals(kvp2.Key.Window, window));
                form = kvp.Value;
                _registeredWindows.Remove(kvp.Key);
            }

            Unregister(form);
            // Closing the form runs FormOnClosing again, and with this entry already removed it no
            // longer cancels.
            form.Close();
        }
    }
}
