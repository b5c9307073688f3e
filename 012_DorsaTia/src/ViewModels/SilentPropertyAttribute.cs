using System;

namespace DorsaTia.ViewModels
{
    /// <summary>
    /// Marks a view-model property (the popup commands) that raises no change notification of its own.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = false, Inherited = true)]
    public sealed class SilentPropertyAttribute : Attribute
    {
    }
}
