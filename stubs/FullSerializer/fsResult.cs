// Stand-in for FullSerializer's fsResult (success or failure with messages; written from src/'s callers).
using System;
using System.Collections.Generic;

namespace FullSerializer
{
    public struct fsResult
    {
        private bool _failed;
        private List<string> _messages;

        /// <summary>
        /// A default value is a success here, while a default FullSerializer fsResult is a failure.
        /// </summary>
        public static fsResult Success => default;
        public static fsResult Fail(string warning) => new fsResult { _failed = true, _messages = new List<string> { warning } };

        public static fsResult operator +(fsResult a, fsResult b)
        {
            if (b._messages == null && !b._failed) return a;
            if (a._messages == null && !a._failed) return b;
            var messages = new List<string>();
            if (a._messages != null) messages.AddRange(a._messages);
            if (b._messages != null) messages.AddRange(b._messages);
            return new fsResult { _failed = a._failed || b._failed, _messages = messages };
        }

        public bool Failed => _failed;
        public bool Succeeded => !_failed;
        public string FormattedMessages => _messages == null ? "" : string.Join(",\n", _messages);

        public fsResult AssertSuccessWithoutWarnings()
        {
            if (_failed || (_messages != null && _messages.Count > 0))
                throw new Exception(FormattedMessages);
            return this;
        }
    }
}
