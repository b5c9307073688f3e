using System;
using System.Runtime.ExceptionServices;
using System.Threading;

namespace DorsaTia.GarminExport;

/// <summary>
/// Fuehrt Arbeit auf einem eigenen STA-Thread aus, wie es die Shell-Objekte verlangen, und
/// wartet auf das Ende. Ausnahmen kommen mit ihrem Stapel beim Aufrufer an.
/// </summary>
internal static class GarminSta
{
    public static T Run<T>(Func<T> work)
    {
        T result = default!;
        ExceptionDispatchInfo? error = null;
        var thread = new Thread(() =>
        {
            try { result = work(); }
            catch (Exception ex) { error = ExceptionDispatchInfo.Capture(ex); }
        })
        { IsBackground = true, Name = "GarminSta" };
        // Apartments exist only on Windows; elsewhere the thread runs as it is.
        if (OperatingSystem.IsWindows()) thread.SetApartmentState(ApartmentState.STA);
        thread.Start();
        thread.Join();
        error?.Throw();
        return result;
    }

    public static void Run(Action work) => Run<object?>(() => { work(); return null; });
}
