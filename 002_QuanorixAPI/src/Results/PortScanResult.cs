/*
 * Lists the port names found by a scan; the list is empty by default.
 */
using System;
using System.Collections.Generic;
using Quanorix.API.Communication;

namespace Quanorix.API.Results
{
    public class PortScanResult : BaseResult
    {
        public List<string> Ports { get; set; } = new List<string>();

        public PortScanResult()
        { }
        public PortScanResult(List<string> ports)
        {
            // The given list is stored as is, so it is shared with the caller.
            Ports = ports;
        }
        public PortScanResult(ErrorMessage errorMessage) : base(errorMessage)
        { }
        public PortScanResult(Exception ex) : base(ex)
        { }
    }
}
