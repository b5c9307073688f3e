/*
 * Nested helper types for MainWindow: an adapter that feeds database progress text into a
 * ProgressInfoManager, two observers that hand each OnNext value to a delegate, an exception
 * carrying only a message, and a record bundling map mode with three visibility flags.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using DorsaTia.App.Services;
using DorsaTia.App.Services.Database;
using DorsaTia.Core.Maps;

namespace DorsaTia.App.Views
{
    public partial class MainWindow : Window
    {
        private readonly partial record struct MausAktionenLage;

        private sealed class TextFortschritt : IDatabaseProgress
        {
            private readonly ProgressInfoManager _m;

            public TextFortschritt(ProgressInfoManager m) => _m = m;

            /// <summary>
            /// Both Open and Report ignore their number argument and pass the window's
            /// GesamtaustauschFortschritt instead, so the shown position comes from that member,
            /// not from the database caller.
            /// </summary>
            public void Open(string text, int maximum) => _m.SetText(text, GesamtaustauschFortschritt);

            public void Report(string text, int value) => _m.SetText(text, GesamtaustauschFortschritt);

            /// <summary>
            /// Read from the manager on every access, so cancellation takes effect at the caller's
            /// next check.
            /// </summary>
            public bool IsCancellationRequested => _m.IsCancellationRequested;
        }

        /// <summary>
        /// Only OnNext reaches the delegate; completion and errors are ignored.
        /// </summary>
        private sealed class AnonymousObserver : IObserver<Thickness>
        {
            private readonly Action<Thickness> _beim;

            public AnonymousObserver(Action<Thickness> beim) => _beim = beim;

            public void OnCompleted() { }

            public void OnError(Exception error) { }

            public void OnNext(Thickness value) => _beim(value);
        }

        /// <summary>
        /// Same forwarding as AnonymousObserver, for any element type.
        /// </summary>
        private sealed class Beobachter<T> : IObserver<T>
        {
            private readonly Action<T> _beim;

            public Beobachter(Action<T> beim) => _beim = beim;

            public void OnCompleted() { }

            public void OnError(Exception error) { }

            public void OnNext(T value) => _beim(value);
        }

        internal sealed class VideoKachelFehler : Exception
        {
            public VideoKachelFehler(string meldung) : base(meldung) { }
        }

        /// <summary>
        /// Record equality compares all four values, so two layouts match only when the map mode
        /// and every flag agree.
        /// </summary>
        private sealed record Layout(
            MapModeDescriptor Kartenmodus,
            bool InfoSichtbar,
            bool SeitenleisteSichtbar,
            bool TitelzeileVerborgen);
    }
}
