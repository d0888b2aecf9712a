/*
 * Serializable holder for one account record: an integer ID, a string account number and an
 * integer type code, each exposed through a plain get/set property over a private field.
 */
using System;

namespace GalsaRel.LobbyCentral.AppServer.Remoting.DataStruct
{
    [Serializable()]
    public class AccountDS : BaseDS
    {
        private int accountID;
        private string accountNumber;
        private int accountType;

        public int AccountID
        {
            get { return accountID; }
            set { accountID = value; }
        }
        public string AccountNumber
        {
            get { return accountNumber; }
            set { accountNumber = value; }
        }
        public int AccountType
        {
            get { return accountType; }
            set { accountType = value; }
        }
    }
}
