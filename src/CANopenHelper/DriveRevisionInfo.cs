using System;

namespace ELLATRO.CANopenHelper
{
    /// <summary>
    /// One drive found by a scan: its node ID, its model's part number and its revisions as six
    /// hex digits (ARMAppRev is empty when the drive has no ARM application).
    /// </summary>
    public class DriveRevisionInfo
    {
        public byte NodeID { get; set; }

        public string PartNumber { get; set; }

        public string DSPAppRev { get; set; }

        public string ARMAppRev { get; set; }

        public string ARMBootRev { get; set; }
    }
}
