/*
 * Serializable system-wide settings covering company identity, mail server, reservations,
 * notifications, queues, kiosk and card reader options, and various service account strings.
 * Initializers give every string property an empty string except PersonDescriptor, which starts as
 * "Customer", and set a few numeric defaults, so a new instance has no null strings.
 * ListAlertColors starts as an empty list.
 */
using System;
using System.Collections.Generic;

namespace GalsaRel.LobbyCentral.AppServer.Remoting.DataStruct
{
    [Serializable()]
    public class SystemDataModel : BaseDS
    {
        public string CompanyName { get; set; } = "";
        public string PersonDescriptor { get; set; } = "Customer";
        public string UpdateLocation { get; set; } = "";
        public string DbVersion { get; set; } = "";
        /// <summary>
        /// Boolean settings here have no initializers, so every switch starts false.
        /// </summary>
        public bool UseCPGuard { get; set; }
        public bool AllowIM { get; set; }
        public bool SmtpAuth { get; set; }
        public string SmtpServer { get; set; } = "";
        public string SmtpUser { get; set; } = "";
        public string SmtpPass { get; set; } = "";
        public string LcWebURL { get; set; } = "";
        /// <summary>
        /// SlotDuration has no initializer and starts at zero, unlike ApptSlotInterval, which
        /// defaults to 15.
        /// </summary>
        public int SlotDuration { get; set; }
        /// <summary>
        /// ResvStartTime and ResvEndTime both start at the same fixed early date, so a new instance
        /// has a zero-length reservation window until both are set.
        /// </summary>
        public DateTime ResvStartTime { get; set; } = new DateTime(1900, 1, 1);
        public DateTime ResvEndTime { get; set; } = new DateTime(1900, 1, 1);
        public string AttachemntDirectory { get; set; } = "";
        public bool ShowAdminWorkTimer { get; set; }
        public bool HideOtherService { get; set; }
        public int SMTPPort { get; set; }
        public bool EnableTLS { get; set; }
        public bool UseSingleSignon { get; set; }
        public bool BreakDownServices { get; set; }
        public bool RequireCrossSellSelection { get; set; }
        public bool ShowHelpOnOpen { get; set; }
        public bool EnableQTPlugin { get; set; }
        public bool HideCrossSell { get; set; }
        public bool HideReferrer { get; set; }
        public bool LobbyCentralUpdateMessageStatic { get; set; }
        public string SMTPSender { get; set; } = "";
        public bool SendQueueUpdateEmail { get; set; }
        /// <summary>
        /// QueueRefreshInterval defaults to 30, and no unit is given here.
        /// </summary>
        public int QueueRefreshInterval { get; set; } = 30;
        public bool UseMultiCustomerTicketHandling { get; set; }
        /// <summary>
        /// MaxTicketNumber starts at zero with no initializer.
        /// </summary>
        public int MaxTicketNumber { get; set; }
        public string DBSubVersion { get; set; } = "";
        public string InterestSectionTitle { get; set; } = "";
        public int CallQueueReminder { get; set; }
        /// <summary>
        /// NotificationMethod is a plain int code, not an enum, and starts at zero.
        /// </summary>
        public int NotificationMethod { get; set; }
        public string CSS { get; set; } = "";
        public string InterestColHeader1 { get; set; } = "";
        public string InterestColHeader2 { get; set; } = "";
        public string InterestColHeader3 { get; set; } = "";
        public string InterestColHeader4 { get; set; } = "";
        public bool InternalCustomerNumberRequired { get; set; }
        public bool UsersJoinQueue { get; set; }
        public bool KeepChatOnTop { get; set; }
        public bool SendSMSToUsers { get; set; }
        /// <summary>
        /// The three Twilio strings start empty; this class does not check that they are filled in
        /// together.
        /// </summary>
        public string TwilioPhoneNumber { get; set; } = "";
        public string TwilioAccountSID { get; set; } = "";
        public string TwilioToken { get; set; } = "";
        public bool DisableAppointmentCheckIn { get; set; }
        public bool DisableVisitorCenter { get; set; }
        public bool SendWorkTicketNotification { get; set; }
        public bool ShowAllUsersAtLocation { get; set; }
        /// <summary>
        /// CardReaderOption starts explicitly at CardreaderType.None.
        /// </summary>
        public CardreaderType CardReaderOption { get; set; } = CardreaderType.None;
        public bool HideAccountNumberField { get; set; }
        public bool HideInternalCustomerNumberField { get; set; }
        /// <summary>
        /// RepeatNotification, RepeatODAlert, NotificationCountSupervisor and NotificationCountUser
        /// are ints with no initializers, so they start at zero.
        /// </summary>
        public int RepeatNotification { get; set; }
        public bool HideLoggedOutUsers { get; set; }
        /// <summary>
        /// PasswordExpireDays and UserActivityToRetain both default to 90.
        /// </summary>
        public int PasswordExpireDays { get; set; } = 90;
        public bool DisableCFValidationEdit { get; set; }
        public int NotificationCountSupervisor { get; set; }
        public int NotificationCountUser { get; set; }
        public bool MaskCustNameEmails { get; set; }
        public string OLSSubscriberID { get; set; } = "";
        public string OLSToken { get; set; } = "";
        public bool IncludeCustomFieldsInEmail { get; set; }
        public int RepeatODAlert { get; set; }
        /// <summary>
        /// ListAlertColors is created empty by its initializer, so callers can add entries without
        /// a null check; each entry pairs a minute count with a color code.
        /// </summary>
        public List<ListAlertColorModel> ListAlertColors { get; set; } = new List<ListAlertColorModel>();

        public bool AllowCustomerNotification { get; set; }
        public bool SortByOriginalTimeIn { get; set; }
        public bool AssignKioskCustomer { get; set; }
        public int UserActivityToRetain { get; set; } = 90;
        public bool DisableHelpCard { get; set; }
        public bool CloseAfterCheckIn { get; set; }
        /// <summary>
        /// Defaults to Customer mode.
        /// </summary>
        public OperationMode OperationMode { get; set; } = OperationMode.Customer;
        public string ExchangeServerURL { get; set; } = "";
        public string ImpersonateUser { get; set; } = "";
        public string ImpersonatePassword { get; set; } = "";
        /// <summary>
        /// ApptSlotInterval defaults to 15 and MaxAppointmentPerSlot to 1, so a new instance allows
        /// one appointment per slot.
        /// </summary>
        public int ApptSlotInterval { get; set; } = 15;
        public bool ShowAllAssignUsers { get; set; }
        public string QMonitorAdFolder { get; set; } = "";
        public bool ShowVisitorByQueue { get; set; }
        public string ImageCaptureFolder { get; set; } = "";
        public bool UseLastNameFirst { get; set; }
        public int MaxAppointmentPerSlot { get; set; } = 1;
        public bool NotifyOnDelete { get; set; }
        public bool CombineQueues { get; set; }
    }
}
