using System;
using IXVEVO.SSF.Common;
using Xunit;

namespace IXVEVO.SSF.Common.Tests
{
    public class ProductInstanceTests
    {
        /// <summary>
        /// The name is lowercased after "-". Only cc and lc stay, sorted with sorted values:
        /// lc=en&amp;cc=us,ca gives cccauslcen. Text with a second "?" or no "?" keeps other forms.
        /// </summary>
        [Theory]
        [InlineData("Printer?lc=en&cc=us,ca&x=1", "-printer?cccauslcen")]
        [InlineData("a?b?cc=us", "-a?b?cc=us?")]
        [InlineData("Printer", "-printer?")]
        [InlineData("Printer?", "-printer??")]
        public void BuildCacheKey(string productInstance, string expected)
        {
            Assert.Equal(expected, new ProductInstance(productInstance).BuildCacheKey());
        }

        [Fact]
        public void NullOrEmptyIsRefused()
        {
            Assert.Throws<ArgumentNullException>(() => new ProductInstance(null));
            Assert.Throws<ArgumentException>(() => new ProductInstance(string.Empty));
        }
    }
}
