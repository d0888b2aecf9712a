/*
 * Tests the account and company calls of the remoting layer end to end. Each test starts from
 * values made unique by Unique, so rows that earlier runs left in the shared database do not
 * disturb the lookups. Account IDs come back from the write calls and are then reused for the
 * link, import, unlink and delete steps, so the steps inside a test depend on their order.
 */
using System;
using System.Data;
using System.Linq;
using GalsaRel.LobbyCentral.AppServer.Remoting;
using GalsaRel.LobbyCentral.AppServer.Remoting.DataStruct;
using Xunit;

namespace LobbyCentral.Tests
{
    public class AccountTests : DbTest
    {
        /// <summary>
        /// Makes a fresh customer whose first name is unique and returns the ID that WriteCustomer
        /// gives back, so each test can link accounts to customers of its own.
        /// </summary>
        private static int NewCustomer(int companyID = 0)
        {
            return new RCustomer().WriteCustomer(new CustomerDS { FirstName = Unique("Ann"), LastName = "Lee", CompanyID = companyID });
        }

        [Fact]
        public void AccountsWriteReadLinkListImportUnlinkDelete()
        {
            var ra = new RAccount();
            string number = Unique("AC");
            int id = ra.WriteAccount(new AccountDS { AccountNumber = number, AccountType = 2 });
            Assert.True(id > 0);
            Assert.Equal(number, ra.GetAccount(id).AccountNumber);
            Assert.Equal(id, ra.GetAccount(number).AccountID);
            Assert.Equal(id, ra.WriteAccount(new AccountDS { AccountID = id, AccountNumber = number, AccountType = 5 }));
            Assert.Equal(5, ra.GetAccount(number).AccountType);

            int cust = NewCustomer(), cust2 = NewCustomer();
            Assert.True(ra.WriteCustomerAccount(cust, id));
            // A second link of the same customer and account must return false, so duplicate links
            // are refused rather than stored twice.
            Assert.False(ra.WriteCustomerAccount(cust, id));
            DataTable mine = ra.GetCustomerAccounts(cust).Tables[0];
            Assert.Equal(number, (string)mine.Rows.Cast<DataRow>().Single()["accountNumber"]);
            Assert.True(mine.Columns.Contains("itemName"));

            // Importing a number that already exists must give back the existing account ID and
            // link it to cust2, which makes two customers for that account.
            Assert.Equal(id, ra.ImportAccount(cust2, number, 9));
            Assert.Equal(2, ra.GetAccountCustomers(number).Tables[0].Rows.Count);
            // An unknown number creates a new account, so cust2 ends up with two accounts.
            int other = ra.ImportAccount(cust2, Unique("AC"), 9);
            Assert.True(other > 0 && other != id);
            Assert.Equal(2, ra.GetCustomerAccounts(cust2).Tables[0].Rows.Count);

            ra.DeleteCustomerAccount(cust2, id);
            Assert.Equal(new[] { cust }, ra.GetAccountCustomers(number).Tables[0].Rows.Cast<DataRow>().Select(r => (int)r["customerID"]));
            ra.DeleteAccount(id);
            // After deletion, both lookups return an account whose ID is 0 rather than null.
            Assert.Equal(0, ra.GetAccount(id).AccountID);
            Assert.Equal(0, ra.GetAccount(number).AccountID);
        }

        [Fact]
        public void CompaniesWriteReadSearch()
        {
            var rc = new RCompany();
            string name = Unique("Acme");
            int id = rc.WriteCompany(new CompanyDS { CompanyName = name + " Bank" });
            int id2 = rc.WriteCompany(new CompanyDS { CompanyName = name + " Air" });
            Assert.True(id > 0 && id2 > id);
            Assert.Equal(name + " Bank", rc.GetCompany(id).CompanyName);
            // Lookup by name must ignore case, while a bare prefix (the next assertion) must not
            // match.
            Assert.Equal(id, rc.GetCompany(name.ToUpperInvariant() + " BANK").CompanyID);
            Assert.Equal(0, rc.GetCompany(name).CompanyID);
            Assert.Equal(id, rc.WriteCompany(new CompanyDS { CompanyID = id, CompanyName = name + " Bank Ltd" }));
            // A lowercase prefix finds both companies, and they come back ordered by name.
            Assert.Equal(new[] { name + " Air", name + " Bank Ltd" },
                rc.FindCompanies(name.ToLowerInvariant()).Rows.Cast<DataRow>().Select(r => (string)r["companyName"]));
        }
    }
}
