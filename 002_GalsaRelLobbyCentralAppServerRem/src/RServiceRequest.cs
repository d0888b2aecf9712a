/*
 * Reads and writes service requests and the rows tied to them: the request itself in tblRequest,
 * its entry in the active queue table tblRequest_Queue, its services in tblRequest_Service and its
 * cross-sell items in tblCrossSell_Request. Every method picks one of the SQL strings below, fills
 * a ParamHash, and runs it through the RBase helpers GetRows, GetSingleRow, GetSingleValue,
 * WriteSingleRow or DeleteSingleRow. Most queries take sentinel "any" values, mainly -1 for status
 * and 0 for queue, location or request. Date ranges end at DATEADD(d,1,@endDate), so the whole end
 * day is included. WriteRequest is the one place that keeps tblRequest_Queue in step with a
 * request's status after it saves tblRequest.
 */
using System;
using System.Collections;
using System.Data;
using System.Diagnostics;
using System.Reflection;
using System.Text;

using GalsaRel.DatabaseManager;

using GalsaRel.LobbyCentral.AppServer.Remoting.DataStruct;

namespace GalsaRel.LobbyCentral.AppServer.Remoting
{
	/// <summary>
	/// Summary description for RServiceRequest.
	/// </summary>
	public class RServiceRequest : RBase
	{
		/// <summary>
		/// Single-request query for GetRequest. It joins only the service with ordinal 0, plus the
		/// ticket, the active-queue row, the customer, the requested user, the service and the
		/// counter. ISNULL turns a missing requested user, service or counter name into an empty
		/// string, so GetRequest can call ToString on those columns without checking for DBNull.
		/// </summary>
		private readonly string SELECT = "SELECT R.*, RQ.notifySMS, RQ.dateIn, RS.serviceID, RS.serviceDescOvrd,RT.userID, RT.timeSeen, RT.timeOut, RT.comments,C.firstName AS customerFirstName, C.middleName AS customerMiddle, C.lastName AS customerLastName,ISNULL((RU.firstName + ' ' + RU.lastName), '') AS requestedUserName,ISNULL(S.serviceName, '') AS serviceName,ISNULL(CO.counterName, '') AS counterName FROM tblRequest AS R LEFT JOIN tblRequest_Service AS RS ON (RS.requestID=R.requestID AND RS.ordinal=0) LEFT JOIN tblRequestTicket AS RT ON RT.requestID = R.requestID LEFT JOIN tblRequest_Queue AS RQ ON RQ.requestID=R.requestID LEFT JOIN tblCustomer AS C ON C.customerID = R.customerID LEFT JOIN tblUser AS RU ON RU.userID = R.requestedUserID LEFT JOIN tblService AS S ON S.serviceID = RS.serviceID LEFT JOIN tblCounter AS CO ON CO.counterID = R.counterID WHERE R.requestID = @requestID";
		private readonly string SELECT_ALL_APPT = "SELECT ISNULL(CO.counterName,'') AS counterName, R.requestID, R.scheduledDate, R.dateCreated, R.timeIn, R.requestedUserID, RS.serviceID, RS.serviceDescOvrd, Q.locationID, S.serviceName, C.firstName, C.lastName, C.middleName, (C.firstname + ' ' + C.lastName) AS customerName, (U.firstName + ' ' + U.lastName) as requestedUser, l.locationName FROM tblRequest AS R LEFT JOIN tblRequest_Service AS RS ON (RS.requestID=R.requestID AND RS.ordinal=0) LEFT JOIN tblService AS S ON S.serviceID = RS.serviceID LEFT JOIN tblCustomer AS C ON C.customerID = R.customerID LEFT JOIN tblQueue AS Q ON Q.queueID = R.queueID LEFT JOIN tblUser AS U ON U.userID=R.requestedUserID LEFT JOIN tblLocation AS L ON L.locationID=Q.locationID LEFT JOIN tblCounter AS CO ON CO.counterID=R.counterID WHERE R.status = @statusID AND R.scheduledDate >= @startDate AND R.scheduledDate < DATEADD(d,1,@endDate) ";
		private readonly string SELECT_ALL_BY_USER = "SELECT ISNULL(CO.counterName,'') AS counterName, R.specialReq, R.queueID, R.requestID, R.dateCreated, R.timeIn, R.requestedUserID, RS.serviceID, RS.serviceDescOvrd, (SELECT TOP 1 timeSeen FROM tblRequestTicket WHERE requestID=R.requestID AND ticketAction <> 5 ORDER BY timeSeen DESC) as timeSeen, (SELECT TOP 1 (U.firstName + ' ' + U.lastName) FROM tblUser AS U LEFT JOIN tblRequestTicket AS RT ON RT.requestID = R.requestID  AND ticketAction <> 5 WHERE U.userID = RT.userID ORDER BY RT.timeSeen DESC) AS serviceRep, S.serviceName, ISNULL(S.priority,0) AS priority, (C.firstname + ' ' + C.lastName) AS customerName FROM tblRequest AS R LEFT JOIN tblRequest_Service AS RS ON (RS.requestID=R.requestID AND RS.ordinal=0) LEFT JOIN tblService AS S ON S.serviceID = RS.serviceID LEFT JOIN tblCustomer AS C ON C.customerID = R.customerID LEFT JOIN tblQueue AS Q ON Q.queueID=R.queueID  LEFT JOIN tblCounter AS CO ON CO.counterID=R.counterID WHERE R.queueID IN (Select queueID FROM tblUserQueue WHERE userID=@userID) AND R.status = @statusID AND R.timeIn >= @startDate AND R.timeIn < DATEADD(d,1,@endDate) AND Q.locationID = @locationID  ";
		private readonly string SELECT_ALL = string.Format("SELECT R.specialReq, R.queueID, R.note, R.requestID, R.status, R.dateCreated, R.timeIn, R.requestedUserID, RS.serviceID, RS.serviceDescOvrd, (SELECT TOP 1 timeSeen FROM tblRequestTicket WHERE requestID=R.requestID AND ticketAction <> 5 ORDER BY timeSeen DESC) as timeSeen, (SELECT TOP 1 timeOut FROM tblRequestTicket WHERE requestID=R.requestID AND ticketAction <> 5 ORDER BY timeSeen DESC) as timeOut, (SELECT TOP 1 (U.firstName + ' ' + U.lastName) FROM tblUser AS U LEFT JOIN tblRequestTicket AS RT ON RT.requestID = R.requestID  AND ticketAction <> 5 WHERE U.userID = RT.userID ORDER BY RT.timeSeen DESC) AS serviceRep, " +
															   " S.serviceName, ISNULL(S.priority,0) AS priority,C.firstName, C.lastName, C.middleName, (C.firstname + ' ' + C.lastName) AS customerName, CO.companyName FROM tblRequest AS R LEFT JOIN tblRequest_Service AS RS ON (RS.requestID=R.requestID AND RS.ordinal=0) LEFT JOIN tblService AS S ON S.serviceID = RS.serviceID LEFT JOIN tblCustomer AS C ON C.customerID = R.customerID LEFT JOIN tblCompany AS CO ON CO.companyID = C.companyID WHERE (R.queueID = @queueID OR @queueID=0) and (R.status = @statusID OR @statusID = {0}) AND  R.timeIn >= @startDate AND R.timeIn < DATEADD(d,1,@endDate) ORDER BY R.timeIn ",(int)RequestStatusType.All);

		/// <summary>
		/// Fixed to status 8 or 9 and to a single queue, filtered on dateCreated rather than
		/// timeIn.
		/// </summary>
		private readonly string GET_CONTACT_QUEUE_REQUESTS = "SELECT R.requestID, R.dateCreated, R.requestedUserID, C.firstName, C.lastName, (C.firstName + ' ' + C.lastName) AS customerName, R.status, Q.queueName, " +
															 " RS.serviceID, RS.serviceDescOvrd, ISNULL(S.serviceName,'') AS serviceName " +
															 " FROM tblRequest AS R " +
															 " LEFT JOIN tblCustomer AS C ON C.customerID = R.customerID " +
															 " LEFT JOIN tblQueue AS Q ON Q.queueID = R.queueID " +
															 " LEFT JOIN tblRequest_Service AS RS ON (RS.requestID = R.requestID AND RS.ordinal = 0) " +
															 " LEFT JOIN tblService AS S ON S.serviceID = RS.serviceID " +
															 " WHERE (R.status = 8 or R.status = 9) AND R.dateCreated >= @startDate AND R.dateCreated < DATEADD(d,1,@endDate) AND "+
															 " R.queueID = @queueID";

		private readonly string GET_REQUESTS_VER2 = "SELECT Q.queueName, R.*, RS.*, RT.userID, RT.comments, RT.timeSeen, RT.timeOut, S.serviceName, S.colorCode, L.locationID, L.locationName, (U.firstName + ' ' + U.lastName) AS employee " +
													"FROM tblRequest AS R " +
													"LEFT JOIN tblRequest_Service AS RS ON (RS.requestID=R.requestID AND RS.ordinal=0) " +
													"LEFT JOIN tblQueue AS Q ON Q.queueID=R.queueID " +
													"LEFT JOIN tblLocation AS L ON L.locationID=Q.locationID " +
													"LEFT JOIN tblService AS S ON S.serviceID=RS.serviceID " +
													"LEFT JOIN tblRequestTicket AS RT ON RT.requestID = R.requestID " +
													" AND (RT.ticketAction = 1 OR RT.ticketAction=4) " +
													"LEFT JOIN tblUser AS U ON U.userID = RT.userID " +
													"WHERE (R.status = @status OR @status=-1) AND R.timeIn >= @startDate AND R.timeIn < DATEADD(d,1,@endDate)";

		private readonly string GET_REQUEST_SUMMARY = "SELECT R.timeIn, RT.timeSeen, RT.timeOut, R.queueID, Q.queueName,Q.locationID, R.status " +
													  "FROM tblRequest AS R " +
													  "LEFT JOIN tblQueue AS Q ON Q.queueID = R.queueID " +
													  "LEFT JOIN tblRequestTicket AS RT ON RT.requestID = R.requestID AND RT.ticketAction = 1 " +
													  "WHERE (R.status = @status OR @status = -1) AND R.timeIn >= @startDate AND DATEADD(d,1,R.timeIn) < @endDate " +
													  "AND (Q.locationID = @locationID OR @locationID = 0)";

		private readonly string SEARCH = "SELECT  R.*, RS.*, Q.queueName,Q.queueType, L.locationID, L.locationName, S.serviceName, C.firstName, C.lastName, "+
											"(SELECT TOP 1 timeSeen FROM tblRequestTicket WHERE requestID=R.requestID AND ticketAction <> 5 ORDER BY timeSeen desc) as timeSeen, "+
											"(SELECT TOP 1 userID FROM tblRequestTicket WHERE requestID=R.requestID  AND ticketAction <> 5 ORDER BY timeSeen desc) AS currentUserID, "+
											"(SELECT TOP 1 timeOut FROM tblRequestTicket WHERE requestID=R.requestID  AND ticketAction <> 5 ORDER BY timeSeen desc) AS timeOut "+
											"FROM tblRequest AS R LEFT JOIN tblQueue AS Q ON Q.queueID=R.queueID LEFT JOIN tblLocation AS L ON L.locationID=Q.locationID LEFT JOIN tblRequest_Service AS RS ON (RS.requestID=R.requestID AND RS.ordinal=0) "+
											"LEFT JOIN tblService AS S ON S.serviceID = RS.serviceID "+
											"LEFT JOIN tblCustomer AS C ON C.customerID = R.customerID WHERE R.requestID IN "+
											"(SELECT TOP 1 requestID FROM tblRequestTicket WHERE requestID=R.requestID  AND ticketAction <> 5 AND timeIn >= @startDate AND timeIn < DATEADD(d,1,@endDate) ORDER BY timeSeen desc) "+
											"AND (C.firstName LIKE '%' + @firstName + '%' AND C.lastName LIKE '%' + @lastName) AND (R.requestID=@requestID OR @requestID=0) AND(Q.locationID=@locationID or @locationID=0)";

		/// <summary>
		/// Same columns as GET_REQUESTS_VER2 except queueName, limited to one customerID. It also
		/// joins only tickets with action 1 or 4, so a request can appear once per matching ticket.
		/// </summary>
		private readonly string GET_CUSTOMER_REQUESTS = "SELECT R.*, RS.*, RT.userID, RT.comments, RT.timeSeen, RT.timeOut, S.serviceName, S.colorCode, L.locationID, L.locationName, (U.firstName + ' ' + U.lastName) AS employee "+
											"FROM tblRequest AS R LEFT JOIN tblRequest_Service AS RS ON (RS.requestID=R.requestID AND RS.ordinal=0) "+
											"LEFT JOIN tblQueue AS Q ON Q.queueID=R.queueID LEFT JOIN tblLocation AS L ON L.locationID=Q.locationID LEFT JOIN tblService AS S ON S.serviceID=RS.serviceID "+
											" LEFT JOIN tblRequestTicket AS RT ON RT.requestID = R.requestID "+
											" AND (RT.ticketAction = 1 OR RT.ticketAction=4) "+
											"LEFT JOIN tblUser AS U ON U.userID = RT.userID WHERE R.customerID=@customerID ";

		/// <summary>
		/// Same shape as GET_CUSTOMER_REQUESTS, but it reaches the customer through
		/// tblCustomer.internalCustomerID, a text key, instead of customerID.
		/// </summary>
		private readonly string GET_CUSTOMER_REQUESTS_BY_INTERNAL = "SELECT R.*, RS.*, RT.userID, RT.comments, RT.timeSeen, RT.timeOut, S.serviceName, S.colorCode, L.locationID, L.locationName, (U.firstName + ' ' + U.lastName) AS employee "+
											"FROM tblRequest AS R LEFT JOIN tblRequest_Service AS RS ON (RS.requestID=R.requestID AND RS.ordinal=0) LEFT JOIN tblQueue AS Q ON Q.queueID=R.queueID LEFT JOIN tblLocation AS L ON L.locationID=Q.locationID "+
											"LEFT JOIN tblService AS S ON S.serviceID=RS.serviceID  LEFT JOIN tblRequestTicket AS RT ON RT.requestID = R.requestID  AND (ticketAction = 1 OR ticketAction=4) LEFT JOIN tblUser AS U ON U.userID = RT.userID "+
											"LEFT JOIN tblCustomer AS C ON C.customerID=R.customerID WHERE C.internalCustomerID=@internalCustomerID ";


		/// <summary>
		/// TOP 1 with ORDER BY timeSeen DESC yields at most one row: the newest active-queue entry
		/// at the location with status 1 for which this user holds a ticket with ticketAction 0.
		/// </summary>
		private readonly string FIND_USER_ORPHAN_REQUESTS = "SELECT TOP 1 RQ.requestID, RT.userID "+
															"FROM tblRequest_Queue AS RQ LEFT JOIN tblRequestTicket AS RT "+
															" ON RT.requestID = RQ.requestID "+
															"WHERE RT.userID=@userID AND RT.ticketAction <> 5 AND RQ.status = 1 "+
															" and RQ.locationID=@locationID AND RT.ticketAction = 0 "+
															"ORDER BY RT.timeSeen DESC";

		/// <summary>
		/// Call counterpart of the query above. It reads tblRequest (aliased RQ) with status 9 and
		/// has no location filter.
		/// </summary>
		private readonly string FIND_USER_ORPHAN_CALL_REQUEST = "SELECT TOP 1 RQ.requestID, RT.userID "+
																"FROM tblRequest AS RQ LEFT JOIN tblRequestTicket AS RT "+
																" ON RT.requestID = RQ.requestID "+
																"WHERE RT.userID=@userID AND RT.ticketAction <> 5 AND RQ.status = 9 "+
																" AND RT.ticketAction = 0 "+
																"ORDER BY RT.timeSeen DESC";

		/// <summary>
		/// Lists active-queue rows whose requestID no longer has a row in tblRequest, with the
		/// queue name so the row can be identified.
		/// </summary>
		private readonly string GET_BROKEN_REQUESTS = "SELECT RQ.requestID, RQ.dateIn, Q.queueName FROM tblrequest_queue AS RQ LEFT JOIN tblQueue AS Q ON Q.queueID=RQ.queueID "+
			"WHERE RQ.requestID NOT IN (SELECT requestID FROM tblrequest where requestID=RQ.requestID)";

		/// <summary>
		/// Requests in status 2 that have no ticket with ticketAction 1.
		/// </summary>
		private readonly string GET_CLOSED_REQUESTS_NO_TICKET = "select R.requestID, R.dateCreated from tblRequest AS R where R.status=2 and R.requestID NOT IN (SELECT requestID from tblrequestticket where requestid=R.requestID AND ticketAction=1)";

		/// <summary>
		/// Adds a request to the active queue table. Both insert paths in WriteRequest give a new
		/// entry userID 0 and a timeSeen of 1900-01-01.
		/// </summary>
		private readonly string  INSERT_ACTIVE_REQUEST = "INSERT INTO tblRequest_Queue " +
			"(requestID, status, queueID, locationID, dateIn, userID, timeSeen, notifySMS) VALUES(@requestID, @status, @queueID, " +
			"@locationID, @dateIn, @userID, @timeSeen, @notifySMS)";

		/// <summary>
		/// Changes only status, locationID, dateIn and queueID. An existing queue entry keeps its
		/// userID, timeSeen and notifySMS when WriteRequest moves it or changes its status.
		/// </summary>
		private readonly string  UDPATE_ACTIVE_REQUEST = "UPDATE tblRequest_Queue SET status=@status, locationID=@locationID, dateIn=@dateIn, queueID=@queueID WHERE requestID=@requestID";
		private readonly string DELETE_ACTIVE_REQUEST = "DELETE FROM tblRequest_Queue WHERE requestID=@requestID";
		/// <summary>
		/// requestID is not in the column list, so the database assigns it. WriteRequest treats the
		/// object returned by WriteSingleRow for this statement as the new request ID.
		/// </summary>
		private readonly string INSERT = "INSERT INTO tblRequest "+
			"(customerID,dateCreated,createdBy,timeIn,status,queueID,originatingRequestID,requestedUserID,note,accountID,counterID,ticketNumber,scheduledDate,workTimeDur,notifySMS,referredBy,specialReq,locationID,appointmentID,imageData)"+
			" VALUES(@customerID,@dateCreated,@createdBy,@timeIn,@status,@queueID,@originatingRequestID,@requestedUserID,@note,@accountID,@counterID,@ticketNumber,@scheduledDate,@workTimeDur,@notifySMS,@referredBy,@specialReq,@locationID,@appointmentID,@imageData)";
		/// <summary>
		/// Overwrites every column. The ServiceRequestDS passed to WriteRequest must therefore be
		/// fully loaded, for example from GetRequest, or any field left at its default replaces the
		/// stored value.
		/// </summary>
		private readonly string UPDATE = "UPDATE tblRequest SET customerID=@customerID, dateCreated=@dateCreated, createdBy=@createdBy, timeIn=@timeIn, status=@status, queueID=@queueID, originatingRequestID=@originatingRequestID, requestedUserID=@requestedUserID, note=@note, accountID=@accountID, counterID=@counterID, ticketNumber=@ticketNumber, scheduledDate=@scheduledDate, workTimeDur=@workTimeDur, notifySMS=@notifySMS, referredBy=@referredBy, specialReq=@specialReq, locationID=@locationID, appointmentID=@appointmentID, imageData=@imageData WHERE requestID=@requestID";
		private readonly string DELETE = "DELETE FROM tblRequest WHERE requestID= @requestID ";

		private readonly string GET_REQUEST_SERVICE = "SELECT * FROM tblRequest_Service WHERE reqServID=@requestServiceID";
		/// <summary>
		/// An open service is one whose timeEnd still holds the 1900-01-01 sentinel. A service that
		/// has ended carries a real end time and is skipped.
		/// </summary>
		private readonly string GET_LAST_REQUEST_SERVICE = "SELECT RS.*, ISNULL(S.serviceName, '') AS serviceName FROM tblRequest_Service AS RS LEFT JOIN tblService AS S ON S.serviceID=RS.serviceID WHERE RS.requestID=@requestID AND RS.timeEnd = '1/1/1900'";
		private readonly string GET_SERVICES = "SELECT RS.*,S.serviceName FROM tblRequest_Service AS RS LEFT JOIN tblService AS S ON S.serviceID=RS.serviceID WHERE RS.requestID=@requestID";
		/// <summary>
		/// Positional INSERT ... SELECT, so the values must follow the table's column order. The
		/// ordinal is computed on the server as one more than the highest existing ordinal for the
		/// request, or 0 for its first service. For example, ordinals 0 and 1 give 2. Ordinal 0 is
		/// the service that the other queries join as the request's main service. The Ordinal
		/// passed in is used only by UPDATE_SERVICE.
		/// </summary>
		private readonly string INSERT_SERVICE = "INSERT INTO tblRequest_Service SELECT @requestID,@serviceID,@serviceDescOvrd, ISNULL((select top 1 ordinal+1 FROM tblRequest_Service WHERE requestID=@requestID ORDER BY ordinal DESC),0), @timeStart, @timeEnd";
		private readonly string UPDATE_SERVICE = "UPDATE tblRequest_Service SET serviceID=@serviceID,serviceDescOvrd=@serviceDescOvrd,ordinal=@ordinal, timeStart=@timeStart, timeEnd=@timeEnd WHERE reqServID=@reqServID";
		private readonly string DELETE_SERVICE = "DELETE tblRequest_Service WHERE reqServID=@reqServID";
		private readonly string DELETE_SERVICE_ALL = "DELETE tblRequest_Service WHERE requestID=@requestID";

		private readonly string INSERT_XSELL = "INSERT INTO tblCrossSell_Request (itemID,sellDate,requestID,userID,status,comments) VALUES(@itemID, @sellDate, @requestID, @userID, @status,@comments)";
		private readonly string UPDATE_XSELL = "UPDATE tblCrossSell_Request SET itemID=@itemID, sellDate=@sellDate, requestID=@requestID, userID=@userID, status=@status, comments=@comments WHERE sellID=@sellID";
		private readonly string DELETE_XSELL = "DELETE FROM tblCrossSell_Request WHERE sellID=@sellID";
		/// <summary>
		/// Each cross-sell row is given its item name from tblLUT, matched on itemID, and the name
		/// of the selling user.
		/// </summary>
		private readonly string GET_XSELLS = "SELECT R.*, L.itemName, (U.firstName + ' ' + U.lastName) as username FROM tblCrossSell_Request AS R LEFT JOIN tblLUT AS L ON L.lutID=R.itemID LEFT JOIN tblUser AS U ON U.userID=R.userID WHERE R.requestID=@requestID";
		private readonly string GET_XSELLS_BY_USER = "SELECT * FROM tblCrossSell_Request WHERE userID=@userID";
		/// <summary>
		/// Finds cross-sells through their request's customerID. A cross-sell whose request is
		/// missing has a null R.customerID and is never returned.
		/// </summary>
		private readonly string GET_XSELLS_BY_CUSTOMER = "select CR.* FROM tblCrossSell_Request AS CR LEFT JOIN tblRequest AS R ON R.requestID=CR.requestID WHERE R.customerID = @custID";


		/// <summary>
		/// datediff(n, ...) measures whole minutes. Only status 2 or 3 requests are returned, and
		/// only when the service, visit or wait time is negative, meaning the timestamps are out of
		/// order. For example, timeIn 10:30 with timeSeen 10:15 gives a waitTime of -15.
		/// </summary>
		private readonly string GET_MISMATCH_REQUESTS = "select r.requestID, r.status, r.timeIn, rt.timeSeen, rt.timeOut,datediff(n, rt.timeSeen,rt.timeOut) as serviceTime, datediff(n, r.timeIn, rt.timeOut) as visitTime, datediff(n, r.timeIn, rt.timeSeen) as waitTime FROM tblRequest as r LEFT JOIN tblRequestTicket as rt on rt.requestID=r.requestID WHERE (R.status = 2 OR R.status = 3) AND (datediff(n, rt.timeSeen,rt.timeOut) < 0 OR datediff(n, r.timeIn,rt.timeOut) < 0 OR datediff(n, r.timeIn, rt.timeSeen) < 0)";

		private readonly string GET_APPOINTMENTS = "SELECT R.requestID, R.queueID, R.requestedUserID, " +
		"(C.firstName + ' ' + C.lastName) AS customerName, R.scheduledDate, L.locationName, " +
		"ISNULL((U.firstName + ' ' + U.lastName), 'First Available') as meetWith, C.firstName, C.lastName, R.status, " +
		"ISNULL(ISNULL(S.serviceName, RS.serviceDescOvrd), '') as serviceName " +
		"FROM tblRequest AS R " +
		"LEFT JOIN tblCustomer AS C ON C.customerID = R.customerID " +
		"LEFT JOIN tblQueue as Q on Q.queueID = R.queueID " +
		"LEFT JOIN tblLocation as L ON L.locationID = Q.locationID " +
		"LEFT JOIN tblRequest_Service AS RS ON RS.requestID = R.requestID " +
		"LEFT JOIN tblService AS S ON S.serviceID = RS.serviceID " +
		"LEFT JOIN tblUser AS U ON U.userID = R.requestedUserID " +
		"WHERE (R.status = @status OR (@status = -1 AND R.scheduledDate > '1/1/1900')) AND " + 
		" ((@startDate = '1/1/1900' AND @endDate = '1/1/1900') OR (R.scheduledDate >= @startDate AND R.scheduledDate < DATEADD(d,1,@endDate) ))" +
		" AND (Q.locationID = @locationID OR @locationID = 0) " +
		"ORDER BY R.scheduledDate";

		public static readonly string SELECT_ACTIVE_REQUESTS_V2 = "SELECT ISNULL(CO.counterName,'') AS counterName, RQ.status, RQ.timeSeen, RQ.requestID, RQ.queueID, RQ.dateIn, RQ.userID, " +
			"(RQU.firstName + ' ' + RQU.lastName) AS requestedUser, " +
			"Q.queueName,R.customerID, R.timeIn,R.ticketNumber, R.requestedUserID, R.specialReq, RS.serviceID,R.note,R.locationID,Q.maxWaitTime, Q.queueName, Q.hideFromQMonitor, RS.serviceDescOvrd, S.serviceName,S.colorCode, " +
			"C.firstName, C.lastName, C.middleName FROM tblRequest_Queue AS RQ " +
			"LEFT JOIN tblQueue AS Q ON Q.queueID=RQ.queueID " +
			"LEFT JOIN tblRequest as R ON R.requestID = RQ.requestID " +
			"LEFT JOIN tblCustomer AS C ON C.customerID = R.customerID " +
			"LEFT JOIN tblUser AS RQU ON RQU.userID=R.requestedUserID " +
			"LEFT JOIN tblRequest_Service AS RS ON (RS.requestID=R.requestID AND RS.ordinal=0) " +
			"LEFT JOIN tblService AS S ON S.serviceID = RS.serviceID " +
			" LEFT JOIN tblCounter AS CO ON CO.counterID=R.counterID " +
			"WHERE (RQ.status = @statusID OR @statusID = -1) AND (RQ.queueID = @queueID or @queueID = 0) " +
			"AND(RQ.locationID = @locationID OR @locationID = 0) " +
			"AND RQ.dateIn >= @startDate AND RQ.dateIn < DATEADD(d,1,@endDate)";

		/// <summary>
		/// Lists active-queue entries at one location whose queue has queueType 0. serviceRep shows
		/// 'Mobile User' when RQ.userID is -100 and otherwise the joined user's name. The company
		/// name comes from the customer's company.
		/// </summary>
		public static readonly string SELECT_ACTIVIE_VISITOR_REQUESTS_BY_LOCATION = "SELECT ISNULL(CO.counterName,'') AS counterName,serviceRep = CASE RQ.userID when -100 THEN 'Mobile User' else (U.firstName + ' ' + U.lastName)end, RQ.timeSeen, RQ.requestID, RQ.queueID, RQ.status, RQ.dateIn, " +
			"R.dateCreated, R.timeIn, R.requestedUserID, R.specialReq, R.note, R.ticketNumber, RS.serviceID, RS.serviceDescOvrd, " +
			"S.serviceName, S.colorCode, ISNULL(S.priority,0) AS priority, "+
			"C.firstName, C.lastName, C.middleName, (C.firstname + ' ' + C.lastName) AS customerName, CN.companyName, " +
			"Q.queueName, Q.queueType, Q.hideFromQMonitor, Q.maxWaitTime FROM tblRequest_Queue AS RQ " +
			"LEFT JOIN tblRequest as R ON R.requestID = RQ.requestID " +
			"LEFT JOIN tblQueue AS Q ON Q.queueID = RQ.queueID "+
			"LEFT JOIN tblRequest_Service AS RS ON (RS.requestID=R.requestID AND RS.ordinal=0) "+
			"LEFT JOIN tblService AS S ON S.serviceID = RS.serviceID " +
			"LEFT JOIN tblCustomer AS C ON C.customerID = R.customerID " +
			"LEFT JOIN tblCompany AS CN ON CN.companyID = C.companyID "+
			"LEFT JOIN tblUser as U ON U.userID = R.requestedUserID " +
			"LEFT JOIN tblCounter AS CO ON CO.counterID=R.counterID "+
			"WHERE RQ.locationID=@locationID AND Q.queueType = 0 AND RQ.dateIn >= @startDate AND RQ.dateIn < DATEADD(d,1,@endDate)";

		public static readonly string SELECT_ACTIVE_QUEUE_COUNT = "SELECT COUNT(*) as count FROM tblRequest_Queue WHERE queueID=@queueID AND dateIn >= @startDate AND "+
																  "dateIn < DATEADD(d,1,@startDate) AND (status=@status OR @status = -1)";
		/// <summary>
		/// Range version of the count, used by GetActiveQueueCount when an endDate later than
		/// 1900-01-01 is given.
		/// </summary>
		public static readonly string SELECT_ACTIVE_QUEUE_COUNT_RANGE = "SELECT COUNT(*) as count FROM tblRequest_Queue WHERE queueID=@queueID AND dateIn >= @startDate AND " +
																		 "dateIn < DATEADD(d,1,@endDate) AND (status=@status OR @status = -1)";

		/// <summary>
		/// No setup. DeleteRequest shows another RBase object receiving this instance's
		/// PrimaryConnect before it is used.
		/// </summary>
		public RServiceRequest()
		{
		}
		/// <summary>
		/// Finds the orphaned request of a user.
		/// </summary>
		/// <param name="userID">The user id.</param>
		/// <param name="locationID">The location id.</param>
		/// <returns></returns>
		public int FindOrphanedUserRequest(int userID, int locationID)
		{
			try
			{
				// Stays 0 when no row matches, and 0 is what callers receive for "no orphaned
				// request".
				int orphanedRequest=0;
				ParamHash parms  = new ParamHash();
				string sql = FIND_USER_ORPHAN_REQUESTS;
				parms.Add("@userID",userID,DbType.Int32);
				parms.Add("@locationID",locationID,DbType.Int32);
				// FIND_USER_ORPHAN_REQUESTS is TOP 1, so at most one row can come back.
				DataRow row = GetSingleRow(parms,sql);
				if(row!=null)
				{
					orphanedRequest= (int)row["requestID"];
				}

				return orphanedRequest;
			}
			catch(Exception ex)
			{  
				// The new Exception carries the declaring type, the method name, the original
				// message and the stack trace as text. The original exception is not attached as
				// InnerException. Every method below wraps failures the same way.
				throw new Exception(string.Format("{0}.{1}:{2} {3}",MethodBase.GetCurrentMethod().DeclaringType.FullName , MethodBase.GetCurrentMethod().Name,ex.Message,ex.StackTrace));
			} 
		}

		/// <summary>
		/// Same lookup as FindOrphanedUserRequest but with FIND_USER_ORPHAN_CALL_REQUEST, which
		/// checks tblRequest status 9 and takes no location.
		/// </summary>
		public int FindOrphanedUserCallRequest(int userID)
		{
			try
			{
				int orphanedRequest=0;
				ParamHash parms  = new ParamHash();
				string sql = FIND_USER_ORPHAN_CALL_REQUEST;
				parms.Add("@userID",userID,DbType.Int32);
				DataRow row = GetSingleRow(parms,sql);
				if(row!=null)
				{
					orphanedRequest= (int)row["requestID"];
				}

				return orphanedRequest;
			}
			catch(Exception ex)
			{  
				throw new Exception(string.Format("{0}.{1}:{2} {3}",MethodBase.GetCurrentMethod().DeclaringType.FullName , MethodBase.GetCurrentMethod().Name,ex.Message,ex.StackTrace));
			} 
		}

		/// <summary>
		/// Gets the closed requests without ticket.
		/// </summary>
		/// <returns></returns>
		public DataView GetClosedRequestsWithoutTicket()
		{
			try
			{
				// No parameters are needed. The caller gets the DefaultView of the first result
				// table.
				return GetRows(null,GET_CLOSED_REQUESTS_NO_TICKET).Tables[0].DefaultView;
			}
			catch(Exception ex)
			{  
				throw new Exception(string.Format("{0}.{1}:{2} {3}",MethodBase.GetCurrentMethod().DeclaringType.FullName , MethodBase.GetCurrentMethod().Name,ex.Message,ex.StackTrace));
			} 
		}

		/// <summary>
		/// Returns the broken pending service requests.
		/// </summary>
		/// <returns></returns>
		public DataView ReturnBrokenPendingServiceRequests()
		{
			try
			{
				// Each row holds the requestID, dateIn and queue name of an active-queue entry
				// whose request no longer exists.
				return GetRows(null,GET_BROKEN_REQUESTS).Tables[0].DefaultView;
			}
			catch(Exception ex)
			{  
				throw new Exception(string.Format("{0}.{1}:{2} {3}",MethodBase.GetCurrentMethod().DeclaringType.FullName , MethodBase.GetCurrentMethod().Name,ex.Message,ex.StackTrace));
			} 
		}

		/// <summary>
		/// Gets the mismatch requests.
		/// </summary>
		/// <returns></returns>
		public DataView GetMismatchRequests()
		{
			try
			{
				// The view includes the computed serviceTime, visitTime and waitTime columns in
				// minutes, so a caller can see which of them is negative.
				return GetRows(null,GET_MISMATCH_REQUESTS).Tables[0].DefaultView;
			}
			catch(Exception ex)
			{  
				throw new Exception(string.Format("{0}.{1}:{2} {3}",MethodBase.GetCurrentMethod().DeclaringType.FullName , MethodBase.GetCurrentMethod().Name,ex.Message,ex.StackTrace));
			}
		}

		/// <summary>
		/// Gets appointments for a given date range.
		/// </summary>
		/// <param name="startDate">The start date.</param>
		/// <param name="endDate">The end date</param>
		/// <param name="locationID">The location ID</param>
		/// <returns></returns>
		public DataView GetAppointments(DateTime startDate,DateTime endDate,int locationID)
		{
			// A null status becomes -1, so this returns every status that has a scheduled date,
			// within the range and location.
			return GetAppointments(startDate,endDate,locationID,null);
		}

		/// <summary>
		/// Gets appointments for a given date range.
		/// </summary>
		/// <param name="startDate">The start date.</param>
		/// <param name="endDate">The end date.</param>
		/// <param name="locationID">The location ID.</param>
		/// <param name="status">The status.</param>
		/// <returns></returns>
		public DataView GetAppointments(DateTime startDate,DateTime endDate,int locationID, RequestStatusType ? status)
		{
			try
			{
				ParamHash parms = new ParamHash();
				// -1 is the query's "any status" value, used when status is null.
				int stat = -1;
				if(status.HasValue)
					stat = (int)status.Value;

				// Only the date part is sent, so any time on startDate or endDate is dropped. The
				// query then adds a day to endDate to make that day inclusive.
				parms.Add("@startDate",startDate.ToShortDateString(),DbType.Date);
				parms.Add("@endDate",endDate.ToShortDateString(),DbType.Date);
				// Location 0 matches every location.
				parms.Add("@locationID",locationID,DbType.Int32);
				parms.Add("@status",stat,DbType.Int32);
				return GetRows(parms,GET_APPOINTMENTS).Tables[0].DefaultView;
			}
			catch(Exception ex)
			{  
				throw new Exception(string.Format("{0}.{1}:{2} {3}",MethodBase.GetCurrentMethod().DeclaringType.FullName , MethodBase.GetCurrentMethod().Name,ex.Message,ex.StackTrace));
			}
		}

		/// <summary>
		/// Gets the request.
		/// </summary>
		/// <param name="requestID">The request ID.</param>
		/// <returns></returns>
		public ServiceRequestDS GetRequest(int requestID)
		{
			try
			{
				// When no row matches, this newly constructed object is returned without any
				// fields set.
				ServiceRequestDS sr = new ServiceRequestDS();
				ParamHash parms  = new ParamHash();
				string sql = SELECT;
				parms.Add("@requestID",requestID,DbType.Int32);
				DataRow row = GetSingleRow(parms,sql);
				if(row!=null)
				{
					sr.RequestID = (int)row["requestID"];
					// Columns read with direct casts must not be DBNull in the row, or the cast
					// throws and the catch wraps the error. serviceID is checked first because the
					// ordinal-0 service join can find nothing.
					sr.CustomerID = (int)row["customerID"];
					sr.DateCreated =  Convert.ToDateTime(row["dateCreated"]);
					sr.CreatedBy = (int)row["createdBy"];
					sr.TimeIn = Convert.ToDateTime(row["timeIn"]);
					if(row["serviceID"] != DBNull.Value)
					{
						sr.ServiceID = (int)row["serviceID"];
					}
					sr.ServiceDescOvrd = row["serviceDescOvrd"].ToString();
					// The status is stored as a number. Enum.Parse accepts the numeric string and
					// returns the matching RequestStatusType, so a stored 0 becomes the member
					// whose value is 0.
					sr.Status =  (RequestStatusType)Enum.Parse(typeof(RequestStatusType),row["status"].ToString());
					sr.QueueID = (int)row["queueID"];
					sr.OriginatingRequestID = (int)row["originatingRequestID"];
					sr.RequestedUserID = (int)row["requestedUserID"];
					sr.Note = row["note"].ToString();
					sr.AccountID = (int)row["accountID"];
					sr.CounterID = (int)row["counterID"];
					sr.TicketNumber = (int)row["ticketNumber"];
					sr.ScheduledDate = Convert.ToDateTime(row["scheduledDate"]);
					sr.WorkTimeDur = Convert.ToInt32(row["workTimeDur"]);
					sr.NotifyBySMS = row["notifySMS"] != null ? Convert.ToBoolean(row["notifySMS"]): false;
					sr.ReferredBy = Convert.ToInt32(row["referredBy"]);
					// Reverses the comma join done in WriteRequest. An empty specialReq gives an
					// array holding one empty string, and WriteRequest turns that back into an
					// empty string.
					sr.SpecialNeeds = row["specialReq"].ToString().Split((','));
					sr.RequestedUserName = row["requestedUserName"].ToString();
					sr.CounterName = row["counterName"].ToString();
					// The appointment ID is stored as text and copied as it is.
					sr.ExchangeAppointmentID = row["appointmentID"].ToString();
					// dateIn comes from the active-queue join, so it is DBNull when the request
					// has no queue entry. It is read through the RBase helper instead of a cast.
					sr.RQDateIn = GetDataRowForType<DateTime>(row,"dateIn");

					// With a positive ServiceID the catalog name is used; otherwise the override
					// text is used. For example, ServiceID 0 with override "Notary" gives the
					// description "Notary".
					if(sr.ServiceID > 0)
					{
						sr.ServiceDescription = row["serviceName"].ToString();
					}
					else
					{
						sr.ServiceDescription = sr.ServiceDescOvrd;
					}

					// The middle name is included only when it is not empty. First "Ann", middle
					// "" and last "Lee" give "Ann Lee"; with middle "M" they give "Ann M Lee".
					if(!row["customerMiddle"].ToString().Equals(""))
					{
						sr.CustomerName = string.Format("{0} {1} {2}",row["customerFirstName"],row["customerMiddle"],row["customerLastName"]);
					}
					else
					{
						sr.CustomerName = string.Format("{0} {1}",row["customerFirstName"],row["customerLastName"]);
					}

					// Convert.ToInt32 is used here, and it throws if locationID is DBNull.
					sr.LocationID = Convert.ToInt32(row["locationID"]);

					// imageData holds the image file name as ASCII bytes, which is how
					// WriteRequest stores it. A decoding failure is swallowed, and ImageFilename
					// is left unset.
					if(row["imageData"] != DBNull.Value)
					{
						var nameArr = (byte[])row["imageData"];
						try
						{
							sr.ImageFilename =  Encoding.ASCII.GetString(nameArr);
						}
						catch(Exception)
						{}
					}
				}
				return sr;
			}
			catch(Exception ex)
			{  
				throw new Exception(string.Format("{0}.{1}:{2} {3}",MethodBase.GetCurrentMethod().DeclaringType.FullName , MethodBase.GetCurrentMethod().Name,ex.Message,ex.StackTrace));
			} 
		}

		/// <summary>
		/// Gets the active requests for a location.
		/// </summary>
		/// <param name="locationID">The location ID to get the active requests for</param>
		/// <param name="startDate">Gets the requests since this date</param>
		/// <returns></returns>
		public DataView GetActiveRequestsByLocation(int locationID, DateTime startDate,DateTime endDate, RequestStatusType? status)
		{
			try
			{
				// Queue 0 means every queue, so only location, status and dates filter the result.
				return GetActiveRequestsV2(0,status,startDate,endDate,locationID);
			}
			catch(Exception ex)
			{  
				throw new Exception(string.Format("{0}.{1}:{2} {3}",MethodBase.GetCurrentMethod().DeclaringType.FullName , MethodBase.GetCurrentMethod().Name,ex.Message,ex.StackTrace));
			} 
		}

		/// <summary>
		/// Gets the active service requests by Queue
		/// </summary>
		/// <param name="queueID"></param>
		/// <param name="startdate"></param>
		/// <param name="status"></param>
		/// <returns></returns>
		public DataView GetActiveRequestsByQueue(int queueID, DateTime startdate, DateTime endDate, RequestStatusType? status)
		{
			try
			{
				// Location 0 means every location, so only queue, status and dates filter the
				// result.
				return GetActiveRequestsV2(queueID,status,startdate,endDate,0);
			}
			catch(Exception ex)
			{  
				throw new Exception(string.Format("{0}.{1}:{2} {3}",MethodBase.GetCurrentMethod().DeclaringType.FullName , MethodBase.GetCurrentMethod().Name,ex.Message,ex.StackTrace));
			}
		}

		/// <summary>
		/// Gets the active requests by queue and location; a location ID of 0 covers all locations
		/// </summary>
		/// <param name="queueID"></param>
		/// <param name="statusID"></param>
		/// <param name="startDate"></param>
		/// <param name="locationID"></param>
		/// <returns></returns>
		private DataView GetActiveRequestsV2(int queueID, RequestStatusType? statusID,DateTime startDate, DateTime endDate, int locationID)
		{
			try
			{
				// -1 is the query's "any status" value and covers both a null status and All.
				int intstatusID=-1;
				if(statusID.HasValue)
				{
					// All is treated as "no status filter", so it maps to -1 like a null
					// status.
					if(statusID.ToString() != RequestStatusType.All.ToString())
						intstatusID = Convert.ToInt32(statusID);
				}

				ParamHash parms  = new ParamHash();
				string sql = SELECT_ACTIVE_REQUESTS_V2;
				// Both queueID 0 and locationID 0 are passed through as is, and the query reads
				// them as "any".
				parms.Add("@locationID",locationID,DbType.Int32);
				parms.Add("@queueID",queueID,DbType.Int32);
				parms.Add("@statusID",intstatusID,DbType.Int32);
				// A short date string with DbType.DateTime arrives as midnight of that day. With
				// DATEADD on @endDate, start and end 3/1 cover 3/1 00:00 up to 3/2 00:00.
				parms.Add("@startDate",startDate.ToShortDateString(),DbType.DateTime);
				parms.Add("@endDate",endDate.ToShortDateString(),DbType.DateTime);
				DataView dv = GetRows(parms,sql).Tables[0].DefaultView;
				return dv;
			}
			catch(Exception ex)
			{  
				throw new Exception(string.Format("{0}.{1}:{2} {3}",MethodBase.GetCurrentMethod().DeclaringType.FullName , MethodBase.GetCurrentMethod().Name,ex.Message,ex.StackTrace));
			} 
		}

		/// <summary>
		///  Gets the count for a given Queue.
		/// </summary>
		/// <param name="queueID">Queue ID</param>
		/// <param name="startDate">Start to calculate the count</param>
		/// <param name="statusID"></param>
		/// <returns>number of active items in a Queue.</returns>
		public int GetActiveQueueCount(int queueID,DateTime startDate,RequestStatusType ? statusID)
		{
			// The start day is also passed as the end day. For any date later than 1900-01-01 this
			// runs the range query over that one day.
			return GetActiveQueueCount(queueID,startDate,startDate,statusID);
		}

        /// <summary>
        ///  Gets the count for a given Queue.
        /// </summary>
        /// <param name="queueID">Queue ID</param>
        /// <param name="startDate">Start to calculate the count</param>
        /// <param name="endDate">Date to end calculation</param>
        /// <param name="statusID"></param>
        /// <returns>number of active items in a Queue.</returns>
        public int GetActiveQueueCount(int queueID, DateTime startDate, DateTime endDate, RequestStatusType? statusID)
        {
            try
            {
                // -1 counts every status.
                int istatus = -1;
                if (statusID.HasValue)
                {
                    // As in GetActiveRequestsV2, All counts every status.
                    if (statusID.ToString() != RequestStatusType.All.ToString())
                        istatus = Convert.ToInt32(statusID);
                }

                ParamHash parm = new ParamHash();
                var sql = SELECT_ACTIVE_QUEUE_COUNT;
                parm.Add("@queueID", queueID, DbType.Int32);
                parm.Add("@status", istatus, DbType.Int32);
                parm.Add("@startDate", startDate.ToShortDateString(), DbType.DateTime);
                // An endDate at or before 1900-01-01 counts only the start day with
                // SELECT_ACTIVE_QUEUE_COUNT. A later endDate switches to the range query, which is
                // the only one that uses @endDate.
                if (endDate > new DateTime(1900, 1, 1))
                {
                    parm.Add("@endDate", endDate.ToShortDateString(), DbType.DateTime);
                    sql = SELECT_ACTIVE_QUEUE_COUNT_RANGE;
                }
                // Reads the count column of the single result row as an int.
                return GetSingleValue<int>(parm, sql, "count");
            }
            catch (Exception ex)
            {
                throw new Exception($"{MethodBase.GetCurrentMethod().DeclaringType.FullName}.{MethodBase.GetCurrentMethod().Name}:{ex.Message} {ex.StackTrace}");
            }
        }
        /// <summary>
        /// Gets the requests based on parameters specified.
        /// </summary>
        /// <param name="queueID">Queue ID</param>
        /// <param name="statusID">Status ID</param>
        /// <param name="startDate">Starte Date to Search</param>
        /// <returns></returns>
        public DataTable GetRequests(int queueID, RequestStatusType statusID, DateTime startDate, DateTime endDate)
		{
			// User 0 and location 0 matter only when queueID is -1, because only
			// SELECT_ALL_BY_USER reads them.
			return GetRequests(queueID,statusID,startDate,endDate,0,0);
		}

		/// <summary>
		/// Gets the requests based on parameters specified.
		/// </summary>
		/// <param name="userID">The user ID.</param>
		/// <param name="locationID">The location ID.</param>
		/// <param name="queueID">Queue ID</param>
		/// <param name="statusID">Status ID</param>
		/// <param name="startDate">Starte Date to Search</param>
		/// <returns></returns>
		public DataTable GetRequests(int queueID, RequestStatusType statusID, DateTime startDate, DateTime endDate, int userID, int locationID)
		{
			try
			{
				DataTable dtRequests = new DataTable();
				bool useUser = false;

				ParamHash parms  = new ParamHash();
				string sql = "";
			
				// Chooses the query in this order. Pending always uses the scheduled-date
				// appointment query, whatever the queueID. Otherwise queueID -1 limits results to
				// the user's queues at a location, and any other queueID, including 0 for every
				// queue, uses SELECT_ALL.
				if(statusID==RequestStatusType.Pending)
				{
					sql = SELECT_ALL_APPT;
				}
				else
				{
					if(queueID == -1)
					{
						sql = SELECT_ALL_BY_USER;
						useUser = true;
					}
					else
					{
						sql = SELECT_ALL;
					}
				}

				// @queueID is added for all three queries. SELECT_ALL_APPT and SELECT_ALL_BY_USER
				// do not reference it.
				parms.Add("@queueID",queueID,DbType.Int32);
				// With SELECT_ALL, passing All returns every status, because the query treats
				// that value as "any".
				parms.Add("@statusID",(int)statusID,DbType.Int32);
				// Date-only values. The queries add a day to @endDate, so the end day is included
				// in full.
				parms.Add("@startDate",startDate.ToShortDateString(),DbType.Date);
				parms.Add("@endDate",endDate.ToShortDateString(),DbType.Date);

				// Only SELECT_ALL_BY_USER references @userID and @locationID.
				if(useUser)
				{
					parms.Add("@userID",userID,DbType.Int32);
					parms.Add("@locationID",locationID, DbType.Int32);
				}
			
				// Returns the first table itself instead of a view.
				dtRequests = GetRows(parms,sql).Tables[0];
				return dtRequests;
			}	
			catch(Exception ex)
			{
				throw new Exception(string.Format("{0}.{1}:{2} {3}",MethodBase.GetCurrentMethod().DeclaringType.FullName , MethodBase.GetCurrentMethod().Name,ex.Message,ex.StackTrace));
			}
		}

		/// <summary>
		/// Gets the request summary for the date range specified.
		/// </summary>
		/// <param name="startDate">Start date to search for</param>
		/// <param name="endDate">End Date to search for</param>
		/// <returns>DataView with results for the given range</returns>
		public DataView GetSummaryForDateRange(DateTime startDate, DateTime endDate,int? statusID, int? locationID)
		{
			try
			{
				ParamHash parms = new ParamHash();
				int istatus=-1;
				// The null defaults are the query's "any" values: -1 for status, 0 for location.
				int ilocation=0;
				if(statusID.HasValue)
				{
					// Status and location are passed as raw ints, so a caller can pass any value
					// that matches the status column.
					istatus = statusID.Value;
				}
				if(locationID.HasValue)
					ilocation = locationID.Value;

				parms.Add("@status",istatus,DbType.Int32);
				parms.Add("@startDate",startDate.ToShortDateString(),DbType.Date);
				parms.Add("@endDate",endDate.ToShortDateString(),DbType.Date);
				parms.Add("@locationID",ilocation,DbType.Int32);
				return GetRows(parms,GET_REQUEST_SUMMARY).Tables[0].DefaultView;
			}
			catch(Exception ex)
			{  
				throw new Exception(string.Format("{0}.{1}:{2} {3}",MethodBase.GetCurrentMethod().DeclaringType.FullName , MethodBase.GetCurrentMethod().Name,ex.Message,ex.StackTrace));
			}
		}

		public DataTable GetRequests(DateTime startDate, DateTime endDate)
		{
			// A null status becomes -1 below, so this returns requests of every status in the
			// range.
			return GetRequests(null,startDate,endDate);
		}

		public DataTable GetRequests(RequestStatusType? statusID, DateTime startDate, DateTime endDate)
		{
			try
			{
				ParamHash parms = new ParamHash();
				int istatus=-1;
				if(statusID.HasValue)
				{
					// -1 is the query's "any status" value, used when no status is given.
					istatus = (int)statusID.Value;
				}
				parms.Add("@status",istatus,DbType.Int32);
				parms.Add("@startDate",startDate.ToShortDateString(),DbType.Date);
				parms.Add("@endDate",endDate.ToShortDateString(),DbType.Date);
				return GetRows(parms,GET_REQUESTS_VER2).Tables[0];
			}
			catch(Exception ex)
			{  
				throw new Exception(string.Format("{0}.{1}:{2} {3}",MethodBase.GetCurrentMethod().DeclaringType.FullName , MethodBase.GetCurrentMethod().Name,ex.Message,ex.StackTrace));
			}
		}

		public DataView GetContactQueueRequests(int queueID, DateTime startDate, DateTime endDate)
		{
			try
			{
				ParamHash parms = new ParamHash();
				parms.Add("@queueID",queueID,DbType.Int32);
				// Unlike most methods here, the dates are sent as full DateTime values, so their
				// time parts count. An endDate of 3/1 14:00 gives an upper bound of 3/2 14:00.
				parms.Add("@startDate",startDate,DbType.DateTime);
				parms.Add("@endDate",endDate,DbType.DateTime);
				return GetRows(parms,GET_CONTACT_QUEUE_REQUESTS).Tables[0].DefaultView;
			}
			catch(Exception ex)
			{  
				throw new Exception(string.Format("{0}.{1}:{2} {3}",MethodBase.GetCurrentMethod().DeclaringType.FullName , MethodBase.GetCurrentMethod().Name,ex.Message,ex.StackTrace));
			}
		}

		/// <summary>
		/// Gets the customer requests based on the customerID
		/// </summary>
		/// <param name="customerID"></param>
		/// <returns></returns>
		public DataTable GetCustomerRequests(int customerID)
		{
			try
			{
				// This empty table is replaced by the query result before it is returned.
				DataTable dtRequests = new DataTable();
				ParamHash parms  = new ParamHash();
				string sql = GET_CUSTOMER_REQUESTS;
				parms.Add("@customerID",customerID,DbType.Int32);
				dtRequests = GetRows(parms,sql).Tables[0];
				return dtRequests;
			}	
			catch(Exception ex)
			{
				throw new Exception(string.Format("{0}.{1}:{2} {3}",MethodBase.GetCurrentMethod().DeclaringType.FullName , MethodBase.GetCurrentMethod().Name,ex.Message,ex.StackTrace));
			}
		}


		/// <summary>
		/// Gets the customer requests based on the internal customer ID
		/// </summary>
		/// <param name="internalCustomerID"></param>
		/// <returns></returns>
		public DataTable GetCustomerRequests(string internalCustomerID)
		{
			try
			{
				DataTable dtRequests = new DataTable();
				ParamHash parms  = new ParamHash();
				string sql = GET_CUSTOMER_REQUESTS_BY_INTERNAL;
				// Sent as a string because internalCustomerID is a text key, not an int.
				parms.Add("@internalCustomerID",internalCustomerID,DbType.String);
				dtRequests = GetRows(parms,sql).Tables[0];
				return dtRequests;
			}	
			catch(Exception ex)
			{
				throw new Exception(string.Format("{0}.{1}:{2} {3}",MethodBase.GetCurrentMethod().DeclaringType.FullName , MethodBase.GetCurrentMethod().Name,ex.Message,ex.StackTrace));
			}
		}
		/// <summary>
		/// Seachs requests by lastname, first name and requestID
		/// </summary>
		/// <param name="searchParam"></param>
		/// <returns></returns>
		public DataTable SearchRequests(SearchParam searchParam)
		{
			try
			{
				DataTable dtRequests = new DataTable();
				ParamHash parms  = new ParamHash();
				string sql = SEARCH;
				// SearchBucket3 holds the request number as text. An empty value becomes 0, which
				// the query reads as "any request". Non-numeric text makes Convert.ToInt32 throw,
				// and the catch wraps that error.
				int requestid= !searchParam.SearchBucket3.Equals("") ? Convert.ToInt32(searchParam.SearchBucket3) : 0;
				parms.Add("@startDate",searchParam.StartDate.ToShortDateString(),DbType.Date);
				parms.Add("@endDate",searchParam.EndDate.ToShortDateString(),DbType.Date);
				// SearchBucket1 and SearchBucket2 supply the first and last name patterns. An
				// empty first name matches every first name because of the surrounding '%'.
				parms.Add("@firstName",searchParam.SearchBucket1,DbType.String);
				parms.Add("@lastName",searchParam.SearchBucket2,DbType.String);
				parms.Add("@requestID",requestid,DbType.Int32);
				// LocationID 0 searches every location.
				parms.Add("@locationID",searchParam.LocationID,DbType.Int32);
				dtRequests = GetRows(parms,sql).Tables[0];
				return dtRequests;
			}	
			catch(Exception ex)
			{
				throw new Exception(string.Format("{0}.{1}:{2} {3}",MethodBase.GetCurrentMethod().DeclaringType.FullName , MethodBase.GetCurrentMethod().Name,ex.Message,ex.StackTrace));
			}
		}

        /// <summary>
        /// Writes the request
        /// </summary>
        /// <param name="sr"></param>
        /// <returns>request ID for the write</returns>
        public int WriteRequest(ServiceRequestDS sr)
        {
            // Writes with the Lobby queue type, so the active queue is kept in step.
            return WriteRequest(sr, QueueType.Lobby);
        }

		/// <summary>
		/// Writes the request
		/// </summary>
		/// <param name="sr"></param>
		/// <param name="queueType"></param>
		/// <returns>request ID for the write</returns>
		public int WriteRequest(ServiceRequestDS sr, QueueType queueType)
		{
			return WriteRequest(sr,QueueType.Lobby,false);
		}
		/// <summary>
		/// Writes the request, if this is an acutal appoinement then we should not update the active Q
		/// </summary>
		/// <param name="sr"></param>
		/// <param name="queueType"></param>
		/// <param name="isAppointment">Indicates if this an an Appointment check in, do not save this to the active Queue</param>
		/// <returns>request ID for the write</returns>
		public int WriteRequest(ServiceRequestDS sr, QueueType queueType, bool isAppointment)
		{
			// The request's own TimeIn becomes the dateIn of any active-queue entry written.
			return WriteRequest(sr,QueueType.Lobby,isAppointment,false,sr.TimeIn); 
		}

		/// <summary>
		/// Writes the request
		/// </summary>
		/// <param name="sr"></param>
		/// <param name="queueType"></param>
		/// <param name="isAppointment">Indicates if this an an Appointment check in, do not save this to the active Queue</param>
		/// <returns>request ID for the write</returns>
		public int WriteRequest(ServiceRequestDS sr, QueueType queueType, bool isAppointment, bool isAppointmentCheckin, DateTime timeIn)
		{
			try
			{
				int insertID =0;
				bool insert=false;
				ParamHash parms  = new ParamHash();
				string sql = "";
			
				// A RequestID of 0 marks a new request. Any other value updates the row with that
				// ID.
				if(sr.RequestID == 0)
				{
					sql = INSERT;
					insert=true;
				}
				else
				{
					sql = UPDATE;
				}

				// Added on insert as well. INSERT does not reference it, and UPDATE uses it in its
				// WHERE clause.
				parms.Add("@requestID",sr.RequestID,DbType.Int32);
				parms.Add("@customerID",sr.CustomerID,DbType.Int32);
				// Only the date part of DateCreated is stored. TimeIn keeps its full time.
				parms.Add("@dateCreated",sr.DateCreated.ToShortDateString(),DbType.Date);
				parms.Add("@createdBy",sr.CreatedBy,DbType.Int32);
				parms.Add("@timeIn",sr.TimeIn,DbType.DateTime);
				parms.Add("@status",sr.Status,DbType.Int32);
				parms.Add("@queueID",sr.QueueID,DbType.Int32);
				parms.Add("@originatingRequestID",sr.OriginatingRequestID,DbType.Int32);
				parms.Add("@requestedUserID",sr.RequestedUserID,DbType.Int32);
				parms.Add("@note",sr.Note,DbType.String);
				parms.Add("@accountID",sr.AccountID,DbType.Int32);
				parms.Add("@counterID",sr.CounterID,DbType.Int32);
				parms.Add("@ticketNumber",sr.TicketNumber,DbType.Int32);
				parms.Add("@scheduledDate",sr.ScheduledDate,DbType.DateTime);
				parms.Add("@workTimeDur",sr.WorkTimeDur,DbType.Int32);
				parms.Add("@notifySMS",sr.NotifyBySMS,DbType.Boolean);
				parms.Add("@referredBy",sr.ReferredBy,DbType.Int32);

				string specialReq = "";

				// SpecialNeeds is joined with commas, the format GetRequest splits. {"A","B"}
				// becomes "A,B". A null list is stored as an empty string.
				if(sr.SpecialNeeds!=null)
				{
					foreach(string str in sr.SpecialNeeds)
					{
						specialReq+=str;
						specialReq+=",";
					}
					// remove last comma
					if(specialReq.Length>0)
						specialReq = specialReq.Substring(0,specialReq.Length-1);
				}

				parms.Add("@specialReq",specialReq,DbType.String);
				parms.Add("@locationID",sr.LocationID,DbType.Int32);
				parms.Add("@appointmentID",sr.ExchangeAppointmentID,DbType.String);
				//If we have image data, lets save it.
				if(!string.IsNullOrEmpty(sr.ImageFilename))
				{ 
					// Encoding.ASCII replaces any non-ASCII character with '?', so the name
					// GetRequest reads back may differ from the one written.
					var nameArr = Encoding.ASCII.GetBytes(sr.ImageFilename);
					parms.Add("@imageData",nameArr,DbType.Binary);
				}
				else//Assume we donot have image data
				{
					// Sends DBNull, so an update clears any stored image name.
					parms.Add("@imageData",DBNull.Value,DbType.Binary);
				}

				var rowsAffected=0;
				// rowsAffected decides whether anything follows. If no row was written, the queue
				// sync is skipped and 0 is returned.
				object objID = WriteSingleRow(parms,sql,out rowsAffected);
				if(rowsAffected > 0)
				{
					// Only the Lobby path syncs tblRequest_Queue. Any other queue type just
					// returns the request ID.
					if(queueType == QueueType.Lobby)
					{
						if(sr.RequestID == 0)//assume an insert
						{
							// The object returned by the INSERT is read as the new request ID.
							insertID = Convert.ToInt32(objID);
							//set the originating ID to the new ID when none was given
							if(sr.OriginatingRequestID == 0)
							{
								// Points the new row's originatingRequestID at its own ID, using
								// the ID just returned.
								sql = "UPDATE tblRequest SET originatingRequestID=@requestID WHERE requestID=@requestID";
								parms  = new ParamHash();
								parms.Add("@requestID",insertID,DbType.Int32);
								WriteSingleRow(parms,sql);
							}

							if(insert)
							{

								// New Appointment and Pending_Call requests are not placed in the
								// active queue. Every other status gets a queue entry at insert
								// time.
								if(sr.Status != RequestStatusType.Appointment && sr.Status != RequestStatusType.Pending_Call)
								{
									//get the queue's location ID
									sql = "SELECT L.locationID from tblLocation AS L LEFT JOIN tblQueue AS Q ON Q.locationID=L.locationID WHERE Q.queueID=@queueID";
									parms  = new ParamHash();
									parms.Add("@queueID",sr.QueueID,DbType.Int32);
									// The queue entry's location is looked up from the request's
									// queue, not taken from sr.LocationID.
									int locationID = Convert.ToInt32(GetSingleValue(parms,sql,"locationID"));


									//writes to the active requests table
									sql = INSERT_ACTIVE_REQUEST;
									parms  = new ParamHash();
									parms.Add("@requestID",insertID,DbType.Int32);
									parms.Add("@status",(int)sr.Status,DbType.Int32);
									parms.Add("@queueID",sr.QueueID,DbType.Int32);
									parms.Add("@locationID",locationID,DbType.Int32);
									// dateIn is the timeIn argument. The shorter overloads pass
									// sr.TimeIn here.
									parms.Add("@dateIn",timeIn,DbType.DateTime);
									// A new entry has no assigned user yet (0), and its timeSeen
									// holds the 1900-01-01 sentinel.
									parms.Add("@userID",0,DbType.Int32);
									parms.Add("@timeSeen",new DateTime(1900,1,1),DbType.DateTime);
									parms.Add("@notifySMS",sr.NotifyBySMS,DbType.Boolean);
									WriteSingleRow(parms,sql);
								}
							}
						}
						else//update
						{
							insertID = sr.RequestID;

							// An appointment check-in skips the queue sync. Only tblRequest is
							// updated.
							if(!isAppointment)
							{
							string tempSql ="";

							// Pending, InService and Pending_Call insert or update the queue
							// entry. Completed, Abandonded and Void remove it. Any other status
							// leaves the queue table as it is. Unlike the insert path, an update
							// to Pending_Call does put the request in the queue.
							switch(sr.Status)
							{
								case RequestStatusType.Pending:
								case RequestStatusType.InService:
								case RequestStatusType.Pending_Call:

									parms  = new ParamHash();
										ParamHash lookupParms = new ParamHash();
										lookupParms.Add("@requestID",sr.RequestID,DbType.Int32);
										lookupParms.Add("@queueID",sr.QueueID,DbType.Int32);
										// Checks whether the request already has an active-queue
										// row, which decides between insert and update.
										tempSql = "SELECT COUNT(*) as recCount FROM tblRequest_Queue WHERE requestID=@requestID";
										int count = Convert.ToInt32(GetSingleValue(lookupParms,tempSql,"recCount"));

									tempSql = "SELECT L.locationID from tblLocation AS L LEFT JOIN tblQueue AS Q ON Q.locationID=L.locationID WHERE Q.queueID=@queueID";
									// Uses the same queue-to-location lookup as the insert path,
									// with the same parameter set.
									int locationID = Convert.ToInt32(GetSingleValue(lookupParms,tempSql,"locationID"));

									// With no existing row, a new one is inserted with user 0 and
									// the sentinel timeSeen. With an existing row,
									// UDPATE_ACTIVE_REQUEST keeps its user and timeSeen.
									if(count == 0)
									{
											tempSql = INSERT_ACTIVE_REQUEST;
											parms.Add("@userID", 0,DbType.Int32);
											parms.Add("@timeSeen", new DateTime(1900,1,1),DbType.DateTime);

									}
									else
									{
											tempSql  = UDPATE_ACTIVE_REQUEST;
									}

									parms.Add("@requestID",sr.RequestID,DbType.Int32);
									parms.Add("@status",(int)sr.Status,DbType.Int32);
									parms.Add("@queueID",sr.QueueID,DbType.Int32);
									parms.Add("@locationID",locationID,DbType.Int32);
									parms.Add("@dateIn",timeIn,DbType.DateTime);
									parms.Add("@notifySMS",sr.NotifyBySMS,DbType.Boolean);
									WriteSingleRow(parms,tempSql);

									break;
								case RequestStatusType.Completed:
								case RequestStatusType.Abandonded: 
								case RequestStatusType.Void:
									// A finished request leaves the active queue.
									// DeleteSingleRow's count is not checked, so a request that
									// had no queue entry does not cause an error.
									tempSql = DELETE_ACTIVE_REQUEST;
									parms  = new ParamHash();
									parms.Add("@requestID",sr.RequestID,DbType.Int32);
									DeleteSingleRow(parms,tempSql);
									break;
							}
							}
						}
					}
					else
					{
						// For non-Lobby writes, a new ID comes from the INSERT result and an
						// update returns the ID it was given.
						if(sr.RequestID == 0)
						{
							insertID = Convert.ToInt32(objID);
						}
						else
						{
							insertID = sr.RequestID;
						}
					}
				}


				// 0 means no row was written, because rowsAffected was 0.
				return insertID;
			}
			catch(Exception ex)
			{
				throw new Exception(string.Format("{0}.{1}:{2} {3}",MethodBase.GetCurrentMethod().DeclaringType.FullName , MethodBase.GetCurrentMethod().Name,ex.Message,ex.StackTrace));
			} 
		}

		public bool DeleteRequest(int requestID)
		{
			try
			{
				bool returnValue=false;
				ParamHash parms  = new ParamHash();
				string sql = DELETE;
				parms.Add("@requestID",requestID,DbType.Int32);
				// The result reflects only the tblRequest delete. It is true when at least one row
				// went.
				int count = DeleteSingleRow(parms,sql);

				if(count>0)returnValue=true;

				//delete requestID from active Q table
				sql = DELETE_ACTIVE_REQUEST;
				// Reuses the same @requestID parameters to remove the active-queue row, whether or
				// not the request row existed.
				DeleteSingleRow(parms,sql);

				// The custom-field object is given this instance's connection before it deletes
				// the request's custom field values. Its result does not change the return value.
				RCustomField rCustom = new RCustomField();
				rCustom.PrimaryConnect = this.PrimaryConnect;
				rCustom.DeleteCustomFieldValues(false,requestID);
				
				return returnValue;
			}
			catch(Exception ex)
			{
				throw new Exception(string.Format("{0}.{1}:{2} {3}",MethodBase.GetCurrentMethod().DeclaringType.FullName , MethodBase.GetCurrentMethod().Name,ex.Message,ex.StackTrace));
			} 
		}

		/// <summary>
		/// Writes a service ticket
		/// </summary>
		/// <param name="serviceTicket"></param>
		/// <returns></returns>
		public int WriteRequestService(ServiceTicketDS serviceTicket)
		{
			try
			{
				int insertID =0;
				ParamHash parms  = new ParamHash();
				string sql = "";
			
				// A ReqServID of 0 inserts a new service; any other value updates that row.
				if(serviceTicket.ReqServID == 0)
				{
					sql = INSERT_SERVICE;
				}
				else
				{
					sql = UPDATE_SERVICE;
				}

				// Every parameter is added for both statements. INSERT_SERVICE ignores @reqServID
				// and @ordinal and computes the ordinal itself.
				parms.Add("@reqServID",serviceTicket.ReqServID,DbType.Int32);
				parms.Add("@requestID",serviceTicket.RequestID,DbType.Int32);
				parms.Add("@serviceID",serviceTicket.ServiceID,DbType.Int32);
				parms.Add("@serviceDescOvrd",serviceTicket.ServiceDescOvrd,DbType.String);
				parms.Add("@ordinal",serviceTicket.Ordinal,DbType.Int32);
				parms.Add("@timeStart",serviceTicket.TimeStart,DbType.DateTime);
				// Passing 1900-01-01 as TimeEnd leaves the service open, so GetLastRequestService
				// will find it.
				parms.Add("@timeEnd",serviceTicket.TimeEnd,DbType.DateTime);

				var rowsAffected=0;
				// For an insert, the returned object is read as the new reqServID.
				var objID = WriteSingleRow(parms,sql,out rowsAffected);
	
				if(rowsAffected > 0)
				{
					if(serviceTicket.ReqServID == 0)
					{
						insertID = Convert.ToInt32(objID);
					}
					else
					{
						insertID = serviceTicket.RequestID;
					}
				}
				// 0 means no row was written.
				return insertID;
			}
			catch(Exception ex)
			{
				throw new Exception(string.Format("{0}.{1}:{2} {3}",MethodBase.GetCurrentMethod().DeclaringType.FullName , MethodBase.GetCurrentMethod().Name,ex.Message,ex.StackTrace));
			} 
		}

		/// <summary>
		/// Deletes all services for a request
		/// </summary>
		/// <param name="requestID"></param>
		/// <returns></returns>
		public bool DeleteAllRequestService(int requestID)
		{
			try
			{
				bool returnValue=false;
				ParamHash parms  = new ParamHash();
				string sql = DELETE_SERVICE_ALL;
				parms.Add("@requestID",requestID,DbType.Int32);
				// Removes every service of the request, including ordinal 0. Queries that join the
				// main service then return null service columns for it.
				int count = DeleteSingleRow(parms,sql);
				if(count>0)returnValue=true;

				return returnValue;
			}
			catch(Exception ex)
			{
				throw new Exception(string.Format("{0}.{1}:{2} {3}",MethodBase.GetCurrentMethod().DeclaringType.FullName , MethodBase.GetCurrentMethod().Name,ex.Message,ex.StackTrace));
			} 
		}

		/// <summary>
		/// Deletes a request service
		/// </summary>
		/// <param name="reqSrvID"></param>
		/// <returns></returns>
		public bool DeleteRequestService(int reqSrvID)
		{
			try
			{
				bool returnValue=false;
				ParamHash parms  = new ParamHash();
				string sql = DELETE_SERVICE;
				parms.Add("@reqServID",reqSrvID,DbType.Int32);
				// true only when a row with that reqServID existed and was removed.
				int count = DeleteSingleRow(parms,sql);
				if(count>0)returnValue=true;

				return returnValue;
			}
			catch(Exception ex)
			{
				throw new Exception(string.Format("{0}.{1}:{2} {3}",MethodBase.GetCurrentMethod().DeclaringType.FullName , MethodBase.GetCurrentMethod().Name,ex.Message,ex.StackTrace));
			} 
		}

		/// <summary>
		/// Gets all request services for a request
		/// </summary>
		/// <param name="requestID"></param>
		/// <returns></returns>
		public DataTable GetRequestServices(int requestID)
		{
			try
			{
				DataTable tblReqSrvs = new DataTable();
				ParamHash parms = new ParamHash();
				string sql = GET_SERVICES;
				parms.Add("@requestID",requestID,DbType.Int32);
				// One row per service, with a null serviceName when the service ID has no catalog
				// entry.
				tblReqSrvs = GetRows(parms,sql).Tables[0];
				return tblReqSrvs;
			}
			catch(Exception ex)
			{
				throw new Exception(string.Format("{0}.{1}:{2} {3}",MethodBase.GetCurrentMethod().DeclaringType.FullName , MethodBase.GetCurrentMethod().Name,ex.Message,ex.StackTrace));
			} 
		}

		/// <summary>
		/// Gets the open service of a request
		/// </summary>
		/// <param name="requestID"></param>
		/// <returns></returns>
		public ServiceTicketDS GetLastRequestService(int requestID)
		{
			try
			{
				// When no open service exists, this newly constructed object is returned without
				// any fields set.
				ServiceTicketDS sts = new ServiceTicketDS();
				ParamHash parms  = new ParamHash();
				string sql = GET_LAST_REQUEST_SERVICE;
				parms.Add("@requestID",requestID,DbType.Int32);
				// If several services are still open, GetSingleRow supplies one of them.
				DataRow row = GetSingleRow(parms,sql);
				if(row != null)
				{
					sts.ReqServID = Convert.ToInt32(row["reqServID"]);
					sts.RequestID = Convert.ToInt32(row["requestID"]);
					// Convert.ToInt32 throws on DBNull, so serviceID, ordinal and the other
					// converted columns must be set in the stored row.
					sts.ServiceID = Convert.ToInt32(row["serviceID"]);
					sts.ServiceDescOvrd = row["serviceDescOvrd"].ToString();
					sts.Ordinal = Convert.ToInt32(row["ordinal"]);
					sts.TimeStart = Convert.ToDateTime(row["timeStart"]);
					sts.TimeEnd = Convert.ToDateTime(row["timeEnd"]);
					// serviceName is an empty string when the catalog has no match, because the
					// query wraps it in ISNULL.
					sts.ServiceName = row["serviceName"].ToString();

				}
				return sts;
			}
			catch(Exception ex)
			{
				throw new Exception(string.Format("{0}.{1}:{2} {3}",MethodBase.GetCurrentMethod().DeclaringType.FullName , MethodBase.GetCurrentMethod().Name,ex.Message,ex.StackTrace));
			} 
		}

		/// <summary>
		/// Gets a request service by its ID
		/// </summary>
		/// <param name="requestServiceID"></param>
		/// <returns></returns>
		public ServiceTicketDS GetRequestService(int requestServiceID)
		{
			try
			{
				// Same fields as GetLastRequestService except ServiceName, which
				// GET_REQUEST_SERVICE does not select.
				ServiceTicketDS sts = new ServiceTicketDS();
				ParamHash parms  = new ParamHash();
				string sql = GET_REQUEST_SERVICE;
				parms.Add("@requestServiceID",requestServiceID,DbType.Int32);
				DataRow row = GetSingleRow(parms,sql);
				if(row != null)
				{
					sts.ReqServID = Convert.ToInt32(row["reqServID"]);
					sts.RequestID = Convert.ToInt32(row["requestID"]);
					sts.ServiceID = Convert.ToInt32(row["serviceID"]);
					sts.ServiceDescOvrd = row["serviceDescOvrd"].ToString();
					sts.Ordinal = Convert.ToInt32(row["ordinal"]);
					sts.TimeStart = Convert.ToDateTime(row["timeStart"]);
					sts.TimeEnd = Convert.ToDateTime(row["timeEnd"]);
				}
				return sts;
			}
			catch(Exception ex)
			{
				throw new Exception(string.Format("{0}.{1}:{2} {3}",MethodBase.GetCurrentMethod().DeclaringType.FullName , MethodBase.GetCurrentMethod().Name,ex.Message,ex.StackTrace));
			} 
		}

		/// <summary>
		/// Writes a cross sell item
		/// </summary>
		/// <param name="crossSellDS"></param>
		/// <returns></returns>
		public int WriteCrossSell(CrossSellDS crossSellDS)
		{
			try
			{
				int insertID =0;
				string sql = "";

				ParamHash parms  = new ParamHash();
				// A SellID of 0 inserts a new item; any other value updates that item.
				if(crossSellDS.SellID == 0)
				{
					sql = INSERT_XSELL;
				}
				else
				{
					sql = UPDATE_XSELL;
				}
				// A null Comments is replaced with an empty string on the caller's object before
				// it is written.
				if(crossSellDS.Comments==null)crossSellDS.Comments="";
				parms.Add("@sellID",crossSellDS.SellID,DbType.Int32);
				parms.Add("@itemID",crossSellDS.ItemID,DbType.Int32);
				// Only the date part of SellDate is stored.
				parms.Add("@sellDate",crossSellDS.SellDate.ToShortDateString(),DbType.Date);
				parms.Add("@requestID",crossSellDS.RequestID,DbType.Int32);
				parms.Add("@userID",crossSellDS.UserID,DbType.Int32);
				parms.Add("@status",(int)crossSellDS.Status,DbType.Int32);
				parms.Add("@comments",crossSellDS.Comments,DbType.String);

				var rowsAffected=0;
				var objID = WriteSingleRow(parms,sql,out rowsAffected);

				if(rowsAffected > 0)
				{
					if(crossSellDS.SellID == 0)
					{
						// For an insert, the returned object is read as the new sellID.
						insertID = Convert.ToInt32(objID);
					}
					else
					{
						// An update returns 1 to mean success, not the sellID. 0 still means no
						// row was written.
						insertID = 1;
					}
				}
				return insertID;
			}
			catch(Exception ex)
			{
				throw new Exception(string.Format("{0}.{1}:{2} {3}",MethodBase.GetCurrentMethod().DeclaringType.FullName , MethodBase.GetCurrentMethod().Name,ex.Message,ex.StackTrace));
			} 
		}

		/// <summary>
		/// Deletes a cross sell item
		/// </summary>
		/// <param name="sellID"></param>
		/// <returns></returns>
		public bool DeleteCrossSellItem(int sellID)
		{
			try
			{
				bool returnValue=false;
				ParamHash parms  = new ParamHash();
				string sql = DELETE_XSELL;
				parms.Add("@sellID",sellID,DbType.Int32);
				// true only when a row with that sellID existed and was removed.
				int count = DeleteSingleRow(parms,sql);
				if(count>0)returnValue=true;

				return returnValue;
			}
			catch(Exception ex)
			{
				throw new Exception(string.Format("{0}.{1}:{2} {3}",MethodBase.GetCurrentMethod().DeclaringType.FullName , MethodBase.GetCurrentMethod().Name,ex.Message,ex.StackTrace));
			} 
		}

		/// <summary>
		/// Gets all cross sell items for a request
		/// </summary>
		/// <param name="requestID"></param>
		/// <returns></returns>
		public DataTable GetCrossSellItemsByRequest(int requestID)
		{
			try
			{
				DataTable tblXSell = new DataTable();
				ParamHash parms = new ParamHash();
				string sql = GET_XSELLS;
				parms.Add("@requestID",requestID,DbType.Int32);
				// Each row includes itemName and the selling user's name from the joins.
				tblXSell = GetRows(parms,sql).Tables[0];
				return tblXSell;
			}
			catch(Exception ex)
			{
				throw new Exception(string.Format("{0}.{1}:{2} {3}",MethodBase.GetCurrentMethod().DeclaringType.FullName , MethodBase.GetCurrentMethod().Name,ex.Message,ex.StackTrace));
			} 
		}

		/// <summary>
		/// Gets cross sell items by user
		/// </summary>
		/// <param name="userID"></param>
		/// <returns></returns>
		public DataTable GetCrossSellItemsByUser(int userID)
		{
			try
			{
				DataTable tblXSell = new DataTable();
				ParamHash parms = new ParamHash();
				string sql = GET_XSELLS_BY_USER;
				parms.Add("@userID",userID,DbType.Int32);
				// Plain rows from tblCrossSell_Request, with no names joined.
				tblXSell = GetRows(parms,sql).Tables[0];
				return tblXSell;
			}
			catch(Exception ex)
			{
				throw new Exception(string.Format("{0}.{1}:{2} {3}",MethodBase.GetCurrentMethod().DeclaringType.FullName , MethodBase.GetCurrentMethod().Name,ex.Message,ex.StackTrace));
			} 
		}

		/// <summary>
		/// Gets cross sell data by customer
		/// </summary>
		/// <param name="custID"></param>
		/// <returns></returns>
		public DataTable GetCrossSellItemsByCustomer(int custID)
		{
			try
			{
				DataTable tblXSell = new DataTable();
				ParamHash parms = new ParamHash();
				string sql = GET_XSELLS_BY_CUSTOMER;
				parms.Add("@custID",custID,DbType.Int32);
				parms.Add("@tableID",(int)LUTTableID.CrossSell,DbType.Int32);
				// Returns cross-sell rows for every request of the customer.
				tblXSell = GetRows(parms,sql).Tables[0];
				return tblXSell;
			}
			catch(Exception ex)
			{
				throw new Exception(string.Format("{0}.{1}:{2} {3}",MethodBase.GetCurrentMethod().DeclaringType.FullName , MethodBase.GetCurrentMethod().Name,ex.Message,ex.StackTrace));
			} 
		}

		/// <summary>
		/// Gets data for the active visitor requests, this represents a list of people whom are currently in the store
		/// </summary>
		/// <param name="locationID">The location ID to show data for</param>
		/// <param name="startDate">The day to show request for</param>
		/// <returns></returns>
		public DataView GetActiveVisitorRequests(int locationID, DateTime startDate, DateTime endDate)
		{
			try
			{
				ParamHash parms = new ParamHash();
				parms.Add("@locationID",locationID,DbType.Int32);
				// Short date strings arrive as midnight, so the range runs from the start day
				// through the whole end day.
				parms.Add("@startDate",startDate.ToShortDateString(),DbType.DateTime);
				parms.Add("@endDate",endDate.ToShortDateString(),DbType.DateTime);
				return GetRows(parms,SELECT_ACTIVIE_VISITOR_REQUESTS_BY_LOCATION).Tables[0].DefaultView;
			}
			catch(Exception ex)
			{
				throw new Exception(string.Format("{0}.{1}:{2} {3}",MethodBase.GetCurrentMethod().DeclaringType.FullName , MethodBase.GetCurrentMethod().Name,ex.Message,ex.StackTrace));
			} 
		}

		/// <summary>
		/// Gets requests for a given location.
		/// </summary>
		/// <param name="status">The status</param>
		/// <param name="startDate">The start date</param>
		/// <param name="endDate">The end date</param>
		/// <param name="locationID">The location ID</param>
		/// <returns></returns>
		public DataView GetRequestsForLocation(int locationID,RequestStatusType status, DateTime startDate, DateTime endDate)
		{
			try
			{
				ParamHash parms = new ParamHash();
				parms.Add("@locationID",locationID,DbType.Int32);
				parms.Add("@startDate",startDate.ToShortDateString(),DbType.Date);
				parms.Add("@endDate",endDate.ToShortDateString(),DbType.Date);
				// Queue 0 means every queue. As in GetRequests, passing All returns every
				// status.
				parms.Add("@queueID",0,DbType.Int32);
				parms.Add("@statusID",(int)status,DbType.Int32);
				// Returns the SELECT_ALL rows as a view, ordered by timeIn.
				return GetRows(parms,SELECT_ALL).Tables[0].DefaultView;
			}
			catch(Exception ex)
			{
				throw new Exception(string.Format("{0}.{1}:{2} {3}",MethodBase.GetCurrentMethod().DeclaringType.FullName , MethodBase.GetCurrentMethod().Name,ex.Message,ex.StackTrace));
			} 
		}
	}
}
