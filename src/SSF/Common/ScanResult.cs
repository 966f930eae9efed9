using System;
namespace IXVEVO.SSF.Common
{
    public class ScanResult
    {
        public DateTime ResultDate { get; set; }

        /// <summary>
        /// ResultCache.Compare uses this value; a higher value means further along.
        /// </summary>
        public int Progress { get; set; }

        public object Result { get; set; }
    }
}
