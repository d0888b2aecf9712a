/*
 * Declares the shared enumerations used across the lobby system, plus one serializable class,
 * FieldRequirement, that pairs a FieldRequirementType with a FieldRequirementCondition and two
 * display flags. Most members have explicit integer values, so each name keeps its number even if
 * members are reordered, while renumbering changes what any stored integer maps to.
 */
using System;
using System.Linq;

namespace GalsaRel.LobbyCentral
{
    #region LookupTable Enumertions

    /// <summary>
    /// Reset is listed first but has the value 40, outside the 1 to 30 run of the other members, so
    /// declaration order and numeric order differ here; casting an int with no member, such as 35,
    /// still yields a LUTTableID, just one without a name.
    /// </summary>
    public enum LUTTableID : int
    {
        Reset = 40,
        UnavailableReasonCodes = 1,
        KioskMessages = 2,
        AccountTypeCode = 3,
        ReminderReason = 4,
        ServiceCategory = 5,
        CrossSell = 6,
        MobileProviders = 7,
        SystemOptions = 8,
        SpecialNeeds = 9,
        WebKiosk = 10,
        CrossSellCommentReasons = 11,
        VisitorKiosk = 12,
        UserPref = 13,
        RequiredRequestFields = 14,
        CustomExcelReports = 15,
        WebQMonitor = 16,
        RoutingRules = 17,
        AdSets = 18,
        AdMetaData = 19,
        AdMessages = 20,
        KioskLanguageNames = 21,
        KioskProfile = 22,
        NotificationEmailSubject = 23,
        GuestBadge = 24,
        Tasks = 25,
        DailyReport = 26,
        MonthlyReport = 27,
        QMonitorProfile = 28,
        CardCaptureProfile = 29,
        RestrictedAccess = 30,
    }

    #endregion

    public enum RuntimeModeType
    {
        ActiveEval = 0,
        ExpiredEval = 1,
        ActiveRegistered = 2,
        ActiveSDK = 3
    }

    /// <summary>
    /// The numbers follow no workflow order: Appointment is 5 and All is 6, while Editing (7), the
    /// call states (8, 9) and Appointment_Pending_Approval (10) come after All.
    /// </summary>
    public enum RequestStatusType
    {
        Pending = 0,
        InService = 1,
        Completed = 2,
        Abandonded = 3,
        Void = 4,
        Appointment = 5,
        All = 6,
        Editing = 7,
        Pending_Call = 8,
        Working_Call = 9,
        Appointment_Pending_Approval = 10
    }

    public enum LoginStatus
    {
        LoggedOut = 0,
        Available = 1,
        InService = 2,
        Unavailable = 3,
        Lunch = 4,
        Login = 5,
        InWork = 6,
        Custom = 7,
        Online = 8
    }

    public enum NotifyType
    {
        NewRequest = 0,
        Critical = 1,
        Appointment = 2,
        Visitor = 3
    }

    public enum TicketActionType
    {
        Working = 0,
        Completed = 1,
        Transferred = 2,
        Returned = 3,
        Abandoned = 4,
        Comment = 5,
        AddService = 6,
        AgentTransfer = 7
    }

    [Serializable]
    public enum OperationMode
    {
        Customer = 0,
        Visitor = 1,
        EventCheckIn = 2
    }

    public enum QueueType
    {
        Lobby = 0,
        Call = 1,
        Global = 2,
        Workflow = 3
    }

    public enum BookingType
    {
        ManualApprove = 0,
        Automatic = 1
    }

    [Serializable]
    public enum AppointmentStatus
    {
        ApprovalNeeded = 0,
        Confirmed = 1,
        Deleted = 2,
        Canceled = 3
    }

    /// <summary>
    /// Names and numbers run in different orders: (int)CrossSellStatus.Column1 is 3 and Column3 is
    /// 0, so ordering by value gives Column3, Column2, Column4, Column1.
    /// </summary>
    public enum CrossSellStatus
    {
        Column3 = 0,
        Column2 = 1,
        Column4 = 2,
        Column1 = 3
    }

    public enum PermissionType
    {
        ReportManager = 0,
        Dashboard = 1,
        BroadcastMessage = 2,
        ExportData = 3,
        ViewServiceDescription = 4,
        DeleteReport = 5,
        UploadReport = 6,
        DownloadUpdate = 7,
        CustomerMerge = 8,
        EditPending = 9,
        IgnoreFIFORule = 10
    }

    public enum CustomerStatus
    {
        Inactive = 0,
        Active = 1,
        Purge = 2
    }

    [Serializable]
    public enum RuleType
    {
        CustomerFirstName = 0,
        CustomerLastName = 1,
        ServiceSelected = 2
    }

    [Serializable]
    public enum RuleCondition
    {
        EqualToCondition1 = 0,
        BetweenCondition1and2 = 1
    }

    [Serializable]
    public enum RuleAction
    {
        RouteToServiceID = 0,
        RouteToUserID = 1
    }

    public enum CustomFieldType
    {
        Text = 0,
        DropDown = 1,
        Multiline = 2,
        Radio = 3,
        Checkbox = 4,
        Email = 5,
        URL = 6,
        Numeric = 7,
        USPhone = 8
    }

    /// <summary>
    /// AtCheckInAndOut equals AtCheckIn | AtCheckOut (1 | 2 = 3), but the enum has no [Flags]
    /// attribute; combining the two members yields 3, which ToString prints as AtCheckInAndOut
    /// because it is a named member.
    /// </summary>
    public enum FieldRequirementCondition
    {
        None = 0,
        AtCheckIn = 1,
        AtCheckOut = 2,
        AtCheckInAndOut = 3
    }

    public enum FieldRequirementType
    {
        InternalCustomerID = 0,
        MiddleName = 1,
        DOB = 2,
        SSN = 3,
        Addres = 4,
        City = 5,
        State = 6,
        Zip = 7,
        Phone = 8,
        Mobile = 9,
        Email = 10,
        ScanID = 11,
        MobileProvider = 12
    }

    /// <summary>
    /// Describes one customer field's requirement: Field picks the data item, Condition says at
    /// which step it is required, and AllowNA and HideField are independent switches stored beside
    /// them.
    /// </summary>
    [Serializable]
    public class FieldRequirement
    {
        public FieldRequirementType Field { get; set; }
        public FieldRequirementCondition Condition { get; set; }
        public bool AllowNA { get; set; }
        public bool HideField { get; set; }

        /// <summary>
        /// The properties keep their defaults: Field is InternalCustomerID (0), Condition is None
        /// (0), and both flags are false.
        /// </summary>
        public FieldRequirement()
        {
        }
    }

    public enum GeneralExceptionType
    {
        Exception = 0,
        SQLException = 1
    }

    /// <summary>
    /// Severity falls as the number rises, from CRITICAL at 0 to DEBUG at 3, so a test such as
    /// level &lt;= WARNING matches CRITICAL and WARNING only.
    /// </summary>
    public enum LoggingLevelType
    {
        CRITICAL = 0,
        WARNING = 1,
        INFORMATION = 2,
        DEBUG = 3
    }

    public enum SystemTransactionActivityType
    {
        None = 0,                   // Logging for particular activity turned off
        RequestDeleted = 1,         // Request Manager: Request was deleted from tracking
        RequestModified = 2,        // Request Manager: Request was modified
        UserDeleted = 3,            // User Manager: User was deleted
        UserPasswoordChange = 4,    // User Manager: Users password was changed
        CustomerProfileChange = 5,  // Customer Manager: Customer profile was changed
        CustomerDeleted = 6,        // Customer Manager: Customer profile was deleted
    }

    public enum SystemTransactionAuditType
    {
        Security = 0,       // Security
        Information = 1,    // Informational
        Configuration = 2,  // Configuration
        Error = 3           // Error
    }

    /// <summary>
    /// All is -1, apart from the real states Inactive (0) and Active (1), so it can never be
    /// mistaken for either of them.
    /// </summary>
    public enum GeneralStatusType
    {
        All = -1,
        Inactive = 0,
        Active = 1
    }

    /// <summary>
    /// Repeats the GeneralStatusType numbering for All, Inactive and Active, and adds Suspended,
    /// SoftDelete and HardDelete as 2 to 4.
    /// </summary>
    public enum UserStatusType
    {
        All = -1,
        Inactive = 0,
        Active = 1,
        Suspended = 2,
        SoftDelete = 3,
        HardDelete = 4
    }

    public enum UserLevelType
    {
        LCSystemComponent = 0,
        User = 1,
        Supervisor = 2,
        Admin = 3,
        Limited_User = 4,
        AdminLow = 5
    }

    public enum ScreenTypeID
    {
        RequestOnly = 0,
        KioskOnly = 1,
        MobileOnly = 2,
        WorkRecord = 3,
        AllRequestEntry = 4,
        Customer = 5
    }

    /// <summary>
    /// No values are given, so the members number 0 to 3 in declaration order (LDASH = 0, LDEV =
    /// 3); inserting a member before the end renumbers every member after it.
    /// </summary>
    public enum MODULES
    {
        LDASH,
        LCAM,
        LXSELL,
        LDEV
    }
}
