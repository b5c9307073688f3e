/*
 * Shows the GoProView dialog modally over an owner window and returns its HasCredits value once it
 * closes. Both overloads have the same body; a MainWindow argument binds to the first.
 */
using System;
using System.Diagnostics;
using System.Windows;
using DorsaTia.Views;

namespace DorsaTia.Helpers
{
    public class EditionHelper
    {
        internal static bool ShowGoPro(MainWindow owner)
        {
            try
            {
                GoProView window = new GoProView()
                {
                    Owner = owner
                };
                // ShowDialog blocks until the dialog closes, so HasCredits is read only
                // afterwards.
                window.ShowDialog();
                return window.HasCredits;
            }
            catch (Exception ex)
            {
                // Any failure is traced, then the method returns false.
                Trace.WriteLine($"EditionHelper.ShowGoPro failed: {ex}");
            }
            return false;
        }

        internal static bool ShowGoPro(Window owner)
        {
            try
            {
                GoProView window = new GoProView()
                {
                    Owner = owner
                };
                window.ShowDialog();
                return window.HasCredits;
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"EditionHelper.ShowGoPro failed: {ex}");
            }
            return false;
        }
    }
}
