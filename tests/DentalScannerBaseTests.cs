using System;
using System.Reflection;
using Xunit;

namespace DentalScanner.Tests
{
    public class DentalScannerBaseTests
    {
        /// <summary>
        /// Creates the stand-in scanner as CreateDentalScannerInstance does. In any host but the maker's,
        /// the base class's host check refuses it before the scanner's own code runs.
        /// </summary>
        [Fact]
        public void CreatingAScannerIsRefusedByTheHostCheck()
        {
            Type scannerType = typeof(DentalScannerStandIn.DentalScannerStandIn);

            Exception e = Record.Exception(() => Activator.CreateInstance(scannerType));
            if (e is TargetInvocationException)
                e = e.InnerException;

            var refused = Assert.IsType<TypeInitializationException>(e);
            Assert.Equal(typeof(DentalScannerBase).FullName, refused.TypeName);
            Assert.IsType<Exception>(refused.InnerException);
        }
    }
}
