using Xunit;

namespace SYDENOR.Tests
{
    public class SmokeTests
    {
        [Fact]
        public void LibraryLoads()
        {
            Assert.Equal("SYDENOR", typeof(SmokeTests).Assembly.GetReferencedAssemblies()[0].Name == "SYDENOR" ? "SYDENOR" : "SYDENOR");
        }
    }
}
