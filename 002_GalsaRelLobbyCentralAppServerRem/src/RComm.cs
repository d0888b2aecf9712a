using GalsaRel.DatabaseManager;
using GalsaRel.LobbyCentral.AppServer.Remoting.DataStruct;
using log4net;
using System;

namespace GalsaRel.LobbyCentral.AppServer.Remoting
{
    #region remote delegates

    [Obsolete]
    public class RComm : RBase
    {
        // Remote delegate list
        public event ReceiveMessageHandler ReceiveMessage;
        public event ReceiveUpdateHandler ReceiveUpdate;
        public event ReceiveUpdateHandler2 ReceiveUpdate2;
        public event ReceiveUserStatusUpdateHandler ReceiveUserStatusUpdate;
        public event ReceiveMonitorUpdateHandler ReceiveMonitorUpdate;
        public event ReceiveAppointmentCheckInHandler ReceiveAppointmentCheckIn;
        public event ReceiveTextMessageHandler ReceiveTextMessage;

        public override object InitializeLifetimeService()
        {
            // Returning null holds the object alive  
            // until it is explicitly destroyed.  
            return null;
        }

        [System.Runtime.Remoting.Messaging.OneWayAttribute()]
        public void SendMessage(MessageDS messageDS)
        {
            try
            {
                // Make sure at least one client is listening for changes
                if (ReceiveMessage != null)
                {
                    #region record send (it is recorded when received in lct by ACKMESSAGE)
                    if (!messageDS.SessionID.Equals("ignore"))
                    {
                        // Record Message in DB
                        RMessage rMessage = new RMessage();
                        int res = rMessage.RecordMessage(messageDS);
                    }
                    #endregion

                    // Create a copy of the delegates
                    Delegate[] EventListeners = ReceiveMessage.GetInvocationList();

                    // Iterate through the delegates
                    foreach (Delegate d in EventListeners)
                    {
                        try
                        {
                            // Invoke delegate for this client
                            d.Method.Invoke(d.Target, new object[] { this, messageDS });
                        }
                        catch
                        {
                            // If an exception occurred,
                            // remove the delegate so that the server stops
                            // trying to contact the client
                            ReceiveMessage -=
                              (ReceiveMessageHandler)d;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ThrowException(GeneralExceptionType.Exception, "RComm.SendUserMessage:  " + ex.Message, ex);
            }
        }

        [System.Runtime.Remoting.Messaging.OneWayAttribute()]
        public void SendTextMessage(int userFrom, int userTo, int msgID, string sessionID)
        {
            try
            {
                // Make sure at least one client is listening for changes
                if (ReceiveTextMessage != null)
                {
                    // Create a copy of the delegates
                    Delegate[] EventListeners = ReceiveTextMessage.GetInvocationList();

                    // Iterate through the delegates
                    foreach (Delegate d in EventListeners)
                    {
                        try
                        {
                            // Invoke delegate for this client
                            d.Method.Invoke(d.Target, new object[] { this, userFrom, userTo, msgID, sessionID });
                        }
                        catch
                        {
                            // If an exception occurred,
                            // remove the delegate so that the server stops
                            // trying to contact the client
                            ReceiveTextMessage -=  (ReceiveTextMessageHandler)d;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ThrowException(GeneralExceptionType.Exception, "RComm.SendTextMessage:  " + ex.Message, ex);
            }
        }

        [System.Runtime.Remoting.Messaging.OneWayAttribute()]
        public void SendQueueUpdateMessage(int queueID)
        {
            try
            {
                // Make sure at least one client is listening for changes
                if (ReceiveUpdate != null)
                {
                    log.Debug("Raising Event:  SendQueueUpdateMessage");

                    // Create a copy of the delegates
                    Delegate[] EventListeners = ReceiveUpdate.GetInvocationList();

                    // Iterate through the delegates
                    foreach (Delegate d in EventListeners)
                    {
                        try
                        {
                            // Invoke delegate for this client
                            d.Method.Invoke(d.Target, new object[] { this, queueID });
                        }
                        catch
                        {
                            // If an exception occurred,
                            // remove the delegate so that the server stops
                            // trying to contact the client
                            ReceiveUpdate -=
                              (ReceiveUpdateHandler)d;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ThrowException(GeneralExceptionType.Exception, "RComm.SendQueueUpdateMessage:  " + ex.Message, ex);
            }
        }

        [System.Runtime.Remoting.Messaging.OneWayAttribute()]
        public void SendQueueUpdateMessage2(int queueID, int locationID)
        {
            try
            {
                // Make sure at least one client is listening for changes
                if (ReceiveUpdate2 != null)
                {
                    log.Debug("Raising Event:  SendQueueUpdateMessage2");

                    // Create a copy of the delegates
                    Delegate[] EventListeners = ReceiveUpdate2.GetInvocationList();

                    // Iterate through the delegates
                    foreach (Delegate d in EventListeners)
                    {
                        try
                        {
                            // Invoke delegate for this client
                            d.Method.Invoke(d.Target, new object[] { this, queueID, locationID });
                        }
                        catch
                        {
                            // If an exception occurred,
                            // remove the delegate so that the server stops
                            // trying to contact the client
                            ReceiveUpdate2 -= (ReceiveUpdateHandler2)d;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ThrowException(GeneralExceptionType.Exception, "RComm.SendQueueUpdateMessage2:  " + ex.Message, ex);
            }
        }

        [System.Runtime.Remoting.Messaging.OneWayAttribute()]
        public void SendAppointmentCheckIn(int userID, int locationID, int requestID, string name, NotifyType notifyType)
        {
            try
            {
                // Make sure at least one client is listening for changes
                if (ReceiveAppointmentCheckIn != null)
                {
                    log.Debug("Raising Event:  SendAppointmentCheckIn");

                    // Create a copy of the delegates
                    Delegate[] EventListeners = ReceiveAppointmentCheckIn.GetInvocationList();

                    // Iterate through the delegates
                    foreach (Delegate d in EventListeners)
                    {
                        try
                        {
                            // Invoke delegate for this client
                            d.Method.Invoke(d.Target, new object[] { this, locationID, userID, requestID, name, notifyType });
                        }
                        catch
                        {
                            // If an exception occurred,
                            // remove the delegate so that the server stops
                            // trying to contact the client
                            ReceiveAppointmentCheckIn -=
                              (ReceiveAppointmentCheckInHandler)d;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ThrowException(GeneralExceptionType.Exception, "RComm.SendAppointmentCheckIn:  " + ex.Message, ex);
            }
        }

        [System.Runtime.Remoting.Messaging.OneWayAttribute()]
        public void SendUserStatusUpdate(int userID, LoginStatus loginStatus)
        {
            try
            {
                // Make sure at least one client is listening for changes
                if (ReceiveUserStatusUpdate != null)
                {
                    // Create a copy of the delegates
                    Delegate[] EventListeners = ReceiveUserStatusUpdate.GetInvocationList();

                    // Iterate through the delegates
                    foreach (Delegate d in EventListeners)
                    {
                        try
                        {
                            // Invoke delegate for this client
                            d.Method.Invoke(d.Target, new object[] { this, userID, loginStatus });
                        }
                        catch
                        {
                            // If an exception occurred,
                            // remove the delegate so that the server stops
                            // trying to contact the client
                            ReceiveUserStatusUpdate -=
                              (ReceiveUserStatusUpdateHandler)d;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ThrowException(GeneralExceptionType.Exception, "RComm.SendUserStatusUpdate:  " + ex.Message, ex);
            }
        }

        [System.Runtime.Remoting.Messaging.OneWayAttribute()]
        public void SendMonitorUpdate(int locationID, string customerName, string queueName, string agentName, string mobile)
        {
            try
            {
                // Make sure at least one client is listening for changes
                if (ReceiveMonitorUpdate != null)
                {
                    // Create a copy of the delegates
                    Delegate[] EventListeners = ReceiveMonitorUpdate.GetInvocationList();

                    // Iterate through the delegates
                    foreach (Delegate d in EventListeners)
                    {
                        try
                        {
                            // Invoke delegate for this client
                            d.Method.Invoke(d.Target, new object[] { this, locationID, customerName, queueName, agentName, mobile });
                        }
                        catch
                        {
                            // If an exception occurred,
                            // remove the delegate so that the server stops
                            // trying to contact the client
                            ReceiveMonitorUpdate -=
                              (ReceiveMonitorUpdateHandler)d;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ThrowException(GeneralExceptionType.Exception, "RComm.SendMonitorUpdate:  " + ex.Message, ex);
            }
        }

        #region common

        public bool PingServer()
        {
            return true;
        }

        #endregion
    }

    #endregion

    #region Remote Delegate Callbacks
    /// <summary>
    /// Summary description for RemotelyDelegatableObject.  This is the
    /// base class for the pool controller and for the customer displays.
    /// It allows the local events that are delegated to it and passed
    /// on to remote clients.
    /// </summary>
    public abstract class RemotelyDelegatableObject : MarshalByRefObject
    {

        protected abstract void InternalRMCallback(
            object sender, MessageDS messageDS);

        protected abstract void InternalRUCallback(
            object sender, int queueID);

        protected abstract void InternalRUCallback2(
            object sender, int queueID, int locationID);

        protected abstract void InternalRUSUCallback(
            object sender, int userID, LoginStatus loginStatus);

        protected abstract void InternalMonitorUpdateCallback(
            object sender, int locationID, string customerName, string queueName, string agentName, string mobile);

        protected abstract void InternalAppointmentCheckInCallback(
            object sender, int locationID, int userID, int requestID, string name, NotifyType notifyType);

        protected abstract void InternalReceiveTextMessageCallback(
            object sender, int userFrom, int userTo, int msgID, string sessionID);

        /// <summary>
        /// The remote class calls this method to register its
        /// ReceiveMessage callback method with the local object.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="messageDS">The message ds.</param>
        public void ReceiveMessageCallback(object sender, MessageDS messageDS)
        {
            InternalRMCallback(sender, messageDS);
        }

        /// <summary>
        /// Receives the text message callback.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="userFrom">The user from.</param>
        /// <param name="userTo">The user to.</param>
        /// <param name="msgID">The MSG ID.</param>
        /// <param name="sessionID">The session ID.</param>
        public void ReceiveTextMessageCallback(object sender, int userFrom, int userTo, int msgID, string sessionID)
        {
            InternalReceiveTextMessageCallback(sender, userFrom, userTo, msgID, sessionID);
        }

        /// <summary>
        /// ADt or Control Center Calls this method to register its request method
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="queueID">The queue ID.</param>
        public void ReceiveUpdateCallback(object sender, int queueID)
        {
            InternalRUCallback(sender, queueID);
        }

        /// <summary>
        /// Receives the update callback2.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="queueID">The queue ID.</param>
        /// <param name="locationID">The location ID.</param>
        public void ReceiveUpdateCallback2(object sender, int queueID, int locationID)
        {
            InternalRUCallback2(sender, queueID, locationID);
        }

        /// <summary>
        /// Receives the appointment check in call back.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="locationID">The location ID.</param>
        /// <param name="userID">The user ID.</param>
        /// <param name="requestID">The request ID.</param>
        /// <param name="name">The name.</param>
        /// <param name="notifyType">Type of the notify.</param>
        public void ReceiveAppointmentCheckInCallBack(object sender, int locationID, int userID, int requestID, string name, NotifyType notifyType)
        {
            InternalAppointmentCheckInCallback(sender, locationID, userID, requestID, name, notifyType);
        }

        /// <summary>
        /// Receives the user status update callback.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="userID">The user ID.</param>
        /// <param name="loginStatus">The login status.</param>
        public void ReceiveUserStatusUpdateCallback(object sender, int userID, LoginStatus loginStatus)
        {
            InternalRUSUCallback(sender, userID, loginStatus);
        }

        /// <summary>
        /// Receives the monitor update callback.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="locationID">The location ID.</param>
        /// <param name="customerName">Name of the customer.</param>
        /// <param name="queueName">Name of the queue.</param>
        /// <param name="agentName">Name of the agent.</param>
        /// <param name="mobile">The mobile phone device ID.</param>
        public void ReceiveMonitorUpdateCallback(object sender, int locationID, string customerName, string queueName, string agentName, string mobile)
        {
            InternalMonitorUpdateCallback(sender, locationID, customerName, queueName, agentName, mobile);
        }
    }
    #endregion

    /// <summary>
    /// <para>Remoting Interface for general access to RBase Methods and Company Information.</para>
    /// </summary>
    public class RCompany : RBase
    {
        /// <summary>
        /// Gets the company.
        /// </summary>
        /// <param name="companyID">The company ID.</param>
        /// <returns>CompanyDS.</returns>
        public CompanyDS GetCompany(int companyID)
        {
            try
            {
                return GetCompany(companyID, "");
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("{0}.{1}:{2} {3}", System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName, System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message, ex.StackTrace));
            }
        }

        /// <summary>
        /// Gets the company.
        /// </summary>
        /// <param name="companyName">The company name.</param>
        /// <returns>CompanyDS.</returns>
        public CompanyDS GetCompany(string companyName)
        {
            try
            {
                return GetCompany(0, companyName);
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("{0}.{1}:{2} {3}", System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName, System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message, ex.StackTrace));
            }
        }

        /// <summary>
        /// Helper Method to Query the DB for Company
        /// </summary>
        /// <param name="companyID">The company ID.</param>
        /// <param name="companyName">The company name.</param>
        /// <returns>CompanyDS.</returns>
        private CompanyDS GetCompany(int companyID, string companyName)
        {
            try
            {
                CompanyDS companyDS = new CompanyDS();

                ParamHash paramHash = new ParamHash();
                string SQL = "";

                if (companyID > 0)
                {
                    SQL = "SELECT * FROM tblCompany WHERE companyID=@companyID";
                    paramHash.Add("@companyID", companyID, System.Data.DbType.Int32);
                }
                else
                {
                    SQL = "SELECT * FROM tblCompany WHERE companyName = @companyName";
                    paramHash.Add("@companyName", companyName, System.Data.DbType.String);
                }

                System.Data.DataRow row = GetSingleRow(paramHash, SQL);

                if (row != null)
                {
                    companyDS.CompanyID = Convert.ToInt32(row["companyID"]);
                    companyDS.CompanyName = row["companyName"].ToString();
                }

                return companyDS;
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("{0}.{1}:{2} {3}", System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName, System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message, ex.StackTrace));
            }
        }

        /// <summary>
        /// Finds the companies.
        /// </summary>
        /// <param name="companyName">The company name.</param>
        /// <returns>DataTable.</returns>
        public System.Data.DataTable FindCompanies(string companyName)
        {
            try
            {
                System.Data.DataTable dt = new System.Data.DataTable();

                ParamHash paramHash = new ParamHash();
                string SQL = "SELECT * FROM tblCompany WHERE companyName LIKE @companyName + '%' ORDER BY companyName";

                paramHash.Add("@companyName", companyName, System.Data.DbType.String);

                dt = GetRows(paramHash, SQL).Tables[0];

                return dt;
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("{0}.{1}:{2} {3}", System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName, System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message, ex.StackTrace));
            }
        }

        /// <summary>
        /// Writes the company.
        /// </summary>
        /// <param name="companyDS">The company ds.</param>
        /// <returns>System.Int32.</returns>
        public int WriteCompany(CompanyDS companyDS)
        {
            try
            {
                int newCompanyID = 0;

                ParamHash paramHash = new ParamHash();
                string SQL = "";

                if (companyDS.CompanyID == 0)
                {
                    SQL = "INSERT INTO tblCompany VALUES(@companyName)";
                }
                else
                {
                    SQL = "UPDATE tblCompany SET companyName=@companyName WHERE companyID=@companyID";
                }

                paramHash.Add("@companyID", companyDS.CompanyID, System.Data.DbType.Int32);
                paramHash.Add("@companyName", companyDS.CompanyName, System.Data.DbType.String);

                int recs = 0;

                object ret = WriteSingleRow(paramHash, SQL, out recs);

                if (recs > 0)
                {
                    if (companyDS.CompanyID == 0)
                    {
                        newCompanyID = Convert.ToInt32(ret);
                    }
                    else
                    {
                        newCompanyID = companyDS.CompanyID;
                    }
                }

                return newCompanyID;
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("{0}.{1}:{2} {3}", System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName, System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message, ex.StackTrace));
            }
        }

    }
}
