/*
 * Holds the system-wide settings as one serializable record, with ListAlertColor as the element
 * type of its alert color list. The constructor gives some members starting values: several text
 * settings start empty, a few numbers get fixed defaults, and the list is created so it can be
 * appended to at once. Any member the constructor does not touch keeps the language default: false
 * for flags, zero for numbers, DateTime.MinValue for dates and null for strings, so those strings
 * need null checks.
 */
using System;
using System.Collections.Generic;

namespace GalsaRel.LobbyCentral.AppServer.Remoting.DataStruct
{
    /// <summary>
    /// One entry of ListAlertColors, pairing a minute count with a color code string; nothing here
    /// checks that the minutes are positive or that the code is well formed.
    /// </summary>
    [Serializable]
    public class  ListAlertColor
    {
        public int Id { get; set; }
        public int Minutes { get; set; }
        public string ColorCode { get; set; }
    }
    [Serializable]
    public class SystemDataDS:BaseDS
    {

	    public int UserActivityToRetain { get; set; }
        public string PersonDescriptor { get; set; }
        public bool UseCPGuard { get; set; }
        public bool AllowIM { get; set; }
        public string CompanyName { get; set; }
        public string UpdateLocation { get; set; }
        public string DbVersion { get; set; }
        public string SmtpServer { get; set; }
        public bool SmtpAuth { get; set; }
        public string SmtpUser { get; set; }
        public string SmtpPass { get; set; }
        public string LcWebURL { get; set; }
        public string AttachemntDirectory { get; set; }
        /// <summary>
        /// Neither reservation time is set by the constructor, so both start at DateTime.MinValue
        /// until a real value is assigned.
        /// </summary>
        public DateTime ResvStartTime { get; set; }
        public DateTime ResvEndTime { get; set; }
        /// <summary>
        /// SlotDuration is not initialized and starts at 0, unlike ApptSlotInterval, which the
        /// constructor sets to 15.
        /// </summary>
        public int SlotDuration { get; set; }
        public string SMTPSender { get; set; }
        public bool ShowAdminWorkTimer { get; set; }
        public bool HideOtherService { get; set; }
        /// <summary>
        /// The constructor never assigns SMTPPort, so a new instance carries port 0 until a real
        /// value is set.
        /// </summary>
        public int SMTPPort { get; set; }
        public bool EnableTLS { get; set; }
        public int QueueRefreshInterval { get; set; }
        public bool UseSingleSignon { get; set; }
        public bool BreakDownServices { get; set; }
        public bool RequireCrossSellSelection { get; set; }
        public bool ShowHelpOnOpen { get; set; }
        public string DBSubVersion { get; set; }
        public bool EnableQTPlugin { get; set; }
        public bool HideCrossSell { get; set; }
        public bool HideReferrer { get; set; }
        public bool LobbyCentralUpdateMessageStatic { get; set; }
        public string InterestSectionTitle { get; set; }
        public bool SendQueueUpdateEmail { get; set; }
        public bool UseMultiCustomerTicketHandling { get; set; }
        public string CSS { get; set; }
        public string InterestColHeader1 { get; set; }
        public string InterestColHeader2 { get; set; }
        public string InterestColHeader3 { get; set; }
        public string InterestColHeader4 { get; set; }
        /// <summary>
        /// MaxTicketNumber, CallQueueReminder and NotificationMethod start at 0, and no range is
        /// enforced on them here.
        /// </summary>
        public Int32 MaxTicketNumber { get; set; }
        public Int32 CallQueueReminder { get; set; }
        public Int32 NotificationMethod { get; set; }
        public bool InternalCustomerNumberRequired { get; set; }
        public bool UsersJoinQueue { get; set; }
        public bool KeepChatOnTop { get; set; }
        public bool SendSMSToUsers { get; set; }
        /// <summary>
        /// TwilioPhoneNumber, TwilioAccountSID and TwilioToken stay null on a new instance, whereas
        /// OLSSubscriberID and OLSToken start as empty strings.
        /// </summary>
        public string TwilioPhoneNumber { get; set; }
        public string TwilioAccountSID { get; set; }
        public string TwilioToken { get; set; }
        public bool DisableAppointmentCheckIn { get; set; }
        public bool DisableVisitorCenter { get; set; }
        public bool SendWorkTicketNotification { get; set; }
        public bool ShowAllUsersAtLocation { get; set; }
        public bool HideAccountNumberField { get; set; }
        public bool HideInternalCustomerNumberField { get; set; }
        public CardreaderType CardReaderOption { get; set; }
        public int PasswordExpireDays { get; set; }
        public string OLSSubscriberID { get; set; }
        public string OLSToken { get; set; }
        public int RepeatNotification { get; set; }
        public bool HideLoggedOutUsers { get; set; }
        public bool DisableCFValidationEdit { get; set; }
        public int NotificationCountSupervisor { get; set; }
        public int NotificationCountUser{ get; set; }
        public bool MaskCustNameEmails { get; set; }
        public bool IncludeCustomFieldsInEmail { get; set; }
        /// <summary>
        /// Created empty in the constructor, so a new instance can be enumerated or appended to
        /// without a null check.
        /// </summary>
        public List<ListAlertColor> ListAlertColors { get; set; }
        public int RepeatODAlert { get; set; }
        public bool AllowCustomerNotification { get; set; }
        public bool SortByOriginalTimeIn { get; set; }
        public bool AssignKioskCustomer { get; set; }
        public bool DisableHelpCard { get; set; }
        public OperationMode OperationMode { get; set; }
        public bool CloseAfterCheckIn { get; set; }
        public string ExchangeServerURL { get; set; }
        public string ImpersonateUser { get; set; }
        public string ImpersonatePassword { get; set; }
        public bool ShowAllAssignUsers { get; set; }
        public int ApptSlotInterval { get; set; }
        public bool ShowVisitorByQueue { get; set; }
        public bool UseLastNameFirst { get; set; }
        public bool NotifyOnDelete { get; set; }
        public bool CombineQueues { get; set; }
        public string QMonitorAdFolder { get; set; }
        public string ImageCaptureFolder { get; set; }
        /// <summary>
        /// Assigns only the listed members; for example a fresh instance has UserActivityToRetain
        /// 90, PasswordExpireDays 90, QueueRefreshInterval 30, ApptSlotInterval 15,
        /// CardReaderOption None and PersonDescriptor "Customer", while CompanyName, DbVersion and
        /// UpdateLocation remain null.
        /// </summary>
        public SystemDataDS()
        {
		    UserActivityToRetain = 90;
            ExchangeServerURL = "";
            ImpersonateUser = "";
            ImpersonatePassword = "";
            ApptSlotInterval = 15;
            // New settings start in Customer operation mode.
            OperationMode = OperationMode.Customer;
            AttachemntDirectory = "";
            ListAlertColors = new List<ListAlertColor>();
            ExchangeServerURL = "";
            OLSSubscriberID ="";
            OLSToken ="";
            CardReaderOption = CardreaderType.None;
            SmtpUser = "";
            SmtpServer = "";
            SMTPSender = "";
            SmtpPass = "";
            PasswordExpireDays = 90;
            QueueRefreshInterval = 30;
            PersonDescriptor = "Customer";
            LcWebURL = "";
            CSS = "";
            QMonitorAdFolder = "";
            ImageCaptureFolder = "";
        }

    }
}
