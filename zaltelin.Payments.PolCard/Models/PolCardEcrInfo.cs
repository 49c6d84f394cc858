/*
 * Register identity sent as Hello tags. Each string must be non-blank printable ASCII, and
 * ModificationDate is written as yyyy/MM/dd HH:mm:ss.
 */
using System;

namespace zaltelin.Payments.PolCard.Models
{
    public sealed class PolCardEcrInfo
    {
        public string ApplicationName { get; set; }

        public string ManufacturerName { get; set; }

        public string ApplicationVersion { get; set; }

        public DateTime ModificationDate { get; set; }

        public string ProtocolVersion { get; set; }
    }
}
