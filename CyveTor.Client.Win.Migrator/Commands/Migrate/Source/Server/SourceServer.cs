/*
 * Holds one server row of the old database in flattened form. The server's own fields come first,
 * then the client certificate's fields with the ServerClientCertificate_ prefix, then the schedule
 * configuration's fields with the ScheduleConfiguration_ prefix. Unlike SourceServerDocument, its
 * id is an int, Version is required, Status is an int? and the two submit times and the join time
 * cannot be null. It also lacks the join check-failed flag, the downloading status and the
 * certificate expiration time. Every schedule value is an int?, so any of them may be absent.
 */
using System;

namespace CyveTor.Client.Win.Migrator.Commands.Migrate.Source.Server
{
    public class SourceServer
    {
        /// <summary>
        /// This is an int row id; the document form has a string Id beside an int ServerId instead.
        /// </summary>
        public int Id { get; set; }
        public string DocumentType { get; set; }
        public int Version { get; set; }
        public string OwnerName { get; set; }
        public string OwnerEmail { get; set; }
        public string PublicAddress { get; set; }
        public string PrivateKey { get; set; }
        public string PublicKey { get; set; }
        public int? Status { get; set; }
        public DateTime LastSubmitDatetime { get; set; }
        public DateTime LastSubmitDatetimeAllLocal { get; set; }
        public DateTime LastJoinDatetime { get; set; }
        public string RemoteId { get; set; }
        public string ServerClientCertificate_TagGroupSigningPublicKeyXml { get; set; }
        public string ServerClientCertificate_ServerUid { get; set; }
        public string ServerClientCertificate_ClientUid { get; set; }
        public string ServerClientCertificate_ClientEmail { get; set; }
        public string ServerClientCertificate_AdvertisedPublicServerAddress { get; set; }
        public string ServerClientCertificate_ServerPublicKeyXml { get; set; }
        public DateTime? ServerClientCertificate_CertificateCreatedDatetime { get; set; }
        public string ServerClientCertificate_Base64Signature { get; set; }
        public string ScheduleConfiguration_DocumentType { get; set; }
        public int? ScheduleConfiguration_Version { get; set; }
        public int? ScheduleConfiguration_SyncScheduleHourOfDay { get; set; }
        public int? ScheduleConfiguration_SyncScheduleFrequencyDays { get; set; }
        public int? ScheduleConfiguration_TryAgainHours { get; set; }
        public int? ScheduleConfiguration_DeletedPeriodDays { get; set; }
        public int? ScheduleConfiguration_AutomaticSyncOff { get; set; }
        public int? ScheduleConfiguration_AutomaticSyncOn { get; set; }
        public int? ScheduleConfiguration_SyncEveryScheduleHours { get; set; }
        public int? ScheduleConfiguration_TimeFrameFrom { get; set; }
        public int? ScheduleConfiguration_TimeFrameTo { get; set; }
        public int? ScheduleConfiguration_IsUsingTimeFrame { get; set; }
        public int? ScheduleConfiguration_IsPausable { get; set; }
        public int? ScheduleConfiguration_HasSuspend { get; set; }
        public int? ScheduleConfiguration_AbsenceDetectionCycleMilliseconds { get; set; }
        public int? ScheduleConfiguration_StartSupendingAfterLockingScreenMilliseconds { get; set; }
    }
}
