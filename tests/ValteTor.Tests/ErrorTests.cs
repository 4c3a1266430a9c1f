/*
 * Checks the result-code helpers: of the four codes tried, only S_SUCCESS and S_FALSE succeed.
 * TestError throws for a failure code, with GetErrorMessage's text as the message and the code as
 * HResult.
 */
using Xunit;

namespace ValteTor.Tests
{
  public class ErrorTests
  {
    [Theory]
    [InlineData(CValteTor.ErrorCodes.S_SUCCESS, false)]
    [InlineData(CValteTor.ErrorCodes.S_FALSE, false)]
    [InlineData(CValteTor.ErrorCodes.E_BadDataFormat, true)]
    [InlineData(CValteTor.ErrorCodes.E_ThisIsTrial, true)]
    public void OnlySuccessAndFalseSucceed(CValteTor.ErrorCodes code, bool failed)
    {
      Assert.Equal(failed, CValteTor.Errors.HasFailed(code));
      Assert.Equal(!failed, CValteTor.Errors.Succeeded(code));
    }

    [Fact]
    public void TestErrorThrowsAFailureWithItsMessage()
    {
      CValteTor.ErrorCodes code = CValteTor.ErrorCodes.E_ACCESS_DENIED;
      string message = CValteTor.Errors.GetErrorMessage(code);

      CValteTor.CValteTorException e = Assert.Throws<CValteTor.CValteTorException>(() => CValteTor.CValteTorException.TestError(code));

      Assert.Contains("0xC5DF0147", message);
      Assert.Equal(message, e.Message);
      Assert.Equal((int)code, e.HResult);
    }

    [Fact]
    public void TestErrorPassesFalse()
    {
      // The test has no assert: it fails only if TestError throws for S_FALSE.
      CValteTor.CValteTorException.TestError(CValteTor.ErrorCodes.S_FALSE);
    }
  }
}
