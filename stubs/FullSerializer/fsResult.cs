// Stand-in for the FullSerializer library: the result of a (de)serialization step.
using System;

namespace FullSerializer
{
    public struct fsResult
    {
        string m_error;

        public static readonly fsResult Success = new fsResult();
        public static fsResult Fail(string message) { return new fsResult { m_error = message ?? "failed" }; }

        public bool Succeeded { get { return m_error == null; } }
        public bool Failed { get { return m_error != null; } }
        public string FormattedMessages { get { return m_error ?? string.Empty; } }

        /// <summary>Throws when the step failed.</summary>
        public fsResult AssertSuccess()
        {
            if (Failed) throw new Exception(m_error);
            return this;
        }
    }
}
