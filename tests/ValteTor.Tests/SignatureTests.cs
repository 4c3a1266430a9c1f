/*
 * Checks that IsSignedLibrary returns false here. It also checks that IsSigned returns false for
 * ValteTor.dll next to the test assembly and for a file that does not exist.
 */
using System.IO;
using Xunit;

namespace ValteTor.Tests
{
  public class SignatureTests
  {
    [Fact]
    public void TheStandInLibraryIsNotSigned()
    {
      Assert.False(new CValteTor().IsSignedLibrary());
    }

    [Theory]
    [InlineData("ValteTor.dll")]
    [InlineData("missing.dll")]
    public void AnUnsignedOrMissingFileIsNotSigned(string fileName)
    {
      string path = Path.Combine(Path.GetDirectoryName(typeof(CValteTor).Assembly.Location), fileName);

      Assert.False(CValteTor.IsSigned(path));
    }
  }
}
