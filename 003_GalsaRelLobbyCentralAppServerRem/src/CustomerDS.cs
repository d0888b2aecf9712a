/*
 * CustomerDS carries a customer's identity, contact and status fields plus an ExtendedCustData
 * object, and CustomerSearchParam describes one search criterion; all three types are marked
 * Serializable. The CustomerDS constructor gives every string property an empty string, sets the
 * status to Active and creates the extended data, so a freshly built customer has no null strings
 * and no null ExtendedData.
 */
using System;
using System.Data;

namespace GalsaRel.LobbyCentral.AppServer.Remoting.DataStruct
{
    [Serializable()]
    public class CustomerDS : BaseDS
    {
        public int CustomerID { get; set; }

        public string FirstName { get; set; }

        public string LastName { get; set; }

        public DateTime DateOfBirth { get; set; }

        public string SocialSecurityNumber { get; set; }

        public string MiddleName { get; set; }

        public string Email { get; set; }

        public string Phone { get; set; }

        public string Address { get; set; }

        public string City { get; set; }

        public string State { get; set; }

        public string Postal { get; set; }

        public string Country { get; set; }

        public int CompanyID { get; set; }

        public string ScanID { get; set; }

        public string Mobile { get; set; }

        public int MobileProviderID { get; set; }

        public CustomerStatus Status { get; set; }

        public string InternalCustomerID { get; set; }

        /// <summary>
        /// The NA flags are separate booleans beside the matching fields; nothing in this class
        /// links a flag to its field or clears the field when a flag is set.
        /// </summary>
        public bool NAInternalCustomerID { get; set; }
        public bool NAMiddleName { get; set; }
        public bool NADOB { get; set; }
        public bool NASSN { get; set; }
        public bool NAAddress { get; set; }
        public bool NACity { get; set; }
        public bool NAState { get; set; }
        public bool NAZip { get; set; }
        public bool NAPhone { get; set; }
        public bool NAMobile { get; set; }
        public bool NAEmail { get; set; }
        /// <summary>
        /// ExtendedData groups extra values in a nested serializable object, so they are serialized
        /// together with the customer.
        /// </summary>
        public ExtendedCustData ExtendedData { get; set; }

        public CustomerDS()
        {
            InternalCustomerID = "";
            Status = CustomerStatus.Active;
            ExtendedData = new ExtendedCustData();
            FirstName = "";
            LastName = "";
            // DateOfBirth starts at a fixed early date instead of DateTime.MinValue, so an unset
            // birth date is a known, repeatable value.
            DateOfBirth = new DateTime(1900, 1, 1);
            SocialSecurityNumber = "";
            MiddleName = "";
            Email = "";
            Phone = "";
            Address = "";
            City = "";
            State = "";
            Postal = "";
            Country = "";
            ScanID = "";
            Mobile = "";
            Status = CustomerStatus.Active;
            InternalCustomerID = "";
        }
    }

    [Serializable()]
    public class ExtendedCustData
    {
        public String TicklerMessage { get; set; }
        public DateTime LastDisclaimerAck { get; set; }

        public ExtendedCustData()
        {
            TicklerMessage = "";
            // LastDisclaimerAck starts at the same fixed early date as the customer's DateOfBirth
            // default.
            LastDisclaimerAck = new DateTime(1900, 1, 1);
        }
    }

    [Serializable()]
    public class CustomerSearchParam
    {
        public string SQLFieldname { get; set; }
        public string SearchTerm { get; set; }
        public DbType SQLFieldType { get; set; }
        public bool ExactMatch { get; set; }

        /// <summary>
        /// Captures a column name, its DbType, a search term and whether the match must be exact;
        /// the constructor only copies its arguments and checks none of them.
        /// </summary>
        public CustomerSearchParam(string sqlFieldname, DbType sqlFieldType, string searchTerm, bool exactMatch)
        {
            this.SQLFieldname = sqlFieldname;
            this.SQLFieldType = sqlFieldType;
            this.SearchTerm = searchTerm;
            this.ExactMatch = exactMatch;
        }
    }
}
