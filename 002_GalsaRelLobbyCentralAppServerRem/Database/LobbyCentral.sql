-- LobbyCentral.sql: the database schema (SQL Server DDL) for the remoting data objects and the
-- appointment broker, plus the rows a fresh install needs. One table for every table the code's
-- SQL names, with the columns, types and column order its statements imply (a positional
-- INSERT ... VALUES fixes the order after the IDENTITY key). Plain subset only: CREATE TABLE,
-- IDENTITY(1,1), PRIMARY KEY, NOT NULL, literal DEFAULTs and one of today's date, one computed column; no GO.

CREATE TABLE tblUser (
    userID int IDENTITY(1,1) PRIMARY KEY,
    userName nvarchar(255),
    password nvarchar(255),
    pwdChangeDate datetime NOT NULL,
    firstName nvarchar(255),
    lastName nvarchar(255),
    status int,
    locationID int,
    userLevel int,
    windowsLogin nvarchar(255),
    active bit,
    email nvarchar(255),
    currentSessionID nvarchar(255),
    securityQuestion nvarchar(255),
    securityAnswer nvarchar(255),
    mobileNumber nvarchar(255),
    mobileCarrier nvarchar(max)
);

CREATE TABLE tblUserStatus (
    userID int,
    locationID int,
    statusID int,
    activityTimestamp datetime,
    customStatus nvarchar(255)
);

CREATE TABLE tblUserActivity (
    userID int,
    locationID int,
    statusID int,
    activityTimestamp datetime
);

CREATE TABLE tblUserPermission (
    userID int,
    permissionID int
);

CREATE TABLE tblUserQueue (
    userID int,
    queueID int
);

CREATE TABLE tblLocation (
    locationID int IDENTITY(1,1) PRIMARY KEY,
    locationName nvarchar(255),
    maxWaitTime int,
    status int,
    timezone int,
    timezoneID nvarchar(255)
);

CREATE TABLE tblQueue (
    queueID int IDENTITY(1,1) PRIMARY KEY,
    queueName nvarchar(255),
    queueStatus int,
    locationID int,
    queueType int,
    maxWaitTime int,
    hideFromQMonitor bit,
    metadata nvarchar(max)
);

CREATE TABLE tblQueue_Service (
    queueID int,
    serviceID int
);

CREATE TABLE tblService (
    serviceID int IDENTITY(1,1) PRIMARY KEY,
    serviceName nvarchar(255),
    status int,
    categoryID int,
    priority int,
    notes nvarchar(max),
    colorCode nvarchar(255),
    emailList nvarchar(max),
    duration int
);

CREATE TABLE tblLUT (
    lutID int IDENTITY(1,1) PRIMARY KEY,
    tableID int,
    itemName nvarchar(255),
    itemStatus int,
    itemValue nvarchar(max),
    itemTypeID int,
    extDesc nvarchar(max),
    data varbinary(max)
);

CREATE TABLE tblCompany (
    companyID int IDENTITY(1,1) PRIMARY KEY,
    companyName nvarchar(255)
);

CREATE TABLE tblCustomer (
    customerID int IDENTITY(1,1) PRIMARY KEY,
    firstName nvarchar(255),
    lastName nvarchar(255),
    DOB datetime,
    SSN nvarchar(255),
    middleName nvarchar(255),
    email nvarchar(255),
    phone nvarchar(255),
    address nvarchar(255),
    city nvarchar(255),
    state nvarchar(255),
    postal nvarchar(255),
    country nvarchar(255),
    companyID int,
    scanID nvarchar(255),
    mobile nvarchar(255),
    mobileProviderID int,
    status int,
    internalCustomerID nvarchar(255),
    extData nvarchar(max)
);

CREATE TABLE tblAccount (
    accountID int IDENTITY(1,1) PRIMARY KEY,
    accountNumber nvarchar(255),
    accountType int
);

CREATE TABLE tblCustomerAccount (
    accountID int,
    customerID int
);

CREATE TABLE tblCustomer_Product (
    customerID int,
    itemID int
);

CREATE TABLE tblRequest (
    requestID int IDENTITY(1,1) PRIMARY KEY,
    customerID int,
    dateCreated datetime,
    createdBy int,
    timeIn datetime,
    status int,
    queueID int,
    originatingRequestID int,
    requestedUserID int,
    note nvarchar(max),
    accountID int,
    counterID int,
    ticketNumber int,
    scheduledDate datetime,
    workTimeDur int,
    notifySMS bit,
    referredBy int,
    specialReq nvarchar(max),
    locationID int,
    appointmentID nvarchar(255),
    imageData varbinary(max)
);

CREATE TABLE tblRequest_Queue (
    requestID int,
    status int,
    queueID int,
    locationID int,
    dateIn datetime,
    userID int,
    timeSeen datetime,
    notifySMS bit,
    -- The day the row was queued: no INSERT names it; RLMQueue.GetQueuesWithCount compares it with a date.
    dateCreated datetime DEFAULT (CONVERT(date, GETDATE()))
);

CREATE TABLE tblRequest_Service (
    reqServID int IDENTITY(1,1) PRIMARY KEY,
    requestID int,
    serviceID int,
    serviceDescOvrd nvarchar(255),
    ordinal int,
    timeStart datetime,
    timeEnd datetime
);

CREATE TABLE tblCrossSell_Request (
    sellID int IDENTITY(1,1) PRIMARY KEY,
    itemID int,
    sellDate datetime,
    requestID int,
    userID int,
    status int,
    comments nvarchar(max)
);

CREATE TABLE tblRequestTicket (
    ticketID int IDENTITY(1,1) PRIMARY KEY,
    requestID int,
    userID int,
    timeSeen datetime,
    timeOut datetime,
    comments nvarchar(max),
    queueID int,
    ticketAction int
);

CREATE TABLE tblReservation (
    slotID int IDENTITY(1,1) PRIMARY KEY,
    requestID int,
    slotDate datetime,
    slotTime datetime,
    custID int,
    locationID int,
    queueID int,
    status int
);

CREATE TABLE tblBlackoutDate (
    blockID int IDENTITY(1,1) PRIMARY KEY,
    blockDate datetime,
    startTime datetime,
    duration int,
    locationID int
);

CREATE TABLE tblVisitor (
    visitorID int IDENTITY(1,1) PRIMARY KEY,
    locationID int,
    visitDate datetime,
    customerID int,
    timeIn datetime,
    timeSeen datetime,
    timeOut datetime,
    scheduledDateTime datetime,
    visitReason nvarchar(max),
    status int,
    hostEmployee int,
    hostStatus int,
    createdBy int,
    isPrivate bit,
    imageData varbinary(max),
    badgeNumber nvarchar(255)
);

CREATE TABLE tblReminder (
    reminderID int IDENTITY(1,1) PRIMARY KEY,
    userID int,
    customerID int,
    eventDateTime datetime,
    reminderMsg nvarchar(max),
    status int
);

CREATE TABLE tblCounter (
    counterID int IDENTITY(1,1) PRIMARY KEY,
    locationID int,
    counterName nvarchar(255),
    status int,
    assignedTo int
);

CREATE TABLE tblKiosk (
    kioskID int IDENTITY(1,1) PRIMARY KEY,
    locationID int,
    welcomeTitle nvarchar(255),
    welcomeMsg nvarchar(max),
    thankYouTitle nvarchar(255),
    thankYouMsg nvarchar(max),
    showLobbyStats bit
);

CREATE TABLE tblKey (
    regName nvarchar(255),
    serialNumber nvarchar(255),
    dateAdded datetime
);

CREATE TABLE tblSystemData (
    personDescriptor nvarchar(255),
    useCPGuard bit,
    allowIM bit,
    updateLocation nvarchar(255),
    smtpServer nvarchar(255),
    smtpAuth bit,
    smtpUser nvarchar(255),
    smtpPass nvarchar(255),
    lcWebURL nvarchar(255),
    attachDirectory nvarchar(255),
    resvStartTime datetime,
    resvEndTime datetime,
    slotDuration int,
    smtpSender nvarchar(255),
    companyName nvarchar(255),
    showAdminWorkTimer bit,
    hideOtherService bit,
    dbVersion nvarchar(255),
    dbSubVersion nvarchar(255)
);

CREATE TABLE tblCustomField (
    fieldID int IDENTITY(1,1) PRIMARY KEY,
    fieldName nvarchar(255),
    screenID int,
    enabled bit,
    isRequired bit,
    fieldType int,
    fieldValues nvarchar(max)
);

CREATE TABLE tblCustomField_Value (
    fieldID int,
    relationID int,
    fieldValue nvarchar(max)
);

CREATE TABLE tblAttachment (
    attachmentID int IDENTITY(1,1) PRIMARY KEY,
    requestID int,
    filename nvarchar(255),
    attachDate datetime,
    userID int
);

CREATE TABLE tblWSSession (
    clientID nvarchar(255),
    userID int,
    locationID int,
    loginDateTime datetime
);

CREATE TABLE tblSystemTransaction (
    auditID int IDENTITY(1,1) PRIMARY KEY,
    tranDateTime datetime,
    activity nvarchar(max),
    userID int,
    logType int
);

CREATE TABLE tblMessage (
    msgID int IDENTITY(1,1) PRIMARY KEY,
    messageID AS (msgID),
    userFrom int,
    userTo int,
    message nvarchar(max),
    dateTimeSent datetime,
    priority int,
    sessionID nvarchar(255),
    userIDFrom int,
    userIDTo int,
    sentAt datetime,
    seenAt datetime,
    expiresOn datetime,
    nameFrom nvarchar(255),
    nameTo nvarchar(255)
);

CREATE TABLE tblLock (
    lockID int IDENTITY(1,1) PRIMARY KEY,
    lockUserID int,
    lockDateTime datetime,
    tblName nvarchar(255),
    primaryKeyIDValue int
);

-- The single system-data row (no key; WriteSystemData updates it without a WHERE and returns
-- false when it is missing). GetSystemData converts the flags, times and slotDuration directly,
-- so none of them may be NULL. Values are the model's own defaults.
INSERT INTO tblSystemData (personDescriptor, useCPGuard, allowIM, updateLocation, smtpServer, smtpAuth,
    smtpUser, smtpPass, lcWebURL, attachDirectory, resvStartTime, resvEndTime, slotDuration, smtpSender,
    companyName, showAdminWorkTimer, hideOtherService, dbVersion, dbSubVersion)
VALUES ('Customer', 0, 0, '', '', 0, '', '', '', '', '19000101', '19000101', 0, '', '', 0, 0, '', '');

-- System option (tblLUT tableID 8 = LUTTableID.SystemOptions, item type 0 as SetSystemOption
-- writes it): the token whose channel "/" + token the broker subscribes to and which it sends
-- back with each reply. A placeholder: set it to the scheduler's token.
INSERT INTO tblLUT (tableID, itemName, itemStatus, itemValue, itemTypeID, extDesc, data)
VALUES (8, 'olsToken', 1, 'changeme', 0, '', NULL);
