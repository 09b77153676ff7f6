/*
 * RTPCStatus carries the version and the two running flags read from the RTPC; RTPCStatusInfo is
 * one displayed check row.
 */
namespace TeltaDex.Modules.SubModules.RemoteApps.Apps.MRTD.Models
{
    public class RTPCStatus
    {
        public string RTPCVersion { get; set; }
        public bool MRTDStatus { get; set; }
        public bool DRTDStatus { get; set; }
    }

    public class RTPCStatusInfo
    {
        /// <summary>
        /// 核查项Title
        /// </summary>
        public string Title { get; set; }
        /// <summary>
        /// 核查项message
        /// </summary>
        public string Message { get; set; }

        /// <summary>
        /// 核查项tip
        /// </summary>
        public string Tip { get; set; }

        /// <summary>
        /// Null when the row has no pass or fail, as for the version row; otherwise it holds the
        /// running flag of the service.
        /// </summary>
        public bool? Result { get; set; }

    }
}
