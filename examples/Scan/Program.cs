using System;
using System.Linq;
using System.Runtime.Serialization;
using IXVEVO.SSF.Common;

namespace Scan
{
    /// <summary>
    /// The parameters of the update scan, filled from the query string.
    /// </summary>
    public class UpdateScanParams
    {
        public string[] Categories { get; set; }
        public ProductInstance[] Products { get; set; }
    }

    /// <summary>
    /// Looks for updates of each category for each product, keeping its progress in the result
    /// cache.
    /// </summary>
    public class UpdateScanController : Controller<UpdateScanParams>
    {
        public UpdateScanController(string queryString) : base(queryString, ResultCache.Instance, null)
        {
        }

        protected override string GetKey()
        {
            // Each product's cache key is joined with no separator, so product order changes the
            // key. The base class adds the controller's full type name in front, as the
            // ControllerTests show.
            return string.Join("", Param.Products.Select(p => p.BuildCacheKey()));
        }

        public override void Run()
        {
            // Reset first: SetResults ignores a progress lower than the stored one, so a previous
            // run left at 100 would otherwise hide this run's steps.
            ResetResults(DateTime.UtcNow, null);
            for (int i = 0; i < Param.Products.Length; i++)
            {
                // Multiplying before the integer division keeps steps exact: three products give
                // 0, 33, 66. The value stays below 100, so the scan counts as in progress until
                // the final SetResults. With no products the loop never divides.
                SetResults(100 * i / Param.Products.Length, DateTime.UtcNow, null);
            }
            // Products form the outer loop: products P, Q and categories a, b give "a:P", "b:P",
            // "a:Q", "b:Q".
            SetResults(100, DateTime.UtcNow, Param.Products.SelectMany(p => Param.Categories.Select(c => c + ":" + p)).ToArray());
        }
    }

    public static class Program
    {
        /// <summary>
        /// Usage: mono Scan.exe queryString webHost
        /// </summary>
        public static int Main(string[] args)
        {
            UpdateScanController controller;
            try
            {
                controller = new UpdateScanController(args[0]);
            }
            catch (SerializationException ex)
            {
                Console.WriteLine("Wrong query: " + ex.Message);
                return 1;
            }

            controller.Run();
            ScanResult result = controller.Results();
            var found = (string[])result.Result;
            Console.WriteLine("Scan {0}: progress {1}, {2}", controller.Key, result.Progress, string.Join(", ", found));

            int timeCost = 0;
            string resultCode = null;
            // On failure the answer is empty and resultCode holds "W_" plus the WebExceptionStatus
            // number. On success resultCode is "0".
            string answer = AWSUtil.CallWebAPI(JsonHelper.JsonSerializer(found), args[1], "updates", controller.Key, ref timeCost, ref resultCode);
            Console.WriteLine("Answer: {0}", answer);
            Console.WriteLine("Result code {0}, {1} s", resultCode, timeCost);
            return 0;
        }
    }
}
