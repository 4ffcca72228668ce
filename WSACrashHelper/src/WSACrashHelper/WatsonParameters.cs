/*
 * Holds the values parsed from one crash file. The base class carries the fields both report kinds
 * share, and the concrete type decides the WER event type and which extra bucket parameters are
 * set.
 */
using System;
using System.Runtime.Serialization;

namespace WSACrashHelper
{
    public abstract class WatsonParameters
    {
        public string? BuildFingerprint { get; set; }
        public string? ClientVersion { get; set; }
        public string? BuildABI { get; set; }
        public string? ProcessABI { get; set; }
        public string? AppName { get; set; }
        public string? AppVersion { get; set; }
    }

    public class WSA_Tombstone : WatsonParameters
    {
        /// <summary>
        /// Null when the file has no signal line.
        /// </summary>
        public uint? Signal { get; set; }
        public string? ModuleName { get; set; }
        /// <summary>
        /// Formatted as 0x plus uppercase hex, such as 0x4E2F0.
        /// </summary>
        public string? ModuleOffset { get; set; }
        public string? StackHash { get; set; }
    }

    public class WSA_ANR : WatsonParameters
    {
        public string? FirstStackHash { get; set; }
        public string? FirstStackLine { get; set; }
        public string? P9 { get; set; }
        public string? P10 { get; set; }
    }

    /// <summary>
    /// Thrown when a build fingerprint line is present but does not match the expected pattern.
    /// </summary>
    [Serializable]
    internal class WatsonParametersException : Exception
    {
        public WatsonParametersException()
        {
        }

        public WatsonParametersException(string? message) : base(message)
        {
        }

        public WatsonParametersException(string? message, Exception? innerException) : base(message, innerException)
        {
        }

        protected WatsonParametersException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
