/*
 * Reads and writes accounts in tblAccount and their links to customers in tblCustomerAccount
 * through the parameterized row helpers inherited from RBase. Lookups take either an account ID or
 * an account number, and a positive ID always wins over the number. ImportAccount ties the pieces
 * together: it looks up the account by number, inserts it through WriteAccount when none is found,
 * and then links it to the customer through WriteCustomerAccount, which writes nothing for a link
 * that already exists. Each method rethrows failures as a new Exception carrying the type, the
 * method name, the message and the stack trace as text.
 */
using GalsaRel.DatabaseManager;
using GalsaRel.LobbyCentral.AppServer.Remoting.DataStruct;
using System;
using System.Diagnostics;
using System.Data;

namespace GalsaRel.LobbyCentral.AppServer.Remoting
{
    public class RAccount : RBase
    {
        public AccountDS GetAccount(int accountID)
        {
            return LocalGetAccount(accountID, "");
        }
        /// <summary>
        /// Passing ID 0 sends LocalGetAccount down its account-number branch.
        /// </summary>
        public AccountDS GetAccount(string accountNumber)
        {
            return LocalGetAccount(0, accountNumber);
        }
        /// <summary>
        /// Always returns an AccountDS object and never null. When no row matches, its fields stay
        /// as AccountDS's constructor leaves them, so callers check AccountID &gt; 0 to tell
        /// whether the account exists, as ImportAccount does.
        /// </summary>
        private AccountDS LocalGetAccount(int accountID, string accountNumber)
        {
            try
            {
                AccountDS accountDS = new AccountDS();

                string selectStmt = "";

                ParamHash conditions = new ParamHash();
                // A zero or negative ID falls through to the number query; for example,
                // GetAccount(0) searches for the account number "".
                if (accountID > 0)
                {
                    selectStmt = "SELECT * FROM tblAccount WHERE accountID=@accountID";
                    conditions.Add("@accountID", accountID, System.Data.DbType.Int32);
                }
                else
                {
                    selectStmt = "SELECT * FROM tblAccount WHERE accountNumber=@accountNumber";
                    conditions.Add("@accountNumber", accountNumber, System.Data.DbType.String);
                }

                DataRow accountRow = GetSingleRow(conditions, selectStmt);
                if (accountRow != null)
                {
                    // These direct casts throw if a column holds DBNull or a non-int value, and
                    // the catch below rewraps that error.
                    accountDS.AccountID = (int)accountRow["accountID"];
                    accountDS.AccountNumber = accountRow["accountNumber"].ToString();
                    accountDS.AccountType = (int)accountRow["accountType"];
                }
                return accountDS;
            }
            catch (Exception e)
            {
                throw new Exception(String.Format("{0}.{1}:{2} {3}", System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName, System.Reflection.MethodBase.GetCurrentMethod().Name, e.Message, e.StackTrace));
            }
        }
        public DataSet GetAccountCustomers(string accountNumber)
        {
            try
            {
                return GetAccount_Customer(accountNumber, 0);
            }
            catch (Exception e)
            {
                throw new Exception(String.Format("{0}.{1}:{2} {3}", System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName, System.Reflection.MethodBase.GetCurrentMethod().Name, e.Message, e.StackTrace));
            }
        }
        public DataSet GetCustomerAccounts(int customerID)
        {
            try
            {
                return GetAccount_Customer("", customerID);
            }
            catch (Exception e)
            {
                throw new Exception(String.Format("{0}.{1}:{2} {3}", System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName, System.Reflection.MethodBase.GetCurrentMethod().Name, e.Message, e.StackTrace));
            }
        }
        /// <summary>
        /// Uses the same routing rule: a positive customerID selects by customer, and anything else
        /// selects by account number. Only the customer query joins tblLUT on accountType to add
        /// itemName, so the two result sets differ in their columns.
        /// </summary>
        private DataSet GetAccount_Customer(string accountNumber,int customerID)
        {
            try
            {
                DataSet accounts = new DataSet();

                ParamHash conditions = new ParamHash();
                string selectStmt = "";

                if (customerID > 0)
                {
                    // Filtering on C.customerID drops link rows that have no matching customer, so
                    // that LEFT JOIN returns only matched customers.
                    selectStmt = "SELECT C.*, A.*, L.itemName FROM tblCustomerAccount AS CA LEFT JOIN tblCustomer AS C ON C.customerID = CA.customerID LEFT JOIN tblAccount AS A ON A.accountID=CA.accountID LEFT JOIN tblLUT AS L ON L.lutID = A.accountType WHERE C.customerID=@customerID";
                    conditions.Add("@customerID", customerID,System.Data.DbType.Int32);
                }
                else
                {
                    selectStmt = "SELECT C.*, A.* FROM tblCustomerAccount AS CA LEFT JOIN tblCustomer AS C ON C.customerID = CA.customerID LEFT JOIN tblAccount AS A ON A.accountID=CA.accountID WHERE A.accountNumber=@accountNumber";
                    conditions.Add("@accountNumber", accountNumber,System.Data.DbType.String);
                }

                accounts = GetRows(conditions, selectStmt);



                return accounts;
            }
            catch (Exception e)
            {
                throw new Exception(String.Format("{0}.{1}:{2} {3}", System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName, System.Reflection.MethodBase.GetCurrentMethod().Name, e.Message, e.StackTrace));
            }
        }

        /// <summary>
        /// Returns the linked account's ID, or 0 whenever WriteCustomerAccount returns false. That
        /// includes a customer already linked to this account, because the link guard then inserts
        /// nothing.
        /// </summary>
        public int ImportAccount(int customerID, string accountNumber, int accountType)
        {
            try
            {
                int accountID = 0;
                AccountDS accountDS = LocalGetAccount(0, accountNumber);
                if (accountDS.AccountID > 0)
                {
                    accountID = accountDS.AccountID;
                }
                else
                {
                    accountDS.AccountID = 0;
                    accountDS.AccountNumber = accountNumber;
                    accountDS.AccountType = accountType;

                    accountID = WriteAccount(accountDS);
                }

                bool bOk = WriteCustomerAccount(customerID, accountID);
                if (!bOk)
                    accountID = 0;

                return accountID;
            }
            catch (Exception e)
            {
                throw new Exception(String.Format("{0}.{1}:{2} {3}", System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName, System.Reflection.MethodBase.GetCurrentMethod().Name, e.Message, e.StackTrace));
            }
        }
        /// <summary>
        /// An AccountID of 0 means insert, and any other value updates the row with that ID. The
        /// method returns the new key after an insert, the given ID after an update, or 0 when
        /// nothing was written, such as an update for an ID that does not exist.
        /// </summary>
        public int WriteAccount(AccountDS accountDS)
        {
            try
            {
                int accountID = 0;

                ParamHash conditions = new ParamHash();

                string writeStmt = "";

                if (accountDS.AccountID == 0)
                {
                    // The INSERT names no columns and supplies no accountID, so its values must
                    // follow tblAccount's column order: account number, then account type.
                    writeStmt = "INSERT INTO tblAccount VALUES(@accountNumber,@accountType)";

                }
                else
                {
                    writeStmt = "UPDATE tblAccount set accountNumber = @accountNumber, accountType=@accountType WHERE accountID=@accountID";


                }
                conditions.Add("@accountID", accountDS.AccountID,System.Data.DbType.Int32);
                conditions.Add("@accountNumber", accountDS.AccountNumber,System.Data.DbType.String);
                conditions.Add("@accountType", accountDS.AccountType,System.Data.DbType.Int32);

                int writeCount = 0;
                Object newID = WriteSingleRow(conditions, writeStmt, out writeCount);
                if (writeCount > 0)
                {
                    if (accountDS.AccountID == 0)
                    {
                        // Convert.ToInt32 turns a null newID into 0 and throws if newID is not
                        // numeric.
                        accountID = Convert.ToInt32(newID);
                    }
                    else
                    {
                        accountID = accountDS.AccountID;

                    }
                }

                return accountID;
            }
            catch (Exception e)
            {
                throw new Exception(String.Format("{0}.{1}:{2} {3}", System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName, System.Reflection.MethodBase.GetCurrentMethod().Name, e.Message, e.StackTrace));
            }
        }
        /// <summary>
        /// Returns true only when WriteSingleRow reports at least one written row.
        /// </summary>
        public Boolean WriteCustomerAccount(int customerID, int accountID)
        {
            try
            {
                Boolean bWritten = false;
                ParamHash conditions = new ParamHash();

                // The not-exists guard makes linking idempotent: a second call for the same pair
                // inserts nothing. The VALUES order, accountID then customerID, must match
                // tblCustomerAccount's column order.
                string writeStmt = "if not exists(select * from tblCustomerAccount WHERE customerID=@customerID and accountID=@accountID) BEGIN INSERT INTO tblCustomerAccount VALUES(@accountID,@customerID) END";
                conditions.Add("@customerID", customerID,System.Data.DbType.Int32);
                conditions.Add("@accountID", accountID,System.Data.DbType.Int32);

                int writeCount = 0;
                WriteSingleRow(conditions, writeStmt, out writeCount);
                if (writeCount > 0)
                {
                    bWritten = true;
                }
                return bWritten;
            }
            catch (Exception e)
            {
                throw new Exception(String.Format("{0}.{1}:{2} {3}", System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName, System.Reflection.MethodBase.GetCurrentMethod().Name, e.Message, e.StackTrace));
            }
        }
        /// <summary>
        /// Removes only the tblAccount row; this statement leaves the tblCustomerAccount links in
        /// place. No row count is read, so deleting an ID that does not exist returns without any
        /// signal.
        /// </summary>
        public void DeleteAccount(int accountID)
        {
            try
            {
                ParamHash conditions = new ParamHash();
                string deleteStmt = "DELETE FROM tblAccount WHERE accountID = @accountID";
                conditions.Add("@accountID", accountID,System.Data.DbType.Int32);

                WriteSingleRow(conditions, deleteStmt);
            }
            catch (Exception e)
            {
                throw new Exception(String.Format("{0}.{1}:{2} {3}", System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName, System.Reflection.MethodBase.GetCurrentMethod().Name, e.Message, e.StackTrace));
            }
        }

        /// <summary>
        /// Removes one customer-account link and leaves both the account and the customer rows in
        /// place; deleting a link that does not exist also returns without any signal.
        /// </summary>
        public void DeleteCustomerAccount(int customerID, int accountID)
        {
            try
            {
                ParamHash conditions = new ParamHash();
                string deleteStmt = "DELETE FROM tblCustomerAccount WHERE accountID=@accountID and customerID=@customerID";
                conditions.Add("@customerID", customerID,System.Data.DbType.Int32);
                conditions.Add("@accountID", accountID,System.Data.DbType.Int32);

                WriteSingleRow(conditions, deleteStmt);
            }
            catch (Exception e)
            {
                throw new Exception(String.Format("{0}.{1}:{2} {3}", System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName, System.Reflection.MethodBase.GetCurrentMethod().Name, e.Message, e.StackTrace));
            }
        }
    }
}
