/*
 * Covers RCustomer against the database: writing and updating with a status, lookups by ID,
 * e-mail, scan code and name, the many search overloads, and import with duplicate detection. It
 * also covers merging one customer into another and the comment history that moves with the merge.
 * Last names come from Unique so that each search finds just the rows the test made.
 */
using System;
using System.Collections.Generic;
using System.Data;
using GalsaRel.LobbyCentral;
using GalsaRel.LobbyCentral.AppServer.Remoting;
using GalsaRel.LobbyCentral.AppServer.Remoting.DataStruct;
using Xunit;

namespace LobbyCentral.Tests
{
    public class CustomerTests : DbTest
    {
        /// <summary>
        /// xunit builds a new test-class object for each test, so each test gets its own RCustomer.
        /// </summary>
        private readonly RCustomer rc = new RCustomer();

        private static CustomerDS New(string first, string last)
        {
            return new CustomerDS { FirstName = first, LastName = last, DateOfBirth = new DateTime(1980, 5, 17) };
        }

        [Fact]
        public void WriteReadFindAndDeleteCustomer()
        {
            string last = Unique("Lee"), company = Unique("Acme");
            var c = New("Ann", last);
            c.MiddleName = "Q"; c.Email = last + "@x.test"; c.ScanID = last; c.Phone = "555-0100"; c.InternalCustomerID = last;
            c.CompanyID = new RCompany().WriteCompany(new CompanyDS { CompanyName = company });
            c.ExtendedData.TicklerMessage = "hello";
            int id = rc.WriteCustomer(c);
            Assert.True(id > 0);
            c.CustomerID = id; c.Phone = "555-0101";
            // With CustomerID set the write is an update, and the status argument marks the
            // customer Inactive.
            Assert.Equal(id, rc.WriteCustomer(c, CustomerStatus.Inactive));

            CustomerDS back = rc.GetCustomer(id);
            Assert.Equal("555-0101", back.Phone);
            Assert.Equal(CustomerStatus.Inactive, back.Status);
            Assert.Equal(new DateTime(1980, 5, 17), back.DateOfBirth);
            Assert.Equal("hello", back.ExtendedData.TicklerMessage);
            Assert.Equal(id, rc.GetCustomerByEmail(c.Email).CustomerID);
            Assert.Equal(id, rc.GetCustomerByScan(last).CustomerID);
            // The full name is first, middle and last joined by spaces.
            Assert.Equal("Ann Q " + last, rc.GetCustomerName(id));

            Assert.Single(rc.FindCustomers("Ann", last, true).Tables[0].Rows);
            // With false, partial names match: two letters of the first name and nine characters
            // of the last.
            Assert.Single(rc.FindCustomers("An", last.Substring(0, 9), false).Tables[0].Rows);
            // A single text holding the last name then the first name finds the customer, here
            // limited to Inactive ones.
            Assert.Single(rc.FindCustomers(last + " Ann", CustomerStatus.Inactive).Tables[0].Rows);
            Assert.Single(rc.FindCustomersByPhone("Ann", last, "555-0101").Tables[0].Rows);
            Assert.Single(rc.FindCustomersByCompany("", last, company).Tables[0].Rows);
            // A card number that matches nothing still finds the customer by the names given with
            // it.
            Assert.Single(rc.FindCustomersByCardSwipe(Unique("none"), "Ann", last));
            Assert.Single(rc.FindCustomers(new List<CustomerSearchParam> {
                new CustomerSearchParam("lastName", DbType.String, last, true),
                new CustomerSearchParam("firstName", DbType.String, "A", false) }));

            Assert.Equal(1, rc.DeleteCustomer(id));
            Assert.Equal(0, rc.GetCustomer(id).CustomerID);
        }

        [Fact]
        public void ImportDuplicatesMergeAndCommentHistory()
        {
            string last = Unique("Dup");
            string[] first = rc.ImportCustomer(New("Bo", last), false);
            Assert.Equal("1", first[0]);
            // Importing the same names again adds no row and reports -1 with the existing
            // customer's ID. The first import gave 1 with the new ID.
            Assert.Equal(new[] { "-1", first[1] }, rc.ImportCustomer(New("Bo", last), false));
            int keep = int.Parse(first[1]), other = rc.WriteCustomer(New("Bo", last));

            // Duplicates are other customers with the same first and last names, leaving out the
            // ID passed in.
            DataView dups = rc.GetDuplicateRecords("Bo", last, keep);
            Assert.Single(dups);
            Assert.Equal(other, Convert.ToInt32(dups[0]["customerID"]));

            var sr = ServiceRequestTests.NewRequest(other, 0, RequestStatusType.Completed);
            sr.Note = "left a note";
            int req = new RServiceRequest().WriteRequest(sr, QueueType.Call, false, false, sr.TimeIn);
            new RRequestTicket().WriteRequestTicket(new RequestTicketDS { RequestID = req, TimeSeen = DateTime.Now,
                TimeOut = DateTime.Now, Comments = "closed", TicketAction = TicketActionType.Completed });
            new RAccount().ImportAccount(other, Unique("AC"), 0);

            // Merge returns 2 here, where the merged customer has one service request and one
            // account.
            Assert.Equal(2, rc.MergeCustomer(other, keep));
            Assert.Empty(rc.GetCommentHistory(other));
            // The moved request's note and its ticket's closing comment now show under the kept
            // customer.
            DataView comments = rc.GetCommentHistory(keep);
            Assert.Single(comments);
            Assert.Equal("left a note", comments[0]["note"]);
            Assert.Equal("closed", comments[0]["closingComments"]);
        }

        [Fact]
        public void FindAndImportRules()
        {
            string last = Unique("Rule"), acct = Unique("AC");
            var c = New("Cy", last);
            c.MiddleName = "Mid"; c.SocialSecurityNumber = last; c.InternalCustomerID = last;
            int id = rc.WriteCustomer(c);
            new RAccount().ImportAccount(id, acct, 0);

            // An account number matches on its own, whatever the names.
            Assert.Single(rc.FindCustomers("Nobody", "Else", acct).Tables[0].Rows);
            // The same names filtered to Inactive find nothing, because this customer was not
            // written as Inactive.
            Assert.Empty(rc.FindCustomers("Cy", last, "", "", CustomerStatus.Inactive).Tables[0].Rows);
            // Three search terms are first, middle and last name.
            Assert.Single(rc.FindCustomers("Cy Mi " + last, null).Tables[0].Rows);

            // Import matches on SSN, or on the internal ID when asked, before names.
            var other = New("Di", Unique("Other"));
            other.SocialSecurityNumber = last;
            // The SSN match wins over the differing names and returns -1 with the existing ID.
            Assert.Equal(new[] { "-1", id.ToString() }, rc.ImportCustomer(other, false));
            other.SocialSecurityNumber = ""; other.InternalCustomerID = last;
            // With the flag true, the internal customer ID matches once the SSN is blank.
            Assert.Equal(new[] { "-1", id.ToString() }, rc.ImportCustomer(other, true));

            // No ID, e-mail or scan code leaves no statement to run; an empty search list too.
            Assert.ThrowsAny<Exception>(() => rc.GetCustomer(0));
            Assert.ThrowsAny<Exception>(() => rc.FindCustomers(new List<CustomerSearchParam>()));
        }
    }
}
