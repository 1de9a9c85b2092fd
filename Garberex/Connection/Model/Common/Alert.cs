/*
 * Serializable alert with a message and its created_at time, kept as a raw string.
 */
using System;
using Garberex.Connection;
using Garberex.Const;

namespace Garberex.Connection.Model.Common {
    // ------------------------------------------------------------
    [Serializable]
    public class Alert {
        public string message;
        public string created_at;
    }
    // ------------------------------------------------------------
}
