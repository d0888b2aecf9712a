/*
 * Keeps table names, key column names and parameterized SQL Server statements as string constants,
 * grouped into nested classes by table or feature, so callers refer to them by path, such as
 * TableSchema.PREPARED_STATEMENTS.RUSER.SELECT. Nothing here holds state or runs a query. The
 * calling code supplies a connection and must bind every @name placeholder a statement uses before
 * executing it. Several queries treat 0 or -1 in a filter parameter as "match everything", and
 * which of the two applies differs from statement to statement.
 */
namespace GalsaRel.LobbyCentral.AppServer.Remoting.Database
{
    public class TableSchema
    {
    #region Table_Schema

        /// <summary>
        /// Each of the three classes in this region pairs a table name with its key column name.
        /// Instances carry no data, since both values are constants read through the type.
        /// </summary>
        public class USER
        {
            public const string TABLENAME = "tblUser";
            public const string PRIMARYKEY = "userID";

            public USER()
            {

            }
        }

        public class REQUEST
        {
            public const string TABLENAME = "tblRequest";
            public const string PRIMARYKEY = "requestID";

            public REQUEST()
            {

            }
        }

        public class CUSTOMER
        {
            public const string TABLENAME = "tblCustomer";
            public const string PRIMARYKEY = "customerID";

            public CUSTOMER()
            {
            }
        }
    #endregion
    #region Prepared Statements

        /// <summary>
        /// Every statement below uses named @ parameters rather than splicing values into the text.
        /// A statement runs correctly only when each placeholder it names is bound, including
        /// placeholders that appear only inside an OR.
        /// </summary>
        public class PREPARED_STATEMENTS
        {
            public PREPARED_STATEMENTS()
            {
            }

            public class RMESSAGE
            {
                /// <summary>
                /// The priority column is always written as the literal 0, so callers do not bind a
                /// priority. The listed column order must match the order of the VALUES entries.
                /// </summary>
                public const string INSERT = "INSERT INTO tblMessage (userFrom,userTo,message,dateTimeSent,priority,sessionID) VALUES(@userFrom,@userTo,@message,@dateTimeSent,0,@sessionID)";
                public const string DELETE = "DELETE FROM tblMessage WHERE messageID=@messageID";
                public const string GET_MESSAGE = "SELECT * FROM tblMessage WHERE messageID=@messageID";
                public const string GET_MESSAGES_BY_DATE = "SELECT * FROM tblMessage WHERE (@userTo=0 OR userTo=@userID) AND cast(CONVERT(varchar(8), dateTimeSent, 112) AS datetime) >= @startDate AND cast(CONVERT(varchar(8), dateTimeSent, 112) AS datetime) <= @endDate ORDER BY dateTimeSent";
                public const string GET_MESSAGES_BY_SESSION = "SELECT * FROM tblMessage WHERE sessionID=@sessionID";
                /// <summary>
                /// Returns one row per distinct sessionID, with the time, sender and recipient
                /// taken from a message of that session. The correlated TOP 1 subqueries have no
                /// ORDER BY, so the server decides which message of the session supplies those
                /// values.
                /// </summary>
                public const string GET_MESSAGE_LOG = "select distinct M.sessionID,(select top 1 dateTimeSent from tblMessage where sessionID=M.sessionID) as dateTimeSent,(select top 1 userFrom from tblMessage where sessionID=M.sessionID) as userFrom, (select top 1 userTo from tblMessage where sessionID=M.sessionID) as userTo from tblMessage AS M";


            }

            public class RACCOUNT
            {
                public const string SELECT = "SELECT * FROM tblAccount WHERE accountID=@accountID";
                public const string FIND_ACCOUNT = "SELECT * FROM tblAccount WHERE accountNumber=@accountNumber";
                /// <summary>
                /// Goes from the link table tblCustomerAccount out to both sides, giving one row
                /// per customer linked to the account number. The WHERE on A.accountNumber drops
                /// link rows whose account is missing.
                /// </summary>
                public const string SELECT_ACCOUNT_CUSTOMERS = "SELECT C.*, A.* FROM tblCustomerAccount AS CA LEFT JOIN tblCustomer AS C ON C.customerID = CA.customerID LEFT JOIN tblAccount AS A ON A.accountID=CA.accountID WHERE A.accountNumber=@accountNumber";
                /// <summary>
                /// Also joins tblLUT on accountType, so each account row carries the itemName of
                /// its type entry. itemName is NULL when no lookup row matches.
                /// </summary>
                public const string SELECT_CUSTOMER_ACCOUNTS = "SELECT C.*, A.*, L.itemName FROM tblCustomerAccount AS CA LEFT JOIN tblCustomer AS C ON C.customerID = CA.customerID LEFT JOIN tblAccount AS A ON A.accountID=CA.accountID LEFT JOIN tblLUT AS L ON L.lutID = A.accountType WHERE C.customerID=@customerID";
                /// <summary>
                /// VALUES without a column list fills the table's non-identity columns in their
                /// declared order, so this text depends on tblAccount having exactly accountNumber
                /// then accountType. The same holds for every other INSERT in this file that lacks
                /// a column list.
                /// </summary>
                public const string INSERT = "INSERT INTO tblAccount VALUES(@accountNumber,@accountType)";
                public const string UPDATE = "UPDATE tblAccount set accountNumber = @accountNumber, accountType=@accountType WHERE accountID=@accountID";
                /// <summary>
                /// The if-not-exists guard makes a repeated call for the same customer and account
                /// a no-op instead of inserting a second link row. Note the positional order:
                /// accountID comes first and customerID second.
                /// </summary>
                public const string INSERT_CUSTOMER_ACCOUNT = "if not exists(select * from tblCustomerAccount WHERE customerID=@customerID and accountID=@accountID) BEGIN INSERT INTO tblCustomerAccount VALUES(@accountID,@customerID) END";
                public const string DELETE_ACCOUNT = "DELETE FROM tblAccount WHERE accountID = @accountID";
                public const string DELETE_CUSTOMER_ACCOUNT = "DELETE FROM tblCustomerAccount WHERE accountID=@accountID and customerID=@customerID";
            }

            public class RVISITOR
            {
                public const string SELECT = "SELECT * FROM tblVisitor WHERE visitorID=@visitorID";
                public const string GET_VISITS_ALL_LOCATIONS = "SELECT L.locationName, V.*, CO.*, C.firstName, C.lastName, C.middleName,(C.firstName + ' ' + C.lastName) AS visitorName, (U.firstName + ' ' + U.lastName) AS employeeName FROM tblVisitor AS V LEFT JOIN tblCustomer AS C ON C.customerID = V.customerID LEFT JOIN tblCompany AS CO ON CO.companyID=C.companyID LEFT JOIN tblUser AS U ON U.userID = V.hostEmployee LEFT JOIN tblLocation AS L ON L.locationID = V.locationID WHERE ((V.visitDate >= @startDate AND v.visitDate < @endDate + 1) OR (V.scheduledDateTime >= @startDate AND v.scheduledDateTime < @endDate + 1)) ORDER BY V.timeIn";
                /// <summary>
                /// Same as GET_VISITS_ALL_LOCATIONS except for the extra V.locationID filter, so a
                /// change to one of these two queries usually belongs in the other as well.
                /// </summary>
                public const string GET_VISITS = "SELECT L.locationName, V.*, CO.*, C.firstName, C.lastName, C.middleName,(C.firstName + ' ' + C.lastName) AS visitorName, (U.firstName + ' ' + U.lastName) AS employeeName FROM tblVisitor AS V LEFT JOIN tblCustomer AS C ON C.customerID = V.customerID LEFT JOIN tblCompany AS CO ON CO.companyID=C.companyID LEFT JOIN tblUser AS U ON U.userID = V.hostEmployee  LEFT JOIN tblLocation AS L ON L.locationID = V.locationID WHERE ((V.visitDate >= @startDate AND v.visitDate < @endDate + 1) OR (V.scheduledDateTime >= @startDate AND v.scheduledDateTime < @endDate + 1)) AND V.locationID=@locationID ORDER BY V.timeIn";
                /// <summary>
                /// Fifteen positional values must line up with tblVisitor's non-identity columns in
                /// declared order. The same column set appears in UPDATE below, keyed by visitorID.
                /// </summary>
                public const string INSERT = "INSERT INTO tblVisitor VALUES(@locationID,@visitDate,@customerID,@timeIn,@timeSeen,@timeOut,@scheduledDateTime,@visitReason,@status,@hostEmployee,@hostStatus,@createdBy, @isPrivate,@imageData,@badgeNumber)";
                public const string UPDATE = "UPDATE tblVisitor SET locationID=@locationID,visitDate=@visitDate,customerID=@customerID,timeIn=@timeIn,timeSeen=@timeSeen,timeOut=@timeOut,scheduledDateTime=@scheduledDateTime,visitReason=@visitReason,status=@status,hostEmployee=@hostEmployee,hostStatus=@hostStatus, createdBy=@createdBy, isPrivate=@isPrivate, imageData=@imageData, badgeNumber=@badgeNumber WHERE visitorID=@visitorID";
                public const string DELETE = "DELETE FROM tblVisitor WHERE visitorID=@visitorID";
            }
            public class RCOMPANY
            {
                public const string SELECT = "SELECT * FROM tblCompany WHERE companyID=@companyID";
                public const string SELECT_ALL = "SELECT * FROM tblCompany ORDER BY companyName";
                public const string FIND_COMPANY = "SELECT * FROM tblCompany WHERE companyName = @companyName";
                /// <summary>
                /// Prefix search: a value such as "Ac" matches any company name that begins with
                /// "Ac". Any % or _ in the bound value acts as a LIKE wildcard, not as a literal
                /// character.
                /// </summary>
                public const string FIND_COMPANIES = "SELECT * FROM tblCompany WHERE companyName LIKE @companyName + '%' ORDER BY companyName";

                /// <summary>
                /// Because of the LEFT JOIN, a company with no customers still returns one row,
                /// with its customer columns NULL.
                /// </summary>
                public const string SELECT_CUSTOMERS_BY_COMPANY = "SELECT CO.*, C.* FROM tblCompany AS CO LEFT JOIN tblCustomer AS C ON C.companyID=CO.companyID WHERE CO.companyID=@companyID";
                public const string INSERT = "INSERT INTO tblCompany VALUES(@companyName)";
                public const string UPDATE = "UPDATE tblCompany SET companyName=@companyName WHERE companyID=@companyID";
                public const string DELETE = "DELETE FROM tblCompany WHERE companyID=@companyID";
                /// <summary>
                /// A nonzero count means customers still reference the company.
                /// </summary>
                public const string IN_USE = "SELECT COUNT(companyID) FROM tblCustomer WHERE companyID=@companyID";


            }
            public class RUSER
            {
                public const string SELECT = "SELECT * FROM tblUser WHERE userID=@userID";
                /// <summary>
                /// activityTimestamp is the newest tblUserStatus time for each user, found by the
                /// TOP 1 ... ORDER BY DESC subquery. It is NULL for users who have no status rows.
                /// </summary>
                public const string SELECT_ALL = "SELECT U.*, L.locationName, (SELECT TOP 1 activityTimestamp FROM tblUserStatus WHERE userID=U.userID ORDER BY activityTimestamp DESC) AS activityTimestamp FROM tblUser AS U LEFT JOIN tblLocation AS L ON L.locationID=U.locationID ORDER BY userName";
                public const string SELECT_ALL_BYSTATUS = "SELECT * FROM tblUser WHERE status=@status ORDER BY userName";
                public const string SELECT_ALL_BYLOCATION = "SELECT (SELECT COUNT(*) FROM tblQueue as CQ RIGHT JOIN tblUserQueue as UQ ON UQ.userID=U.userID AND uq.queueID=CQ.queueID WHERE CQ.locationID = U.locationID ) as queueAccessCount, U.*, L.locationName, (SELECT TOP 1 activityTimestamp FROM tblUserStatus WHERE userID=U.userID ORDER BY activityTimestamp DESC) AS activityTimestamp FROM tblUser AS U LEFT JOIN tblLocation AS L ON L.locationID=U.locationID WHERE (U.locationID=@locationID OR @locationID=0) ORDER BY userName";
                public const string GET_USERS_LOGGED_INTO_LOCATION = "SELECT U.userID, u.username, U.firstName, U.lastName, L.locationName, ISNULL((SELECT TOP 1 statusID FROM tblUserStatus WHERE userID=U.userID AND locationID=@locationID ORDER BY activityTimestamp DESC), 0) AS loginStatus FROM tblUser AS U LEFT JOIN tblLocation AS L ON L.locationID=U.locationID WHERE U.status = 1 And ( (U.locationID=@locationID OR @locationID=0) OR U.userID IN (SELECT TOP 1 userID FROM tblUserStatus WHERE userID=U.userID AND locationID=@locationID AND (statusID=1 OR statusID=2 OR statusID=3	) ORDER BY activityTimestamp DESC)) ORDER BY userName";

                /// <summary>
                /// These fields are static readonly rather than const. A const value is embedded in
                /// each referencing assembly when that assembly builds, so editing a const here
                /// requires those assemblies to be rebuilt, whereas these three values are read at
                /// run time. The WHERE clause needs US.locationID &gt; 0, so users with no status
                /// row are dropped despite the LEFT JOIN. The ISNULL calls replace missing location
                /// names, custom status and timestamps with fixed defaults.
                /// </summary>
                public static readonly string GET_USERS_WITH_LOGINSTATUS = "SELECT DISTINCT U.userID, U.username, U.firstName, U.lastName, ISNULL(L.locationID,0) as locationID, ISNULL(L.locationName, '') as locationName, ISNULL(US.statusID,0) as loginStatus, ISNULL(US.customStatus, '') as customStatus, ISNULL(US.activityTimestamp, '1/1/1900') as lastActivity FROM tblUser AS U LEFT JOIN tblUserStatus AS US ON US.userID = U.userID LEFT JOIN tblLocation AS L ON L.locationID = US.locationID WHERE (US.locationID = @locationID OR @locationID = 0) AND U.status = 1 AND US.locationID > 0";
                /// <summary>
                /// Returns one row per status row rather than per user. Rows are sorted by username
                /// with the newest activity first, so the first row seen for each user is their
                /// latest status.
                /// </summary>
                public static readonly string GET_USERS_WITH_LOGINSTATUS_ALL = "SELECT U.userID, U.username, U.firstName, U.lastName,US.activityTimestamp as lastActivity,ISNULL(US.statusID,0) as loginStatus, ISNULL(US.customStatus, '') as customStatus FROM tblUser AS U INNER JOIN tblUserStatus AS US ON US.userID = U.userID WHERE U.status = 1 ORDER BY username, lastActivity DESC";
                public const string GET_USER_BY_WINDOWS_LOGIN = "SELECT * FROM tblUser WHERE windowsLogin=@windowsLogin";
                public static readonly string GET_USER_BY_EMAIL = "SELECT * FROM tblUser WHERE email=@email";
                /// <summary>
                /// Matches only when both username and password are equal to the bound values. The
                /// stored password is compared as is, so the caller must bind it in the same form
                /// that INSERT and UPDATE wrote.
                /// </summary>
                public const string VALIDATE_USERACCOUNT = "SELECT * FROM tblUser WHERE username=@username AND password=@password";
                /// <summary>
                /// There is no WHERE clause, so every row in tblUserStatus gets the same status and
                /// timestamp.
                /// </summary>
                public const string LOGOUT_ALL_USERS = "UPDATE tblUserStatus SET statusID=@status,activityTimestamp=@activityTimestamp";
                /// <summary>
                /// Sixteen positional values, with the tenth filled by the literal 'true' rather
                /// than by a parameter. The order must match tblUser's non-identity columns. UPDATE
                /// below sets every other column but leaves that tenth column alone.
                /// </summary>
                public const string INSERT = "INSERT INTO tblUser VALUES(@userName,@password,@pwdChangeDate,@firstName,@lastName,@status,@locationID,@userLevel, @windowsLogin,'true',@email,@currentSessionID,@securityQuestion,@securityAnswer,@mobileNumber,@mobileCarrier)";
                public const string UPDATE = "UPDATE tblUser SET userName=@userName, password=@password, pwdChangeDate=@pwdChangeDate,firstName=@firstName,lastName=@lastName,status=@status,locationID=@locationID,userLevel=@userLevel, windowsLogin=@windowsLogin, email=@email, currentSessionID=@currentSessionID, securityQuestion=@securityQuestion, securityAnswer=@securityAnswer, mobileNumber=@mobileNumber, mobileCarrier=@mobileCarrier WHERE userID=@userID";
                public const string SELECT_BY_USERNAME = "SELECT * FROM tblUser WHERE username=@username";
                /// <summary>
                /// Substring search over username, first name and last name. For example, "an"
                /// matches any of those fields that contain "an" anywhere.
                /// </summary>
                public const string FIND_USERS = "SELECT U.*, L.locationName, (SELECT TOP 1 activityTimestamp FROM tblUserStatus WHERE userID=U.userID ORDER BY activityTimestamp DESC) AS activityTimestamp FROM tblUser AS U LEFT JOIN tblLocation AS L ON L.locationID=U.locationID WHERE U.username LIKE '%' + @searchString + '%' OR U.firstName LIKE '%' + @searchString + '%' OR U.lastName LIKE '%' + @searchString + '%' ORDER BY userName";

                public const string GET_LOCATION_USER_STATUSES = "SELECT L.locationName, U.*, US.locationID, US.customStatus, US.statusID, US.activityTimestamp	FROM tblUser AS U LEFT JOIN tblUserStatus AS US ON US.userID = U.userID LEFT JOIN tblLocation AS L ON L.locationID=US.locationID  WHERE U.status = 1 AND US.locationID = @locationID ORDER BY U.firstName, U.lastName";
                public const string GET_USER_STATUSES = "SELECT L.locationName, U.*, US.locationID, US.customStatus, US.statusID, US.activityTimestamp	FROM tblUser AS U LEFT JOIN tblUserStatus AS US ON US.userID = U.userID LEFT JOIN tblLocation AS L ON L.locationID=US.locationID WHERE U.status = 1 ORDER BY L.locationName, U.firstName, U.lastName";
                public const string GET_USER_STATUS_BY_QUEUE = "SELECT U.userID, U.username, U.firstName, U.lastName, US.locationID, US.customStatus, US.statusID, US.activityTimestamp	FROM tblUser AS U LEFT JOIN tblUserStatus AS US ON US.userID = U.userID WHERE U.status = 1 AND U.userID IN (SELECT userID from tblUserQueue WHERE queueID=@queueID) AND US.statusID >= 0  AND US.locationID = @locationID";
                public const string GET_USER_STATUS = "SELECT L.locationName, U.userID, U.username, U.firstName, U.lastName, US.locationID, US.statusID, US.activityTimestamp, US.customStatus FROM tblUser AS U LEFT JOIN tblUserStatus AS US ON US.userID = U.userID LEFT JOIN tblLocation AS L ON L.locationID=US.locationID WHERE U.userID = @userID AND US.locationID=@locationID ORDER BY US.activityTimestamp ";

                /// <summary>
                /// Deletes every status row the user has at that location, not just the newest one.
                /// </summary>
                public const string DELETE_USER_STATUS = "DELETE FROM tblUserStatus WHERE userID = @userID and locationID = @locationID";
                public const string INSERT_USER_STATUS = "INSERT INTO tblUserStatus (userID, locationID, statusID, activityTimestamp,customStatus) VALUES(@userID, @locationID, @status, @activityTimestamp,@customStatus)";

                public const string INSERT_USER_ACTIVITY = "INSERT INTO tblUserActivity (userID, locationID, statusID, activityTimestamp) VALUES(@userID, @locationID, @status, @activityTimestamp)";
                public const string DELETE_USER_ACTIVITY = "DELETE FROM tblUserActivity WHERE activityTimestamp < DATEADD(d,1,@startDate)";

                public const string GET_QUEUE_USERS_WITH_LOGINSTATUS = "SELECT U.userID, u.username, U.userlevel,U.firstName, U.lastName, L.locationID, L.locationName, ISNULL((SELECT TOP 1 statusID FROM tblUserStatus WHERE userID=U.userID AND locationID=Q.locationID ORDER BY activityTimestamp DESC), 0) AS loginStatus FROM tblUserQueue AS UQ LEFT JOIN tblUser AS U ON U.userID=UQ.userID LEFT JOIN tblQueue AS Q ON Q.queueID = UQ.queueID LEFT JOIN tblLocation AS L ON L.locationID = Q.locationID WHERE UQ.queueID = @queueID AND U.status = 1";
                public const string GET_LOCATION_USERS_WITH_LOGINSTATUS = "SELECT U.userID, u.username, U.userlevel,U.firstName, U.lastName, U.status, L.locationID, L.locationName, ISNULL((SELECT TOP 1 statusID FROM tblUserStatus WHERE userID=U.userID AND locationID=@locationID ORDER BY activityTimestamp DESC), 0) AS loginStatus FROM tblUser AS U LEFT JOIN tblLocation AS L ON L.locationID=U.locationID WHERE U.status = 1 AND ((U.locationID=@locationID OR @locationID=0) OR U.userID IN (SELECT SUBUQ.userID FROM tblUserQueue AS SUBUQ LEFT JOIN tblQueue AS SUBQ ON SUBQ.queueID=SUBUQ.queueID WHERE SUBQ.locationID=@locationID AND SUBUQ.userID=u.userID)) ORDER BY userName";
                /// <summary>
                /// A nonzero TOTAL_RECORDS means requests still name the user as createdBy.
                /// </summary>
                public const string USER_IN_USE = "SELECT COUNT(requestID) as TOTAL_RECORDS FROM tblRequest WHERE createdBy=@userID";
                public const string DELETE_USER = "DELETE FROM tblUser WHERE userID=@userID";
                public const string INSERT_USER_PERMISSION = "INSERT INTO tblUserPermission VALUES(@userID, @permissionID)";
                public const string DELETE_USER_PERMISSIONS = "DELETE FROM tblUserPermission WHERE userID=@userID";
                public const string GET_USER_PERMISSIONS = "SELECT * FROM tblUserPermission WHERE userID=@userID";
                /// <summary>
                /// Returns the distinct locations of the queues the user belongs to, which is
                /// separate from the user's home locationID.
                /// </summary>
                public const string GET_USER_LOCATIONS = "select distinct Q.locationID from tblUserQueue as UQ LEFT JOIN tblQueue as Q ON Q.queueID=UQ.queueID where uq.userID=@userID";
            }

            public class RSYSTEMDATA
            {
                public const string SELECT = "SELECT * FROM tblSystemData";
                /// <summary>
                /// There is no WHERE clause, so every row of tblSystemData receives these values.
                /// </summary>
                public const string WRITE = "UPDATE tblSystemData SET personDescriptor=@personDescriptor,useCPGuard=@useCPGuard,allowIM=@allowIM,updateLocation=@updateLocation,smtpServer=@smtpServer,smtpAuth=@smtpAuth,smtpUser=@smtpUser,smtpPass=@smtpPass,lcWebURL=@lcWebURL, attachDirectory=@attachDirectory,resvStartTime=@resvStartTime,resvEndTime=@resvEndTime,slotDuration=@slotDuration, smtpSender=@smtpSender, companyName=@companyName, showAdminWorkTimer=@showAdminWorkTimer, hideOtherService=@hideOtherService";

                public const string GET_KEYS = "SELECT * FROM tblKey ORDER BY dateAdded";
                public const string DELETE_KEY = "DELETE FROM tblKey WHERE serialNumber=@serialNumber";
                public const string INSERT_KEY = "INSERT INTO tblKey VALUES(@regName,@serialNumber,@dateAdded)";
                public const string DELETE_ALL_KEYS = "DELETE FROM tblKey";

                public const string BACKUP_DATA = "BACKUP DATABASE lobbyCentral TO DISK = @datafilename BACKUP LOG lobbyCentral WITH TRUNCATE_ONLY";
                public const string BACKUP_LOG = "BACKUP LOG lobbyCentral TO DISK = @filename";
                public const string RESTORE_DATA = "RESTORE DATABASE lobbyCentral FROM DISK =@datafilename";
                public const string RESTORE_LOG = "RESTORE LOG lobbyCentral FROM DISK=@filename";

                public const string GET_DBSERVERNAME = "SELECT @@servername as servername";
                public const string GET_DBHOST = "SELECT HOST_NAME() as servername";
            }

            public class RREQUESTTICKET
            {
                /// <summary>
                /// Tickets for one request are listed in timeSeen order. The username column holds
                /// the first and last name joined by a space, not the login name.
                /// </summary>
                public const string GET_ALL_TICKETS = "SELECT RT.*, Q.queueName, (U.firstName + ' ' + U.lastName) AS username FROM tblRequestTicket AS RT LEFT JOIN tblUser AS U ON U.userID=RT.userID LEFT JOIN tblQueue AS Q ON Q.queueID = RT.queueID WHERE RT.requestID=@requestID ORDER BY RT.timeSeen";
                public const string SELECT = "SELECT * FROM tblRequestTicket WHERE ticketID=@ticketID";
                /// <summary>
                /// Takes the ticket with the highest ticketID for the request, skipping tickets
                /// whose ticketAction is 5.
                /// </summary>
                public const string GET_LAST_TICKET = "SELECT TOP 1 * FROM tblRequestTicket WHERE requestID=@requestID AND ticketAction <> 5 ORDER BY ticketID DESC";
                public const string DELETE = "DELETE FROM tblRequestTicket WHERE ticketID = @ticketID";
                public const string DELETE_ALL = "DELETE FROM tblRequestTicket WHERE requestID = @requestID";
                public const string INSERT = "INSERT INTO tblRequestTicket (requestID, userID, timeSeen, timeOut, comments, queueID, ticketAction) VALUES(@requestID, @userID, @timeSeen, @timeOut, @comments, @queueID, @ticketAction)";
                public const string UPDATE = "UPDATE tblRequestTicket SET userID = @userID, timeSeen = @timeSeen, timeOut = @timeOut, comments = @comments, ticketAction = @ticketAction WHERE ticketID = @ticketID";
            }

            public class RRESERVATION
            {
                public const string GET_RESERVATION = "SELECT slotID,requestID,slotDate,slotTime,custID,locationID,queueID,status FROM tblReservation WHERE slotID=@slotID";
                /// <summary>
                /// These pieces are joined into a single compile-time constant, and each piece
                /// begins with a space so that no keywords run together. Restricting the join to
                /// RS.ordinal = 0 attaches just the service row with ordinal 0, which keeps the
                /// result near one row per reservation.
                /// </summary>
                public const string GET_RESERVATIONS = "SELECT R.slotID,R.requestID,R.slotDate,R.slotTime,R.custID,R.locationID,R.queueID,R.status, C.firstName, C.lastName, RS.serviceID FROM tblReservation AS R " +
                    " LEFT JOIN tblCustomer AS C ON C.customerID=R.custID " +
                    " LEFT JOIN tblRequest_Service AS RS ON RS.requestID = R.requestID AND RS.ordinal = 0 WHERE R.slotDate=@slotDate AND R.locationID=@locationID ORDER BY R.slotTime";

                public const string GET_RESERVATIONS_BY_EMAIL = "SELECT R.slotID,R.requestID,R.slotDate,R.slotTime,R.custID,R.locationID,R.queueID,R.status, C.firstName, C.lastName FROM tblReservation AS R LEFT JOIN tblCustomer AS C ON C.customerID=R.custID WHERE C.email=@searchVal ORDER BY R.slotTime";
                /// <summary>
                /// The WHERE on A.accountNumber keeps only reservations whose customer is linked to
                /// that account number. A customer linked to the account through two link rows
                /// yields duplicate reservation rows.
                /// </summary>
                public const string GET_RESERVATIONS_BY_ACCOUNT = "SELECT R.slotID,R.requestID,R.slotDate,R.slotTime,R.custID,R.locationID,R.queueID,R.status, C.firstName, C.lastName FROM tblReservation AS R LEFT JOIN tblCustomer AS C ON C.customerID=R.custID LEFT JOIN tblCustomerAccount AS AC ON AC.customerID=R.custID LEFT JOIN tblAccount AS A ON A.accountID=AC.accountID WHERE A.accountNumber=@searchVal ORDER BY R.slotTime";


                public const string GET_RESERVATION_BY_REQUEST = "SELECT slotID,requestID,slotDate,slotTime,custID,locationID,queueID,status FROM tblReservation WHERE requestID=@requestID";
                public const string INSERT_RESERVATION = "INSERT INTO tblReservation (requestID,slotDate,slotTime,custID,locationID,queueID,status) VALUES(@requestID,@slotDate,@slotTime,@custID,@locationID,@queueID,@status)";
                public const string UPDATE_RESERVATION = "UPDATE tblReservation SET requestID=@requestID, slotDate=@slotDate, slotTime=@slotTime, custID=@custID, locationID=@locationID, queueID=@queueID, status=@status WHERE slotID=@slotID";
                public const string DELETE_RESERVATION = "DELETE FROM tblReservation WHERE slotID=@slotID";

                public const string GET_BLACKOUT_TIME = "SELECT * FROM tblBlackoutDate WHERE blockID=@blockID";
                public const string GET_BLACKOUT_TIMES = "SELECT * FROM tblBlackoutDate WHERE blockDate=@blockDate AND locationID=@locationID";
                public const string INSERT_BLACKOUT_DATE = "INSERT INTO tblBlackoutDate (blockDate,startTime,duration,locationID) VALUES(@blockDate,@startTime,@duration,@locationID)";
                public const string UPDATE_BLACKOUT_DATE = "UPDATE tblBlackoutDate SET blockDate=@blockDate, startTime=@startTime, duration=@duration,locationID=@locationID WHERE blockID=@blockID";
                public const string DELETE_BLACKOUT_DATE = "DELETE FROM tblBlackoutDate WHERE blockID=@blockID";

                /// <summary>
                /// Deletes every reservation tied to the request, where DELETE_RESERVATION removes
                /// a single slot.
                /// </summary>
                public const string DELETE_RESERVATION_BY_REQUESTID = "DELETE FROM tblReservation WHERE requestID=@requestID";
            }

            public class RLMQUEUE
            {
                public const string SELECT = "SELECT * FROM tblQueue WHERE queueID=@queueID";
                public const string INSERT = "INSERT INTO tblQueue VALUES(@queueName,@queueStatus,@locationID,@queueType,@maxWaitTime,@hideFromQMonitor,@metadata)";
                public const string UPDATE = "UPDATE tblQueue SET queueName=@queueName, queueStatus=@queueStatus, locationID=@locationID, queueType=@queueType, maxWaitTime=@maxWaitTime, hideFromQMonitor=@hideFromQMonitor, metadata = @metadata WHERE queueID=@queueID";
                public const string DELETE = "DELETE FROM tblQueue WHERE queueID=@queueID";
                /// <summary>
                /// A nonzero count in any column means users, tickets or requests still reference
                /// the queue. The three LEFT JOINs multiply rows, so the numbers can exceed the
                /// true counts; callers should test them only against zero.
                /// </summary>
                public const string QUEUE_IN_USE = "SELECT COUNT(UQ.queueID) as userCount, COUNT(RT.queueID) AS ticketCount, COUNT(R.queueID) AS requestCount FROM tblQueue AS Q LEFT JOIN tblUserQueue AS UQ ON UQ.queueID=Q.queueID LEFT JOIN tblRequestTicket AS RT ON RT.queueID = Q.queueID LEFT JOIN tblRequest AS R ON R.queueID = Q.queueID WHERE Q.queueID=@queueID";
                public const string DELETE_QUEUE_SERVICE = "DELETE FROM tblQueue_Service WHERE queueID=@queueID";
                public const string DELETE_SERVICE_QUEUE_REL = "DELETE FROM tblQueue_Service WHERE serviceID=@serviceID";
                public const string INSERT_QUEUE_SERVICE = "INSERT INTO tblQueue_Service VALUES(@queueID,@serviceID)";
                public const string GET_USER_QUEUES = "	SELECT Q.queueID, Q.queueName, Q.queueStatus, Q.queueType, L.locationID, L.locationName FROM tblQueue AS Q " +
                 " LEFT JOIN tblUserQueue as UQ on UQ.queueID = Q.queueID LEFT JOIN tblLocation AS L ON L.locationID=Q.locationID WHERE UQ.userID = @userID AND (Q.locationID = @locationID OR @locationID = -1)";

                public const string GET_ALL_USER_QUEUES = "	SELECT Q.queueID, Q.queueName, Q.queueType, L.locationName FROM tblQueue AS Q " +
                 " LEFT JOIN tblUserQueue as UQ on UQ.queueID = Q.queueID LEFT JOIN tblLocation AS L ON L.locationID=Q.locationID WHERE UQ.userID = @userID ORDER BY L.locationName, Q.queueName";

                public const string GET_QUEUES_BY_SERVICE = "SELECT Q.queueName, Q.queueID FROM tblQueue_Service AS QS LEFT JOIN tblQueue AS Q ON Q.queueID=QS.queueID WHERE QS.serviceID=@serviceID";


                public const string WRITE_USER_QUEUE = "INSERT INTO tblUserQueue VALUES(@userID,@queueID)";
                public const string DELETE_USER_QUEUES = "DELETE FROM tblUserQUEUE WHERE userID=@userID";
                public const string DELETE_USER_QUEUE = "DELETE FROM tblUserQueue WHERE userID=@userID AND queueID=@queueID";

                /// <summary>
                /// Because the status and date tests sit in the join's ON clause and not in WHERE,
                /// active queues with no waiting requests still appear with queueCount 0. The
                /// middle piece ends in ")" directly before "WHERE", which SQL parses correctly
                /// even without a space.
                /// </summary>
                public const string GET_QUEUES_WITH_COUNT = "SELECT Q.queueID, Q.queueName, count(R.requestID) as queueCount FROM tblQueue AS Q " + 
                    " LEFT JOIN tblRequest_Queue AS R on (R.queueID = Q.queueID AND R.status=0 AND R.dateCreated = @processDate)" + 
                    "WHERE Q.locationID = @locationID AND Q.queueStatus=1 GROUP BY Q.queueID, Q.queueName ORDER BY Q.queueName";

                public const string GET_USERS_QUEUES_WITH_COUNT = "SELECT Q.queueID, Q.queueName, Q.queueType, Q.queueStatus, SUM(case WHEN RQ.timeIn IS NOT NULL then 1 else 0 end) as queueCount FROM tblQueue AS Q " +
                    "LEFT JOIN tblUserQueue as UQ on UQ.queueID = Q.queueID " +
                    "LEFT JOIN tblRequest_Queue AS R on (R.queueID = Q.queueID AND R.status=0 AND R.dateIn >= @processDate AND R.dateIn < DATEADD(d,1,@processDate)) " +
                    "LEFT JOIN tblRequest as RQ on RQ.requestID = R.requestID " +
                    "WHERE UQ.userID = @userID AND Q.locationID = @locationID AND Q.queueStatus = 1 AND Q.queueType = 0 AND Q.queueType = 0  " +
                    "GROUP BY Q.queueID, Q.queueName, Q.queueType, Q.queueStatus";

                /// <summary>
                /// Covers queues of type 1 and counts requests with status 8 or 9 regardless of
                /// date or location.
                /// </summary>
                public const string GET_USERS_CALL_QUEUES_WITH_COUNT = "SELECT Q.queueID, Q.queueName, Q.queueType, count(R.requestID) as queueCount FROM tblQueue AS Q " +
                    "LEFT JOIN tblUserQueue as UQ on UQ.queueID = Q.queueID " +
                    "LEFT JOIN tblRequest AS R on (R.queueID = Q.queueID AND (R.status=8 OR R.status=9)) " +
                    "WHERE UQ.userID = @userID AND Q.queueStatus = 1 AND Q.queueType=1 GROUP BY Q.queueID, Q.queueName, Q.queueType";

                public const string GET_QUEUE_MEMBERS = "SELECT U.userID, U.username, U.firstName, U.lastName, U.email, U.mobileNumber, U.mobileCarrier, U.userLevel, U.status, Q.queueID FROM tblUserQueue AS Q LEFT JOIN tblUser AS U ON U.userID = Q.userID WHERE Q.queueID=@queueID";
                public const string DELETE_QUEUE_MEMBERS = "DELETE FROM tblUserQueue WHERE queueID=@queueID";
                public const string GET_QUEUES_BY_LOCATION_AND_STATUS = "SELECT Q.*, L.locationName  FROM tblQueue AS Q LEFT JOIN tblLocation AS L ON L.locationID=Q.locationID WHERE Q.locationID = @locationID  AND Q.queueStatus = @status ORDER BY Q.queueName";
                public const string GET_QUEUES_BY_STATUS = "SELECT Q.*, L.locationName  FROM tblQueue AS Q LEFT JOIN tblLocation AS L ON L.locationID=Q.locationID WHERE Q.queueStatus = @status ORDER BY Q.queueName";
                public const string GET_QUEUES_BY_LOCATION = "SELECT Q.*, L.locationName  FROM tblQueue AS Q LEFT JOIN tblLocation AS L ON L.locationID=Q.locationID  WHERE Q.locationID = @locationID ORDER BY Q.queueName";
                public const string GET_QUEUES = "SELECT Q.*, L.locationName  FROM tblQueue AS Q LEFT JOIN tblLocation AS L ON L.locationID=Q.locationID ORDER BY Q.queueName";
                public const string GET_QUEUES_BY_TYPE = "SELECT Q.*, L.locationName  FROM tblQueue AS Q LEFT JOIN tblLocation AS L ON L.locationID=Q.locationID WHERE Q.queueType=@queueType ORDER BY Q.queueName";

                public const string COPY_QUEUE_SERVICES = "INSERT INTO tblQueue_Service SELECT @queueID, serviceID FROM tblQueue_Service WHERE queueID=@srcQueueID";
                public const string COPY_QUEUE_MEMBERS = "INSERT INTO tblUserQueue SELECT userID, @queueID FROM tblUserQueue WHERE queueID=@srcQueueID";
                public const string GET_QUEUE_COUNT = "SELECT Q.queueID, L.locationName, Q.queueName, count(R.requestID) as queueCount " +
                "FROM tblQueue AS Q LEFT JOIN tblRequest_Queue AS R on(R.queueID = Q.queueID AND R.status=0 AND R.dateIn >= @dateIn AND R.dateIn < DATEADD(d,1,@dateIn)) " +
                "LEFT JOIN tblLocation AS L on L.locationID = Q.locationID WHERE  Q.queueStatus=1 AND (Q.queueID = @queueID OR @queueID=0) " +
                "GROUP BY Q.queueID, Q.queueName, L.locationName ORDER BY L.locationName, Q.queueName";
            }

            public class RLOCATION
            {
                public const string SELECT = "SELECT * FROM tblLocation WHERE locationID=@locationID";
                /// <summary>
                /// The WHERE on Q.queueID limits the result to the one location that owns the
                /// queue, or returns no row if the queue is unknown.
                /// </summary>
                public const string SELECT_BY_QUEUE = "SELECT L.* FROM tblLocation AS L LEFT JOIN tblQueue as Q ON Q.locationID = L.locationID WHERE Q.queueID = @queueID";

                public const string SELECT_ALL = "SELECT * FROM tblLocation ORDER BY locationName";
                public const string INSERT = "INSERT INTO tblLocation VALUES(@locationName,@maxWaitTime,@status,@timezone,@timezoneID)";
                public const string UPDATE = "UPDATE tblLocation SET locationName=@locationName, maxWaitTime=@maxWaitTime, status=@status, timezone=@timezone, timezoneID=@timezoneID WHERE locationID=@locationID";
                public const string DELETE = "DELETE FROM tblLocation WHERE locationID=@locationID";
                /// <summary>
                /// As with QUEUE_IN_USE, the joins multiply rows, so only a zero versus nonzero
                /// result is meaningful.
                /// </summary>
                public const string LOC_IN_USE = "SELECT COUNT(U.userID) AS userCount, COUNT(Q.queueID) AS queueCount, COUNT(R.requestID) AS requestCount FROM tblLocation AS L LEFT JOIN tblUser AS U ON U.locationID=L.locationID LEFT JOIN tblQueue AS Q ON Q.locationID=L.locationID LEFT JOIN tblRequest AS R ON R.queueID = Q.queueID WHERE L.locationID=@locationID";
            }

            public class RREMINDER
            {
                public const string SELECT = "SELECT * FROM tblReminder WHERE reminderID=@reminderID";
                public const string SELECT_ALL = "SELECT * FROM tblReminder WHERE userID=@userID ORDER BY eventDateTime";
                public const string SELECT_ALL_BY_DATE = "SELECT * FROM tblReminder WHERE userID=@userID AND eventDateTime >= @eventDate  AND eventDateTime < @eventDate + 1 ORDER BY eventDateTime";
                public const string INSERT = "INSERT INTO tblReminder VALUES(@userID,@customerID,@eventDateTime,@reminderMsg, @status)";
                public const string UPDATE = "UPDATE tblReminder SET userID=@userID, customerID=@customerID, eventDateTime=@eventDateTime, reminderMsg=@reminderMsg, status=@status WHERE reminderID=@reminderID";
                public const string DELETE = "DELETE FROM tblReminder WHERE reminderID=@reminderID";
            }

            public class RSERVICE
            {

                public const string GET_SERVICE = "SELECT * FROM tblService WHERE serviceID= @serviceID";

                /// <summary>
                /// Produces one row per service and queue pair at the location, so a service
                /// attached to two queues there appears twice.
                /// </summary>
                public const string GET_SERVICES_BY_LOCATION = "SELECT S.*, Q.queueName,Q.queueStatus, Q.queueID, Q.queueType FROM tblService AS S LEFT JOIN tblQueue_Service AS QS ON QS.serviceID = S.serviceID LEFT JOIN tblQueue AS Q ON Q.queueID=QS.queueID WHERE Q.locationID=@locationID ORDER BY S.serviceName";

                public const string GET_SERVICES_BY_LOCATION_UNIQUE = "SELECT DISTINCT S.serviceID, S.serviceName, S.status, Q.queueStatus, Q.queueName, Q.queueType,Q.queueID FROM tblQueue_Service AS QS LEFT JOIN tblQueue AS Q ON Q.queueID = QS.queueID LEFT JOIN tblService AS S ON S.serviceID = QS.serviceID WHERE (Q.locationID = @locationID or @locationID = 0) ORDER BY serviceName";
                public const string INSERT = "INSERT INTO tblService VALUES(@serviceName, @status, @categoryID, @priority, @notes, @colorCode, @emailList,@duration)";
                public const string UPDATE = "UPDATE tblService SET serviceName = @serviceName, status = @status, categoryID=@categoryID, priority=@priority, notes=@notes, colorCode=@colorCode, emailList=@emailList, duration=@duration WHERE serviceID = @serviceID";

                /// <summary>
                /// The two scalar subqueries yield one row with no FROM clause. Services are
                /// referenced by queues when queueCount is nonzero and by requests when
                /// requestCount is nonzero.
                /// </summary>
                public const string SERVICE_IN_USE = "SELECT (SELECT COUNT(QS.serviceID) FROM tblQueue_Service AS QS WHERE QS.serviceID=@serviceID)AS queueCount, (SELECT COUNT(R.serviceID) FROM tblRequest_Service AS R WHERE R.serviceID=@serviceID) AS requestCount";
                public const string DELETE = "DELETE FROM tblService WHERE serviceID=@serviceID";

                public const string GET_SERVICES_BY_QUEUE_AND_STATUS = "SELECT * FROM tblService AS S " + " LEFT JOIN tblQueue_Service AS QS ON QS.serviceID = S.serviceID "+ " WHERE S.status = @status AND QS.queueID = @queueID "+" ORDER BY serviceName";
                public const string GET_SERVICES_BY_QUEUE = "SELECT * FROM tblService AS S LEFT JOIN tblQueue_Service AS QS ON QS.serviceID = S.serviceID WHERE QS.queueID = @queueID ORDER BY serviceName";
                public const string GET_SERVICES_BY_STATUS = "SELECT * FROM tblService WHERE status = @status ORDER BY serviceName";
                /// <summary>
                /// categoryID is resolved to its tblLUT itemName. Rows are sorted by priority first
                /// and by name second.
                /// </summary>
                public const string GET_SERVICES = "SELECT S.*, L.itemName FROM tblService AS S LEFT JOIN tblLUT AS L ON L.lutID = S.categoryID ORDER BY priority, serviceName";
            }

            public class RLUT
            {
                public const string GET_LUT_ITEM = "SELECT * FROM tblLUT where lutID=@lutItemID";
                public const string GET_LUT_ITEM_BY_ITEMNAME = "SELECT * FROM tblLUT WHERE tableID=@lutTableID AND itemName=@itemName AND (itemTypeID=@itemTypeID OR @itemTypeID= -1)";
                public const string GET_LUT_ITEMS = "SELECT * FROM tblLUT where tableID=@lutTableID AND (itemTypeID=@itemTypeID OR @itemTypeID=-1)";


                public const string UPDATE_LUT_ITEM = "UPDATE tblLUT SET tableID=@lutTableID, itemName=@itemName, itemStatus=@itemStatus, itemValue=@itemValue, itemTypeID=@itemTypeID, extDesc=@extDesc, data=@data WHERE lutID=@lutItemID";
                public const string INSERT_LUT_ITEM = "INSERT INTO tblLUT VALUES(@lutTableID, @itemName, @itemStatus,@itemValue,@itemTypeID, @extDesc,@data)";
                public const string DELETE_LUT_ITEM = "DELETE FROM tblLUT where lutID=@lutItemID";
                /// <summary>
                /// Removes every lookup item of one type within one table.
                /// </summary>
                public const string DELETE_BY_ITEM_TYPE = "DELETE FROM tblLUT where itemTypeID=@itemTypeID and tableID=@lutTableID";
            }

            public class RKIOSK
            {
                public const string GET_KIOSK = "SELECT * FROM tblKiosk WHERE kioskID=@kioskID";
                public const string GET_KIOSKS = "SELECT K.*, L.locationName FROM tblKiosk AS K LEFT JOIN tblLocation AS L ON K.locationID=L.locationID ORDER BY L.locationName, K.kioskID";
                public const string UPDATE_KIOSK = "UPDATE tblKiosk SET locationID=@locationID, welcomeTitle=@welcomeTitle, welcomeMsg=@welcomeMsg, thankYouTitle=@thankYouTitle, thankYouMsg=@thankYouMsg, showLobbyStats=@showLobbyStats WHERE kioskID=@kioskID";
                public const string INSERT_KIOSK = "INSERT INTO tblKiosk VALUES(@locationID, @welcomeTitle, @welcomeMsg, @thankYouTitle, @thankYouMsg, @showLobbyStats)";
                public const string DELETE_KIOSK = "DELETE FROM tblKiosk WHERE kioskID=@kioskID";
            }

            public class RLOCK
            {
                /// <summary>
                /// Returns any lock rows on the given table name and key value, together with the
                /// holder's username. An empty result means no lock row exists.
                /// </summary>
                public const string CHECK_IF_LOCKED = "SELECT L.*, U.username FROM tblLock AS L LEFT JOIN tblUser AS U ON U.userID = L.lockUserID WHERE tblName = @tablename AND primaryKeyIDValue = @primaryKeyID";
                /// <summary>
                /// A lock is removed by its own lockID, not by table and key, so the caller needs
                /// the lockID returned by CHECK_IF_LOCKED.
                /// </summary>
                public const string RELEASE_LOCK = "DELETE FROM tblLock WHERE lockID = @lockID";
                public const string INSERT = "INSERT INTO tblLock (lockUserID,lockDateTime,tblName, primaryKeyIDValue) VALUES(@lockUserID,@lockDateTime,@tblName, @primaryKeyIDValue)";
            }
            #endregion
        }
    }
}
