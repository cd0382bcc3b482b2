using System;
using System.Runtime.CompilerServices;

namespace ELLATRO.CANopenHelper
{
    /// <summary>
    /// Carries a status line or a progress text.
    /// </summary>
    public class StatusChangedEventArgs : EventArgs
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public StatusChangedEventArgs(string status)
        {
            Status = status;
        }

        public string Status { get; private set; }
    }

    /// <summary>
    /// Carries a progress position or a progress maximum.
    /// </summary>
    public class ProgressChangedEventArgs : EventArgs
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public ProgressChangedEventArgs(int progress)
        {
            Progress = progress;
        }

        public int Progress { get; private set; }
    }
}
