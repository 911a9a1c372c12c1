// Stand-in for the Act! SDK's Act.Shared (Act.Shared.Collections.ContextDictionary): the process scope that
// IxviVex.ActWebApi opens around each Web API call. Only the member the code calls.
using System;
using System.Collections.Generic;
using System.Threading;

namespace Act.Shared.Collections
{
    public static class ContextDictionary
    {
        private static readonly AsyncLocal<Dictionary<string, object>> current = new AsyncLocal<Dictionary<string, object>>();

        /// <summary>Opens a scope that names the user and the process for the calls made inside it; disposing it
        /// restores the scope that was current before. With inherit, the new scope starts from the current values.</summary>
        public static IDisposable CreateProcessScope(string userName, string processName, bool inherit)
        {
            var previous = current.Value;
            var values = inherit && previous != null ? new Dictionary<string, object>(previous) : new Dictionary<string, object>();
            values["UserName"] = userName;
            values["ProcessName"] = processName;
            current.Value = values;
            return new Scope(previous);
        }

        private sealed class Scope : IDisposable
        {
            private readonly Dictionary<string, object> previous;
            private bool disposed;

            public Scope(Dictionary<string, object> previous) { this.previous = previous; }

            public void Dispose()
            {
                if (disposed) return;
                disposed = true;
                current.Value = previous;
            }
        }
    }
}
