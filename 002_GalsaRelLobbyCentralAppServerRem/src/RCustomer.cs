/*
 * Reads, searches, imports, writes, merges and deletes customer records in tblCustomer. It works
 * through base-class helpers: GetRows returns a DataSet, GetSingleRow a DataRow, and
 * WriteSingleRow runs a write and reports rows affected. Every method picks or builds a SQL
 * statement, fills a ParamHash with typed parameters named as in that statement, and hands both to
 * a helper. Most FindCustomers overloads funnel into one seven-argument version, and GetCustomer's
 * public variants funnel into one private lookup. ImportCustomer chains a search with
 * WriteCustomer to insert only unmatched customers. Failures are rethrown as a plain Exception
 * carrying the class and method name and the original message text.
 */
#region NameSpaces

using System;
using System.Text;
using System.Data;
using System.Collections.Generic;

using GalsaRel.DatabaseManager;
using GalsaRel.LobbyCentral.AppServer.Remoting.DataStruct;
using System.Web;
using System.Web.Script.Serialization;
using System.Linq;

using System.Runtime.Serialization.Json;

#endregion

namespace GalsaRel.LobbyCentral.AppServer.Remoting
{
	/// <summary>
	/// Data-access class for customers; every query runs through helpers inherited from RBase.
	/// </summary>
	public  class RCustomer:RBase
    {
        #region SQL
        #region SELECT
        
        /// <summary>
        /// Single customer by primary key; shared by GetCustomer and GetCustomerName.
        /// </summary>
        private static readonly string SELECT =
            "	SELECT * FROM tblCustomer WHERE customerID = @customerID";
        /// <summary>
        /// Unfiltered list of every customer row, used by GetCustomers.
        /// </summary>
        public static readonly string GET_ALL_CUSTOMERS = "SELECT * FROM tblCustomer";
        #endregion
        #region FIND_CUSTOMERS
        private static readonly string FIND_CUSTOMERS =
            
            "SELECT DISTINCT " + 
            " A.accountNumber, " +
            "C.*, " +
            "(C.firstName + ' ' + C.lastName) as customerName, CO.companyName " +
            "FROM tblCustomer AS C " +
            "LEFT JOIN tblCustomerAccount AS CA ON CA.customerID = C.customerID " +
            "LEFT JOIN tblAccount AS A ON A.accountID = CA.accountID AND A.accountNumber <> '' " +
            "LEFT JOIN tblCompany AS CO ON CO.companyID=C.companyID " +
            "WHERE (C.firstName <> '' AND C.lastName <> '') AND ((C.firstName LIKE @firstName + '%' AND C.lastName LIKE @lastName + '%' AND (C.middleName LIKE @middle + '%' OR @middle= '') " +
            " AND (@accountNumber = '' OR A.accountNumber=@accountNumber) AND (status=@status OR @status=-1) AND " +
            "(C.phone=@phoneNumber OR @phoneNumber='')" +            
            ") OR A.accountNumber = @accountNumber )";

        /// <summary>
        /// Exact-name variant chosen by FindCustomers when exactMatch is true. It compares first
        /// and last name with equality and has no middle-name or phone condition. The account and
        /// status filters and the trailing account-number OR behave as in FIND_CUSTOMERS.
        /// </summary>
        private static readonly string FIND_CUSTOMERS_EXACT =

            "SELECT DISTINCT " +
            " A.accountNumber, " +
            "C.*, " +
            "(C.firstName + ' ' + C.lastName) as customerName, CO.companyName " +
            "FROM tblCustomer AS C " +
            "LEFT JOIN tblCustomerAccount AS CA ON CA.customerID = C.customerID " +
            "LEFT JOIN tblAccount AS A ON A.accountID = CA.accountID AND A.accountNumber <> '' " +
            "LEFT JOIN tblCompany AS CO ON CO.companyID=C.companyID " +
            "WHERE ((C.firstName =@firstName AND C.lastName = @lastName) " +
            "AND (@accountNumber = '' OR A.accountNumber=@accountNumber) AND (status=@status OR @status=-1)" +              
            ") OR A.accountNumber = @accountNumber";

        /// <summary>
        /// Looks a customer up by scanID, joined with account and company columns, so a customer
        /// with several accounts yields one row per account.
        /// </summary>
        private static readonly string FIND_CUSTOMERS_BY_CODE =
            "SELECT A.*, C.*, (C.firstName + ' ' + C.lastName) as customerName,CO.companyName " +
            "FROM tblCustomer AS C " +
            "LEFT JOIN tblCustomerAccount AS CA " +
            "ON CA.customerID = C.customerID " +
            "LEFT JOIN tblAccount AS A " +
            "ON A.accountID = CA.accountID " +
            "LEFT JOIN tblCompany AS CO " +
            "ON CO.companyID=C.companyID " +
            "WHERE C.scanID=@scanID";

        /// <summary>
        /// Same shape as FIND_CUSTOMERS_BY_CODE but keyed on the email column.
        /// </summary>
        private static readonly string FIND_CUSTOMERS_BY_EMAIL =
            "SELECT A.*, C.*, (C.firstName + ' ' + C.lastName) as customerName,CO.companyName " +
            "FROM tblCustomer AS C " +
            "LEFT JOIN tblCustomerAccount AS CA " +
            "ON CA.customerID = C.customerID " +
            "LEFT JOIN tblAccount AS A " +
            "ON A.accountID = CA.accountID " +
            "LEFT JOIN tblCompany AS CO " +
            "ON CO.companyID=C.companyID " +
            "WHERE C.email=@email";

        /// <summary>
        /// Prefix match on first name, last name and company name. Because companyName LIKE is
        /// unknown for NULL, customers without a matching tblCompany row drop out despite the LEFT
        /// JOIN.
        /// </summary>
        private static readonly string FIND_CUSTOMERS_BY_COMPANY =
            "SELECT C.*, (C.firstName + ' ' + C.lastName) as customerName, CO.companyName " +
            "FROM tblCustomer AS C " +
            "LEFT JOIN tblCompany AS CO " +
            "ON CO.companyID=C.companyID " +
            "WHERE firstName  LIKE @firstName + '%' " +
            "AND lastName LIKE @lastName + '%' " +
            "AND companyName LIKE @companyName + '%' " +
            "ORDER BY firstName, lastName, companyName";
        /// <summary>
        /// Customers with an exact SSN, sorted by name; ImportCustomer uses it to detect an
        /// existing customer.
        /// </summary>
        private static readonly string FIND_CUSTOMERS_WITH_SSN =
            "SELECT DISTINCT " +
            " C.*, " +
            "(C.firstName + ' ' + C.lastName) as customerName " +
            "FROM tblCustomer AS C " +
            "LEFT JOIN tblCustomerAccount AS CA " +
            "ON CA.customerID = C.customerID " +
            "WHERE C.SSN=@ssn " +
            " ORDER BY C.firstName, C.lastName";


        
        /// <summary>
        /// Customers with an exact internalCustomerID; used by FindCustomerByInternalID and so by
        /// ImportCustomer when matching on internal ID.
        /// </summary>
        private static readonly string FIND_CUSTOMER_BY_INTERNALID =
             "SELECT DISTINCT " +
            " C.*, " +
            "(C.firstName + ' ' + C.lastName) as customerName " +
            "FROM tblCustomer AS C " +
            "LEFT JOIN tblCustomerAccount AS CA " +
            "ON CA.customerID = C.customerID " +
            "WHERE C.internalCustomerID=@internalCustomerID " +
            " ORDER BY C.firstName, C.lastName";
      
        /// <summary>
        /// Supplies values by position with no column list, so the parameter order must follow
        /// tblCustomer's column order.
        /// </summary>
        private static readonly string INSERT =
            "INSERT tblCustomer VALUES(@firstName, @lastName,@DOB,@SSN,@middleName,@email,@phone,@address,@city,@state,@postal,@country,@companyID, @scanID,@mobile,@mobileProviderID,@status,@internalCustomerID,@extData)";

        private static readonly string UPDATE =
            "UPDATE tblCustomer SET firstName = @firstName, " +
            "lastName = @lastName, " +
            "DOB=@DOB," +
             "SSN=@SSN," +
             "middleName=@middleName," +
            "email=@email," +
            "phone=@phone," +
            "address=@address," +
            "city=@city," +
            "state=@state," +
            "postal=@postal," +
            "country=@country," +
            "companyID=@companyID, " +
            "scanID=@scanID, " +
            "mobile=@mobile," +
            "mobileProviderID=@mobileProviderID, " +
            "status=@status, " +
            "internalCustomerID=@internalCustomerID, "+
			"extData=@extData "+
            "WHERE customerID=@customerID";
        /// <summary>
        /// Re-points request, account link, reminder, reservation, visitor and product rows from
        /// the source customer to the destination inside one transaction. It leaves the source row
        /// in tblCustomer in place.
        /// </summary>
        private static readonly string MERGE_CUSTOMER =
            @"BEGIN TRANSACTION

                                                        UPDATE tblRequest
                                                        SET customerID=@destCustID
                                                        WHERE customerID=@sourceCustID

                                                        UPDATE tblCustomerAccount
                                                        SET customerID=@destCustID
                                                        WHERE customerID=@sourceCustID

                                                        UPDATE tblReminder
                                                        SET customerID=@destCustID
                                                        WHERE customerID=@sourceCustID

                                                        UPDATE tblReservation
                                                        SET custID=@destCustID
                                                        WHERE custID=@sourceCustID

                                                        UPDATE tblVisitor
                                                        SET customerID=@destCustID
                                                        WHERE customerID=@sourceCustID

                                                        UPDATE tblCustomer_Product
                                                        SET customerID=@destCustID
                                                        WHERE customerID=@sourceCustID

                                                        COMMIT TRANSACTION";

        /// <summary>
        /// Removes only the tblCustomer row; DeleteCustomer clears custom field values separately.
        /// </summary>
        private static readonly string DELETE_CUSTOMER =
            "DELETE FROM tblCustomer WHERE customerID=@custID";

        /// <summary>
        /// Template for the free-text search. [replace] is swapped for name clauses ending in OR,
        /// so they join the phone, mobile, internal ID, SSN and account-prefix tests inside one
        /// parenthesised group. Rows with an empty first or last name never match.
        /// </summary>
        private static readonly string SEARCH_CUSTOMERS =
            @"SELECT DISTINCT  C.*, (C.firstName + ' ' + C.lastName) as customerName, CO.companyName FROM tblCustomer AS C LEFT JOIN tblCustomerAccount AS CA ON CA.customerID = C.customerID LEFT JOIN tblAccount AS A ON A.accountID = CA.accountID  LEFT JOIN tblCompany AS CO ON CO.companyID=C.companyID
                                                        WHERE (C.firstName <> '' AND c.lastName <> '') AND ([replace]
                                                        C.phone = @searchString OR C.mobile = @searchString OR C.internalCustomerID = @searchString OR C.SSN = @searchString OR A.accountNumber LIKE @searchString + '%') AND (C.status=@status OR @status=-1)";

        public static readonly string SEARCH_BY_CARDSWIPE =
            "SELECT  (C.firstName + ' ' + C.lastName) as customerName, C.* FROM tblCustomer AS C " +
            "WHERE (C.firstName + ' ' + C.middleName + ' ' + C.lastName) LIKE '%' + @name + '%' OR (C.firstName + ' ' + C.lastName) LIKE '%' + @name + '%' OR C.internalCustomerID = @internalCustomerID";


        private static readonly string GET_CUSTOMER_COMMENTS=
            "SELECT R.requestID, R.timeIn, R.customerID, R.note, RT.ticketID, RT.timeout, RT.comments as closingComments,(U.firstName + ' ' + U.lastName) as leftBy " +
            " FROM tblRequest AS R " +
            "LEFT JOIN tblRequestTicket AS RT ON RT.requestID = R.requestID " +
            "LEFT JOIN tblUser AS U ON U.userID = RT.userID " +
                                                            "WHERE (R.customerID = @customerID OR @customerID=-1) AND RT.ticketAction = 1 AND (R.note <> '' OR datalength(RT.comments) >0)";

        private static readonly string GET_DUPLICATE_CUSTOMERS =
       "Select " +
        "T.customerID, T.firstName, T.lastName, T.extData, (select count(*) from tblRequest where customerID = T.customerID) as requestCount FROM (Select " +
        "customerID, " +
        "extData, " +
        "firstName, " +
        "lastName," +
        "Count(*) Over (Partition By firstName,lastName) Count " +
        "From tblCustomer where firstName=@firstName and lastName=@lastName AND lastName=@lastName and customerID <> @custID) AS T " +
        "Where T.Count >= 1 order by T.firstName, T.lastName, T.customerID";
        #endregion

        #endregion
        #region Methods
        #region GetCustomers
        /// <summary>
        /// Returns a view of all customers.
        /// </summary>
        /// <returns></returns>
        public DataView GetCustomers()
        {
            try
            {
                // A null ParamHash runs the statement with no parameters.
                return GetRows(null, GET_ALL_CUSTOMERS).Tables[0].DefaultView;
            }
            catch (Exception ex)
            {
                // Wraps the failure with the full class name, method name, message and stack
                // trace; the original exception is not attached as InnerException.
                throw new Exception(String.Format("{0}.{1}:{2} {3}", System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType.FullName,
                    System.Reflection.MethodInfo.GetCurrentMethod().Name, ex.Message, ex.StackTrace));
            }
        }
        #endregion 
        #region GetDuplicateRecords
        /// <summary>
        /// Returns a list of customers with same first and last name
        /// </summary>
        /// <param name="firstName"></param>
        /// <param name="lastName"></param>
        /// <param name="custID"></param>
        /// <returns></returns>
        public DataView GetDuplicateRecords(string firstName, string lastName, int custID)
        {
            try
            {
               
                ParamHash parms = new ParamHash();
              
                parms.Add("@firstName", firstName, DbType.String);
                parms.Add("@lastName", lastName, DbType.String);
                parms.Add("@custID", custID, DbType.Int32);
                // Only the first table of the result is exposed, as its default view.
                return GetRows(parms, GET_DUPLICATE_CUSTOMERS).Tables[0].DefaultView;
            }
            catch (Exception ex)
            {
                throw new Exception(String.Format("{0}.{1}:{2} {3}", System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType.FullName,
                    System.Reflection.MethodInfo.GetCurrentMethod().Name, ex.Message, ex.StackTrace));
            }
        }
        #endregion 
        #region GetCommentHistory
        /// <summary>
        /// Returns a view with all legacy comments that have been inserted into the database
        /// </summary>
        /// <param name="customerID">- -1 for all customers; or a specific customer ID</param>
        /// <returns></returns>
        public DataView GetCommentHistory(Int32 customerID)
        {
            try
            {
                ParamHash parms = new ParamHash();
                // -1 here selects comments for all customers, since the SQL tests @customerID=-1.
                parms.Add("@customerID", customerID, DbType.Int32);

                return GetRows(parms, GET_CUSTOMER_COMMENTS).Tables[0].DefaultView;
            }
            catch (Exception ex)
            {
                throw new Exception(String.Format("{0}.{1}:{2} {3}", System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType.FullName,
                    System.Reflection.MethodInfo.GetCurrentMethod().Name, ex.Message, ex.StackTrace));
            }
        }
        #endregion
        #region FindCustomers
        /// <summary>
        /// Name-only search; empty middle name, account and phone plus a null status disable those
        /// filters.
        /// </summary>
        public DataSet FindCustomers(String firstName, String lastName,bool exactMatch)
        {
            try
            {
                // A null status becomes -1 in the full overload, which the SQL treats as any
                // status.
                return FindCustomers(firstName, lastName, "", "",null,"",exactMatch);
            }
            catch (Exception ex)
            {
                throw new Exception(String.Format("{0}.{1}: {2}", System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType.FullName,
                    System.Reflection.MethodInfo.GetCurrentMethod().Name, ex.Message));
            }
        }

        /// <summary>
        /// Partial-name search restricted to an account number, through the five-argument overload.
        /// </summary>
        public DataSet FindCustomers(String firstName, String lastName, String accountNumber)
        {
            return FindCustomers(firstName, lastName, "", accountNumber, null);
        }

        /// <summary>
        /// Partial-name search filtered by an exact phone match.
        /// </summary>
        public DataSet FindCustomersByPhone(String firstName, String lastName, String phoneNumber)
        {
            return FindCustomers(firstName, lastName, "","",null,phoneNumber,false);
        }
        
        /// <summary>
        /// Adds a middle-name prefix filter; status stays unrestricted.
        /// </summary>
        public DataSet FindCustomers(String firstName, String lastName, String middleName,String accountNumber)
        {
            return FindCustomers(firstName, lastName, middleName, accountNumber, null);
        }

        /// <summary>
        /// Routes to the full overload with no phone filter and prefix (non-exact) matching.
        /// </summary>
        public DataSet FindCustomers(String firstName, String lastName, String middleName, String accountNumber,CustomerStatus? status)
        {
            return FindCustomers(firstName, lastName, middleName, accountNumber, status, "",false);
        }

        /// <summary>
        /// Shared worker for the name-based overloads; the same seven parameters feed either query
        /// text.
        /// </summary>
        public DataSet FindCustomers(String firstName, String lastName,String middleName ,String accountNumber, CustomerStatus? status,String phoneNumber,bool exactMatch)
        {
            try
            {
                DataSet ds = new DataSet();
                ParamHash parms = new ParamHash();

                String sqlStatement = FIND_CUSTOMERS;

                // The exact query has no @middle or @phoneNumber placeholder, so those two values
                // go unused in this branch.
                if(exactMatch)
                    sqlStatement = FIND_CUSTOMERS_EXACT;   

                parms.Add("@firstName", firstName, DbType.String);
                parms.Add("@lastName", lastName, DbType.String);
                parms.Add("@middle", middleName, DbType.String);
                parms.Add("@accountNumber", accountNumber, DbType.String);
                parms.Add("@phoneNumber", phoneNumber, DbType.String);
                // Nullable status maps to -1 for "any status", otherwise to the enum's integer
                // value.
                Int32 customerStatus = status.HasValue ? (Int32)status.Value : -1;
                parms.Add("@status", customerStatus, DbType.Int32);

               
                ds = GetRows(parms, (sqlStatement));
               
                return ds;
            }
            catch (Exception ex)
            {
                throw new Exception(String.Format("{0}.{1}: {2}", System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType.FullName,
                    System.Reflection.MethodInfo.GetCurrentMethod().Name, ex.Message));
            }
        }
        

        /// <summary>
        /// Free-text search: splits the input into up to three name words and also tests the whole
        /// string against phone, mobile, internal ID, SSN and account-number prefix.
        /// </summary>
        public DataSet FindCustomers(String searchString, CustomerStatus? status)
        {
            try
            {
                DataSet ds = new DataSet();
                ParamHash parms = new ParamHash();

                String sqlStatement = SEARCH_CUSTOMERS;

                StringBuilder sb = new StringBuilder();

                String firstName="";
                String lastName="";
                String MiddleName = "";


                // Splitting on single spaces can produce empty pieces from repeated spaces; those
                // are skipped and do not advance i, so i counts only real words.
                String[] searchArray = searchString.Split(' ');
                Int32 i = 0;
                foreach (String searchTerm in searchArray)
                {
                    String term = searchTerm.Trim();
                    if (!String.IsNullOrEmpty(term))
                    {
                        switch (i)
                        {
                            case 0:   firstName = term;
                                   break;
                            case 1:
                                   lastName = term;
                                   break;
                            case 2:
                                   MiddleName = term;
                                   break;
                        }
                        i++;
                    }
                }
                // i decides the name clause. For "Lee", i is 1 and "Lee" may prefix either the
                // first or the last name. Zero words or four or more words add no name clause,
                // leaving only the non-name tests.
                if (i == 1)
                {
                    sb.Append("C.firstname LIKE @firstName + '%' OR C.lastName LIKE @firstName + '%' OR ");                    
                }
                else if (i == 2)
                {
                    // Two words are tried in both orders, so "Ann Lee" also matches first name
                    // Lee, last name Ann.
                    sb.Append("(C.firstname LIKE @firstName + '%' AND C.lastName LIKE @lastName + '%') OR ");
                    sb.Append("(C.firstname LIKE @lastName + '%' AND C.lastName LIKE @firstName + '%') OR ");                                        
                }
                else if (i == 3)
                {
                    // Three words are read as first, middle, last: the second word (held in
                    // lastName) tests middleName, and the third (held in MiddleName) tests
                    // lastName.
                    sb.Append("(C.firstname LIKE @firstName + '%' AND C.middleName LIKE @lastName + '%' AND C.lastName LIKE @middleName + '%') OR ");
                }
                // The clause fills the [replace] slot; an empty builder simply removes the marker.
                sqlStatement = sqlStatement.Replace("[replace]", sb.ToString());

                // Removes line breaks and tabs from the verbatim template, flattening the
                // statement to one line.
                sqlStatement = sqlStatement.Replace(System.Environment.NewLine, "");
                sqlStatement = sqlStatement.Replace("\t", "");

                Int32 customerStatus = status.HasValue ? (Int32)status.Value : -1;
                // The untouched full input is bound to @searchString, so "Ann Lee" is also
                // compared whole with phone, SSN and the other fields.
                parms.Add("@searchString", searchString, DbType.String);
                parms.Add("@status", customerStatus , DbType.Int32);
                parms.Add("@firstName", firstName, DbType.String);
                parms.Add("@lastName", lastName, DbType.String);
                parms.Add("@middleName", MiddleName, DbType.String);


                ds = GetRows(parms, (sqlStatement));

                return ds;
            }
            catch (Exception ex)
            {
                throw new Exception(String.Format("{0}.{1}: {2}", System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType.FullName,
                    System.Reflection.MethodInfo.GetCurrentMethod().Name, ex.Message));
            }
        }

        public DataSet FindCustomersByCompany(String firstName,String lastName, String companyName)
        {
            try
            {
                DataSet ds = new DataSet();
                ParamHash parms = new ParamHash();

                String sqlStatement = FIND_CUSTOMERS_BY_COMPANY;

                parms.Add("@firstName", firstName, DbType.String);
                parms.Add("@lastName", lastName, DbType.String);
                parms.Add("@companyName", companyName, DbType.String);
              
                ds = GetRows(parms, (sqlStatement));

                return ds;
            }
            catch (Exception ex)
            {
                throw new Exception(String.Format("{0}.{1}: {2}", System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType.FullName,
                    System.Reflection.MethodInfo.GetCurrentMethod().Name, ex.Message));
            }
        }

        /// <summary>
        /// Card-swipe lookup: matches on internal ID or on the name printed on the card.
        /// </summary>
        public DataView FindCustomersByCardSwipe(String internalCustomerID,String firstName,String lastName)
        {
            try
            {
                ParamHash parms = new ParamHash();
                parms.Add("@internalCustomerID", internalCustomerID, DbType.String);
                // Joins first and last name with one space, e.g. "Ann" and "Lee" give "Ann Lee",
                // which the SQL matches as a substring.
                parms.Add("@name", String.Format("{0} {1}",firstName,lastName), DbType.String);
                return GetRows(parms, SEARCH_BY_CARDSWIPE).Tables[0].DefaultView;
            }
            catch (Exception ex)
            {
                throw new Exception(String.Format("{0}.{1}:{2} {3}", System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType.FullName,
                    System.Reflection.MethodInfo.GetCurrentMethod().Name, ex.Message, ex.StackTrace));
            }
        }



        public DataView FindCustomers(List<CustomerSearchParam> searchList)
        {
            try
            {
                StringBuilder selectStatement = new StringBuilder();
                ParamHash parms = new ParamHash();
                selectStatement.Append("SELECT * FROM tblCustomer WHERE ");
                Boolean moreThanOneResult = false;
                foreach (CustomerSearchParam searchParam in searchList)
                {
                    parms.Add(String.Format("@{0}", searchParam.SQLFieldname),
                        searchParam.SearchTerm, searchParam.SQLFieldType);
                    // The flag puts AND before every condition except the first.
                    if (moreThanOneResult)
                    {
                        selectStatement.AppendFormat(" AND ");
                    }
                    // Exact terms use equality; others become prefix LIKE matches.
                    if (searchParam.ExactMatch)
                    {
                        selectStatement.AppendFormat("{0} = @{0}",
                            searchParam.SQLFieldname);
                    }
                    else
                    {
                        selectStatement.AppendFormat("{0} LIKE @{0} + '%'",
                             searchParam.SQLFieldname);
                    }
                    moreThanOneResult = true;
                }

                
                return GetRows(parms, selectStatement.ToString()).Tables[0].DefaultView;
            }
            catch (Exception ex)
            {
                throw new Exception(String.Format("{0}.{1}:{2} {3}", System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType.FullName,
                    System.Reflection.MethodInfo.GetCurrentMethod().Name, ex.Message, ex.StackTrace));
            }
        }

        

        /// <summary>
        /// SSN lookup; returns the whole DataSet rather than a view.
        /// </summary>
        public DataSet FindCustomers(string ssn)
        {
            try
            {
                DataSet ds = new DataSet();
                ParamHash parms = new ParamHash();

                String sqlStatement = FIND_CUSTOMERS_WITH_SSN;

                parms.Add("@ssn", ssn, DbType.String);
                ds = GetRows(parms, (sqlStatement));

                return ds;
            }
            catch (Exception ex)
            {
                throw new Exception(String.Format("{0}.{1}: {2}", System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType.FullName,
                    System.Reflection.MethodInfo.GetCurrentMethod().Name, ex.Message));
            }
        }

        

        /// <summary>
        /// Internal-ID lookup, used by ImportCustomer when matchOnInternalID is set.
        /// </summary>
        public DataSet FindCustomerByInternalID(String internalCustomerID)
        {
            try
            {
                ParamHash parms = new ParamHash();

                parms.Add("@internalCustomerID", internalCustomerID, DbType.String);

                return (GetRows(parms, FIND_CUSTOMER_BY_INTERNALID));
            }
            catch (Exception ex)
            {
                throw new Exception(String.Format("{0}.{1}:{2} {3}", System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType.FullName,
                    System.Reflection.MethodInfo.GetCurrentMethod().Name, ex.Message, ex.StackTrace));
            }
        }
        #endregion 
        #region GetCustomer
        /// <summary>
        /// Lookup by scanID; customerID 0 and an empty email steer the private GetCustomer to the
        /// scan query.
        /// </summary>
        public CustomerDS GetCustomerByScan(String scanID)
        {
            return GetCustomer(0, "", scanID);
        }
        public CustomerDS GetCustomerByEmail(String email)
        {
            return GetCustomer(0, email, "");
        }
        public CustomerDS GetCustomer(Int32 customerID)
        {
            return GetCustomer(customerID, "", "");
        }
        /// <summary>
        /// Chooses the query in a fixed order: a positive customerID wins, then a non-empty email,
        /// then a non-empty scanID. When no row is found, a freshly constructed CustomerDS is
        /// returned rather than null.
        /// </summary>
        private CustomerDS GetCustomer(Int32 customerID,String email, String scanID)
        {
            try
            {
                CustomerDS custDS = new CustomerDS();

                ParamHash parms = new ParamHash();
                String sqlStatement = "";
                // IDs of zero or below fall through to the email and scanID tests.
                if (customerID > 0)
                {
                    sqlStatement = SELECT;
                    parms.Add("@customerID", customerID, DbType.Int32);
                }
                else if (!email.Equals(""))
                {
                    sqlStatement = FIND_CUSTOMERS_BY_EMAIL;
                    parms.Add("@email", email, DbType.String);
                }
                else if (!scanID.Equals(""))
                {
                    sqlStatement = FIND_CUSTOMERS_BY_CODE;
                    parms.Add("@scanID", scanID, DbType.String);
                }
                DataRow custRow = GetSingleRow(parms, sqlStatement);
                if (custRow != null)
                {
                    custDS.CustomerID = Convert.ToInt32(custRow["customerID"]);
                    custDS.FirstName = custRow["firstName"].ToString();
                    custDS.LastName = custRow["lastName"].ToString();
                    custDS.DateOfBirth = Convert.ToDateTime(custRow["DOB"]);
                    custDS.SocialSecurityNumber = custRow["SSN"].ToString();
                    custDS.MiddleName = custRow["middleName"].ToString();
                    custDS.Email = custRow["email"].ToString();
                    custDS.Phone = custRow["phone"].ToString();
                    custDS.Address = custRow["address"].ToString();
                    custDS.City = custRow["city"].ToString();
                    custDS.State = custRow["state"].ToString();
                    custDS.Postal = custRow["postal"].ToString();
                    custDS.Country = custRow["country"].ToString();
                    custDS.CompanyID = Convert.ToInt32(custRow["companyID"]);
                    custDS.ScanID = custRow["scanID"].ToString();
                    custDS.Mobile = custRow["mobile"].ToString();
                    custDS.MobileProviderID = Convert.ToInt32(custRow["mobileProviderID"]);
                    // The status column is read as text and parsed, so a numeric string such as
                    // "1" maps to the enum member with that value.
                    custDS.Status = (CustomerStatus)Enum.Parse(typeof(CustomerStatus), custRow["status"].ToString());
                    custDS.InternalCustomerID = custRow["internalCustomerID"].ToString();
                    JavaScriptSerializer j = new JavaScriptSerializer();
                    String r = custRow["extData"].ToString();
                    // ExtendedData is filled only when extData is non-empty and IsJSON accepts it;
                    // otherwise it keeps whatever CustomerDS gives it.
                    if (!String.IsNullOrEmpty(r))
                    {

                        if (IsJSON(r))
                        {
                            custDS.ExtendedData = j.Deserialize<ExtendedCustData>(r);
                        }
                    }
                }
                return custDS;
            }
            catch (Exception ex)
            {
                throw new Exception(String.Format("{0}.{1}: {2}", System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType.FullName,
                    System.Reflection.MethodInfo.GetCurrentMethod().Name, ex.Message));
            }
        }
        /// <summary>
        /// Builds a display name as "First Middle Last", or "First Last" when middleName is empty.
        /// Returns an empty string for IDs of zero or below, or when no row is found.
        /// </summary>
        public String GetCustomerName(Int32 customerID)
        {
            try
            {
                String customerName = "";
                // Non-positive IDs skip the database call entirely.
                if (customerID > 0)
                {

                    ParamHash parms = new ParamHash();
                    String sqlStatement = SELECT;
                    parms.Add("@customerID", customerID, DbType.Int32);
                    

                    DataRow custRow = GetSingleRow(parms, sqlStatement);
                    if (custRow != null)
                    {
                        StringBuilder sb = new StringBuilder();
                        sb.Append(custRow["firstName"].ToString());
                        sb.Append(" ");
                        // Prevents a double space when there is no middle name: "Ann" + "" + "Lee"
                        // gives "Ann Lee".
                        if (!custRow["middleName"].ToString().Equals(""))
                        {
                            sb.Append(custRow["middleName"].ToString()); ;
                            sb.Append(" ");
                        }
                        sb.Append(custRow["lastName"].ToString());

                        customerName = sb.ToString();
                    }
                }
                return customerName;
            }
            catch (Exception ex)
            {
                throw new Exception(String.Format("{0}.{1}: {2}", System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType.FullName,
                    System.Reflection.MethodInfo.GetCurrentMethod().Name, ex.Message));
            }
        }
        #endregion
        #region ImportCustomer
        /// <summary>
        /// Inserts a customer only if no match exists. It returns a two-element array: ["-1",
        /// existing customerID] when a match is found, or ["1", new customerID] after inserting.
        /// Matching uses internal ID when matchOnInternalID is true, otherwise SSN when present,
        /// otherwise exact first and last name.
        /// </summary>
        public String[] ImportCustomer(CustomerDS customer, Boolean matchOnInternalID)
        {
            try
            {
                String[] results = new String[2];

                ParamHash parms = new ParamHash();
                DataSet ds = null;
                // With no SSN the exact-name query is used, which ignores the middle name passed
                // along.
                if (matchOnInternalID == false)
                {
                    if (customer.SocialSecurityNumber.Equals(""))
                    {
                        ds = FindCustomers(customer.FirstName, customer.LastName, customer.MiddleName, "", null, "",true);
                    }
                    else
                    {
                        ds = FindCustomers(customer.SocialSecurityNumber);
                    }

                }
                else
                {
                    ds = FindCustomerByInternalID(customer.InternalCustomerID);
                }
                // Only the first matching row's customerID is reported, even when several rows
                // match.
                if (ds.Tables[0].Rows.Count > 0)
                {
                    results[0] = "-1";
                    results[1] = ds.Tables[0].Rows[0]["customerID"].ToString();
                }
                else
                {


                    // The one-argument overload writes the new customer with Active status.
                    Int32 customerID = WriteCustomer(customer);

                    results[0] = "1";
                    results[1] = customerID.ToString();
                }

                return results;
            }
            catch (Exception ex)
            {
                throw new Exception(String.Format("{0}.{1}: {2}", System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType.FullName,
                    System.Reflection.MethodInfo.GetCurrentMethod().Name, ex.Message));
            }
        }

        #endregion
        #region WriteCustomer
        /// <summary>
        /// Any write through this overload sets status to Active, including updates of existing
        /// customers.
        /// </summary>
        public Int32 WriteCustomer(CustomerDS customer)
        {
            return WriteCustomer(customer, CustomerStatus.Active);
        }
        /// <summary>
        /// Inserts when CustomerID is 0, otherwise updates. Returns the new or existing ID, or 0 if
        /// WriteSingleRow reports no rows affected.
        /// </summary>
        public Int32 WriteCustomer(CustomerDS customer, CustomerStatus status)
        {
            try
            {
                Int32 customerID = 0;

                ParamHash parms = new ParamHash();
                String sqlStatement = "";
                // Any non-zero CustomerID, including negative values, is treated as an existing
                // record to update.
                if (customer.CustomerID == 0)
                {
                    sqlStatement = INSERT;
                }
                else
                {
                    sqlStatement = UPDATE;
                }
              

                // Bound for both statements; INSERT has no @customerID placeholder, so it is used
                // only by UPDATE.
                parms.Add("@customerID", customer.CustomerID, DbType.Int32);
                parms.Add("@firstName", customer.FirstName, DbType.String);
                parms.Add("@lastName", customer.LastName, DbType.String);
                // The date is passed as its short-date text form with DbType.Date, dropping the
                // time of day.
                parms.Add("@DOB", customer.DateOfBirth.ToShortDateString(), DbType.Date);
                parms.Add("@SSN", customer.SocialSecurityNumber, DbType.String);
                parms.Add("@middleName", customer.MiddleName, DbType.String);
                parms.Add("@email", customer.Email, DbType.String);
                parms.Add("@phone", customer.Phone, DbType.String);
                parms.Add("@address", customer.Address, DbType.String);
                parms.Add("@city", customer.City, DbType.String);
                parms.Add("@state", customer.State, DbType.String);
                parms.Add("@postal", customer.Postal, DbType.String);
                parms.Add("@country", customer.Country, DbType.String);
                parms.Add("@companyID", customer.CompanyID, DbType.Int32);
                parms.Add("@scanID", customer.ScanID, DbType.String);
                parms.Add("@mobile", customer.Mobile, DbType.String);
                parms.Add("@mobileProviderID", customer.MobileProviderID, DbType.Int32);
                parms.Add("@status", (Int32)status, DbType.Int32);
                parms.Add("@internalCustomerID", customer.InternalCustomerID, DbType.String);
                JavaScriptSerializer j = new JavaScriptSerializer();
                // ExtendedData is stored as JavaScriptSerializer JSON, the same format GetCustomer
                // deserializes when reading extData.
                parms.Add("@extData", j.Serialize(customer.ExtendedData), DbType.String);
               
                Int32 rowsAffected = 0;
                Object results = WriteSingleRow(parms, sqlStatement, out rowsAffected);
                
                // For an insert, the object WriteSingleRow returns is converted to the new
                // customerID. For an update, the caller's ID is echoed back.
                if (rowsAffected > 0)
                {
                    if (customer.CustomerID == 0)
                    {
                        customerID = Convert.ToInt32(results);
                    }
                    else
                    {
                        customerID = customer.CustomerID;
                    }
                }
                return customerID;
            }
            catch (Exception ex)
            {
                throw new Exception(String.Format("{0}.{1}: {2}", System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType.FullName,
                    System.Reflection.MethodInfo.GetCurrentMethod().Name, ex.Message));
            }
        }
        #endregion
        #region MergeCustomer
        /// <summary>
        /// Moves all related rows from the source customer to the destination in one SQL
        /// transaction. Returns the row count WriteSingleRow reports for the batch; the source
        /// customer row itself stays.
        /// </summary>
        public Int32 MergeCustomer(Int32 sourceCustomerID, Int32 destCustomerID)
        {
            try
            {
                Int32 rowsAffected = 0;

                ParamHash parms = new ParamHash();

              

                String sqlStatement = MERGE_CUSTOMER;

                parms.Add("@sourceCustID", sourceCustomerID, DbType.Int32);
                parms.Add("@destCustID", destCustomerID, DbType.Int32);

               

                // The whole BEGIN/COMMIT batch goes through one WriteSingleRow call.
                WriteSingleRow(parms, sqlStatement, out rowsAffected);

                return rowsAffected;
            }
            catch (Exception ex)
            {
                throw new Exception(String.Format("{0}.{1}: {2}", System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType.FullName,
                    System.Reflection.MethodInfo.GetCurrentMethod().Name, ex.Message));
            }
        }
        #endregion
        #region DeleteCustomer
        /// <summary>
        /// Deletes the customer row, then that customer's custom field values, returning the row
        /// count from the first delete.
        /// </summary>
        public Int32 DeleteCustomer(Int32 custID)
        {
            try
            {
                Int32 rowsAffected = 0;

                ParamHash parms = new ParamHash();



                String sqlStatement = DELETE_CUSTOMER;

                parms.Add("@custID", custID, DbType.Int32);


                // This runs first; if it throws, the custom field values are left untouched.
                WriteSingleRow(parms, sqlStatement, out rowsAffected);
                // A separate RCustomField instance is given this object's PrimaryConnect so both
                // deletes use the same connection settings.
                RCustomField r = new RCustomField();
                r.PrimaryConnect = PrimaryConnect;
                r.DeleteCustomFieldValues(true, custID);

               
                return rowsAffected;
            }
            catch (Exception ex)
            {
                throw new Exception(String.Format("{0}.{1}: {2}", System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType.FullName,
                    System.Reflection.MethodInfo.GetCurrentMethod().Name, ex.Message));
            }
        }
        #endregion
        #endregion
	}
}
