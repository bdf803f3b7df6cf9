/*
 * These are unit tests for the business entity and controller base classes, and none of them
 * touches a database. They cover property-change events, deep cloning, a data-contract round trip,
 * EventedList's add, remove and clear events, lookup copying, search sort order, the
 * application-key check, and an exception entity filled from a faked POST request. The small types
 * declared first are the subclasses these tests work through, and Controller turns the protected
 * key check into a public call. The request test runs in an AppDomain of its own, which it unloads
 * in a finally block, so it unloads even when an assertion fails.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using System.Text;
using System.Web;
using System.Web.Hosting;
using BRIMEBEX.BusinessEntity;
using BRIMEBEX.BusinessProcessController;
using Xunit;

namespace BRIMEBEX.Tests
{
    /// <summary>
    /// Customer adds one field, Name, so the clone test can check that a field declared in a
    /// derived class is copied along with the base fields.
    /// </summary>
    [Serializable]
    public class Customer : BusinessEntityBase
    {
        public string Name;
    }

    [Serializable, DataContract(Namespace = "")]
    public class Contract : VersionedBusinessEntityBase
    {
        public Contract() { }
        /// <summary>
        /// Arguments are passed in the order id, then masterID. The data-contract test reads them
        /// back as ID 4 and MasterID 40.
        /// </summary>
        public Contract(int id, int masterID) : base(id, masterID) { }
    }

    /// <summary>
    /// Work only calls the protected EnsureApplicationKeyExists, so a test can trigger the check
    /// from outside the class.
    /// </summary>
    public class Controller : BusinessProcessControllerBase
    {
        public void Work() { EnsureApplicationKeyExists(); }
    }

    public class BusinessEntityTests
    {
        [Fact]
        public void PropertyChangesRaiseTheEvent()
        {
            Customer customer = new Customer();
            List<string> changes = new List<string>();
            // Each change is logged as "name:old>new", so the log records both the order of the
            // changes and the value that each one replaced.
            customer.OnPropertyChanged += (name, oldValue, newValue) => changes.Add(name + ":" + oldValue + ">" + newValue);
            customer.ID = 5;
            customer.ID = 7;
            customer.LastUpdate = new DateTime(2020, 1, 2);
            // ID starts at 0 and LastUpdate at DateTime.MinValue, so the log shows 0>5, then 5>7,
            // then MinValue>2020-01-02. Both sides concatenate the DateTime values the same way,
            // so the current culture's date format cancels out.
            Assert.Equal(new[] { "ID:0>5", "ID:5>7", "LastUpdate:" + DateTime.MinValue + ">" + new DateTime(2020, 1, 2) }, changes);
        }

        [Fact]
        public void CloneIsADeepCopy()
        {
            Customer customer = new Customer { ID = 3, Name = "Ann", LastUpdate = new DateTime(2021, 5, 6) };
            Customer copy = (Customer)customer.Clone();
            Assert.NotSame(customer, copy);
            Assert.Equal(3, copy.ID);
            Assert.Equal("Ann", copy.Name);
            Assert.Equal(customer.LastUpdate, copy.LastUpdate);

            // a concurrency entity, with a subscriber that is not serializable: the data is copied, not the subscriber
            int changes = 0;
            Stock stock = new Stock { ID = 9, TableName = "Stock" };
            stock.OnPropertyChanged += (name, oldValue, newValue) => changes++;
            // The handler is a closure over a local int, which is the subscriber the comment above
            // means.
            Stock stockCopy = (Stock)stock.Clone();
            Assert.Equal("Stock", stockCopy.TableName);
            // Changing the copy must leave the original's handler silent. changes staying 0 shows
            // that the copy carries no subscribers.
            stockCopy.ID = 10;
            Assert.Equal(0, changes);
        }

        [Fact]
        public void VersionedEntityCrossesADataContract()
        {
            Contract contract = new Contract(4, 40) { EffectiveFromDate = new DateTime(2019, 1, 1) };
            // The entity goes to an XML string and back, and only the ID, MasterID and dates set
            // through the versioned base are checked afterwards.
            string xml = BRIMEBEX.Serialization.DataContractSerializer.Serialize(contract);
            Contract copy = BRIMEBEX.Serialization.DataContractSerializer.Deserialize<Contract>(xml);
            Assert.Equal(4, copy.ID);
            Assert.Equal(40, copy.MasterID);
            Assert.Equal(new DateTime(2019, 1, 1), copy.EffectiveFromDate);
            // EffectiveToDate was never set, so it comes back null after the round trip.
            Assert.Null(copy.EffectiveToDate);
        }

        [Fact]
        public void EventedListReportsAddsRemovesAndClears()
        {
            EventedList<string> list = new EventedList<string>();
            List<string> log = new List<string>();
            list.AddedEntities += (index, count) => log.Add("added " + index + "," + count);
            list.RemovedEntities += items => log.Add("removed " + string.Join("|", items));
            list.BeforeClear += () => log.Add("before clear");
            list.AfterClear += () => log.Add("after clear");

            list.Add("a");
            list.AddRange(new[] { "b", "c", "d" });
            list.Insert(0, "z");
            list.InsertRange(1, new[] { "y", "x" });
            list.Remove("z");
            list.Remove("missing");
            list.RemoveAt(0);
            list.RemoveAll(s => s == "b" || s == "c");
            list.RemoveRange(0, 2);
            list.DisableEvents();
            list.Add("quiet");
            list.EnableEvents();
            list.Clear();

            // Trace of the list: Add gives [a]. AddRange gives [a,b,c,d] (added 1,3). Insert gives
            // [z,a,b,c,d]. InsertRange gives [z,y,x,a,b,c,d] (added 1,2). Removing z logs once,
            // while removing "missing" logs nothing. RemoveAt(0) removes y. RemoveAll removes b
            // and c as one event. RemoveRange(0,2) removes x and a. The Add made while events are
            // disabled logs nothing. Clear raises the before and after events and empties [d,
            // quiet].
            Assert.Equal(new[] {
                "added 0,1", "added 1,3", "added 0,1", "added 1,2",
                "removed z", "removed y", "removed b|c", "removed x|a",
                "before clear", "after clear" }, log);
            Assert.Empty(list);
        }

        [Fact]
        public void LookupCloneAndPopulateCopyIdAndNameOnly()
        {
            LookupBE<int> lookup = new LookupBE<int>(1, "One") { Description = "first" };
            // Clone copies only ID and Name, so the Description "first" is lost.
            LookupBE<int> clone = lookup.Clone();
            Assert.Equal(1, clone.ID);
            Assert.Equal("One", clone.Name);
            Assert.Null(clone.Description);

            LookupBE<int> target = new LookupBE<int> { Description = "kept" };
            // PopulateFrom copies Name but leaves the target's own Description, "kept", in place.
            target.PopulateFrom(lookup);
            Assert.Equal("One", target.Name);
            Assert.Equal("kept", target.Description);

            LookUpBECollection<int> collection = new LookUpBECollection<int>();
            collection.Add(2, "Two");
            // Insert(0, 1, "One") builds a lookup from the ID and name and places it ahead of
            // "Two".
            collection.Insert(0, 1, "One");
            Assert.Equal(new[] { "One", "Two" }, collection.ConvertAll(l => l.Name));
        }

        [Fact]
        public void SearchEntitySortDirection()
        {
            SearchEntityBase search = new SearchEntityBase { PageNumber = 2, PageSize = 20 };
            // SortedAscending starts false even though PageNumber and PageSize are set. SortOrder
            // is the text "Ascending" or "Descending" that follows it.
            Assert.False(search.SortedAscending);
            search.SortedAscending = true;
            Assert.Equal("Ascending", search.SortOrder);
            search.SortedAscending = false;
            Assert.Equal("Descending", search.SortOrder);
        }

        [Fact]
        public void ApplicationKeyIsRequired()
        {
            Controller controller = new Controller();
            // With no key set, the check throws MissingFieldException. Once any key is set, the
            // same call returns normally.
            Assert.Throws<MissingFieldException>(() => controller.Work());
            controller.ApplicationKey = "KEY";
            controller.Work();
        }

        /// <summary>
        /// This fakes a form POST to /app/page.aspx with an empty query string. The body has three
        /// fields, including Password, and the cookie is session=abc.
        /// </summary>
        private class PostRequest : SimpleWorkerRequest
        {
            private readonly byte[] _body = Encoding.ASCII.GetBytes("name=Ann&age=30&Password=pw1");
            public PostRequest() : base("/app", Path.GetTempPath(), "page.aspx", "", new StringWriter()) { }
            public override string GetHttpVerbName() { return "POST"; }
            public override byte[] GetPreloadedEntityBody() { return _body; }
            public override bool IsEntireEntityBodyIsPreloaded() { return true; }
            /// <summary>
            /// Only content type, content length, cookie and user agent are answered here. Content
            /// length is the 28 bytes of the body, and every other header falls through to
            /// SimpleWorkerRequest.
            /// </summary>
            public override string GetKnownRequestHeader(int index)
            {
                if (index == HeaderContentType) return "application/x-www-form-urlencoded";
                if (index == HeaderContentLength) return _body.Length.ToString();
                if (index == HeaderCookie) return "session=abc";
                if (index == HeaderUserAgent) return "tester";
                return base.GetKnownRequestHeader(index);
            }
        }

        [Fact]
        public void ExceptionEntityIsPopulatedFromARequest()
        {
            // Under Mono the first web request hands the whole configuration system to System.Web
            // for good, so it runs in a domain of its own.
            AppDomain domain = AppDomain.CreateDomain("web", null, AppDomain.CurrentDomain.SetupInformation);
            try
            {
                // DoCallBack takes a delegate with no state, so PopulateFromARequest is static and
                // builds everything it needs inside the new domain. An assertion that fails there
                // surfaces here as an exception.
                domain.DoCallBack(PopulateFromARequest);
            }
            finally
            {
                // The domain is unloaded whatever the outcome, so the web configuration it took
                // over goes away with it.
                AppDomain.Unload(domain);
            }
        }

        private static void PopulateFromARequest()
        {
            // HttpContext is built straight from the fake request, so no web host or
            // HttpContext.Current is involved.
            HttpContext context = new HttpContext(new PostRequest());
            Exception error = new InvalidOperationException("broken");
            context.AddError(new HttpUnhandledException("wrapped", error));
            // Mono's HttpCookie reads the web configuration of the current context, which a
            // request outside a hosted application has not got: parse the cookies first.
            Assert.Equal(1, context.Request.Cookies.Count);
            // a captured context, which is not the current one
            BRIMEBEXExceptionBE be = new BRIMEBEXExceptionBE(context);
            // The error was added wrapped in an HttpUnhandledException, so the entity has to
            // report the inner exception and not the wrapper.
            Assert.Same(error, be.LastException);
            Assert.Equal("POST", be.RequestMethod);
            Assert.Equal("tester", be.HTTPUserAgent);
            Assert.Contains("/app/page.aspx", be.URL);
            // passwords and cookie values are not kept
            Assert.Equal("Name:name;Value:Ann\rName:age;Value:30\rName:Password;Value:********\r", be.FormVariables);
            Assert.StartsWith("Name:session;Value:********;", be.Cookies);
            Assert.Contains("REQUEST_METHOD:POST\r", be.ServerVariables);
            Assert.Contains("HTTP_COOKIE:********\r", be.ServerVariables);
            // The cookie value "abc" must not appear in the server variables or the HTTP headers.
            Assert.DoesNotContain("abc", be.ServerVariables + be.HTTPHeaders);
        }
    }
}
