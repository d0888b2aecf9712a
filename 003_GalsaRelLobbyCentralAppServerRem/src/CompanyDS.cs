/*
 * Serializable pair of company ID and company name, each a plain get/set property over a private
 * field; the name stays null until assigned.
 */
using System;

namespace GalsaRel.LobbyCentral.AppServer.Remoting.DataStruct
{
    [Serializable()]
    public class CompanyDS : BaseDS
    {
        private int companyID;
        private string companyName;

        public int CompanyID
        {
            get { return companyID; }
            set { companyID = value; }
        }

        public string CompanyName
        {
            get { return companyName; }
            set { companyName = value; }
        }
    }
}
