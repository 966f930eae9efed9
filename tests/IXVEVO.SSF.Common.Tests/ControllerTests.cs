using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using IXVEVO.SSF.Common;
using Xunit;

namespace IXVEVO.SSF.Common.Tests
{
    public class ScanParams
    {
        public string Name { get; set; }
        public int Count { get; set; }
        public string[] Ids { get; set; }
        public ProductInstance[] Products { get; set; }
        /// <summary>
        /// Only this member is marked optional. When it is absent from the query it comes back
        /// null.
        /// </summary>
        [OptionalParameter]
        public string Note { get; set; }
    }

    public class ScanController : Controller<ScanParams>
    {
        public ScanController(string queryString) : base(queryString, ResultCache.Instance, null)
        {
        }

        public ScanParams Parameters { get { return Param; } }

        protected override string GetKey()
        {
            return Param.Name;
        }

        public override void Run()
        {
            ResetResults(DateTime.UtcNow, null);
            SetResults(Param.Count, DateTime.UtcNow, string.Join(",", Param.Ids));
        }

        public void Set(int progress, DateTime date) { SetResults(progress, date, null); }
        public void Reset() { ResetResults(DateTime.UtcNow, null); }
        public bool InProgress() { return IsScanInProgress(); }
    }

    public class ControllerTests
    {
        [Fact]
        public void QueryValuesArriveConverted()
        {
            // The products JSON is escaped so its own & and ? don't split the outer query. A
            // repeated Ids becomes an array.
            var products = Uri.EscapeDataString("[\"Printer?lc=en&cc=us,ca\",\"Laptop?cc=de\"]");
            var controller = new ScanController("Name=parse&Count=3&Ids=a&Ids=b&Products=" + products);

            Assert.Equal("parse", controller.Parameters.Name);
            Assert.Equal(3, controller.Parameters.Count);
            Assert.Equal(new[] { "a", "b" }, controller.Parameters.Ids);
            Assert.Equal("-printer?cccauslcen", controller.Parameters.Products[0].BuildCacheKey());
            Assert.Equal("-laptop?ccde", controller.Parameters.Products[1].BuildCacheKey());
            Assert.Null(controller.Parameters.Note);
            // The type name in front keeps controllers with the same GetKey text apart in the
            // shared ResultCache.Instance.
            Assert.Equal(typeof(ScanController).FullName + "parse", controller.Key);
        }

        [Fact]
        public void RunProgressComesBackFromResults()
        {
            var controller = new ScanController("Name=run&Count=40&Ids=x,y");
            controller.Run();

            var result = controller.Results();
            Assert.Equal(40, result.Progress);
            Assert.Equal("x,y", result.Result);
        }

        [Fact]
        public void ScanIsInProgressOnlyFrom0To99()
        {
            // All tests share ResultCache.Instance, so each one uses its own Name to avoid seeing
            // another's state.
            var controller = new ScanController("Name=inprogress");
            // With no entry the progress is the -2 sentinel, which is outside 0 to 99.
            Assert.False(controller.InProgress());

            controller.Set(0, DateTime.UtcNow);
            Assert.True(controller.InProgress());
            controller.Set(100, DateTime.UtcNow);
            Assert.False(controller.InProgress());
        }

        [Fact]
        public void LowerProgressIsRefusedButResetGoesBackTo0()
        {
            var controller = new ScanController("Name=lower");
            controller.Set(60, DateTime.UtcNow);
            // A progress lower than the stored one is ignored. Only Reset lowers it.
            controller.Set(30, DateTime.UtcNow);
            Assert.Equal(60, controller.Results().Progress);

            controller.Reset();
            Assert.Equal(0, controller.Results().Progress);
        }

        [Fact]
        public void StaleResultComesBackAsCrashed()
        {
            var controller = new ScanController("Name=stale");
            // Six minutes old counts as stale here. Such an entry comes back as 100 with a
            // List<string>, not the stored result.
            controller.Set(50, DateTime.UtcNow.AddMinutes(-6));

            var result = controller.Results();
            Assert.Equal(100, result.Progress);
            Assert.Contains("crashed", Assert.IsAssignableFrom<List<string>>(result.Result)[0]);
        }

        [Fact]
        public void NoScanGivesSentinel()
        {
            var result = new ScanController("Name=none").Results();

            // -2 with 1970-01-01 marks a key that has no entry.
            Assert.Equal(-2, result.Progress);
            Assert.Equal(new DateTime(1970, 1, 1), result.ResultDate);
            Assert.Null(result.Result);
        }

        [Fact]
        public void MalformedProductInstanceArrayThrows()
        {
            Assert.Throws<SerializationException>(() => new ScanController("Name=bad&Products=Printer?cc=us"));
        }
    }
}
