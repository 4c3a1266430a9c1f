using System;
using System.IO;
using Microsoft.Win32;
using Xunit;

namespace ValteTor.Tests
{
  // Mono keeps the machine registry in the folder MONO_REGISTRY_PATH names when it is first used,
  // so the policy key is written to a temporary store and removed after each case.
  public class RegistryPolicyTests : IDisposable
  {
    private const string PolicyKey = @"SOFTWARE\NorteNor\Policies\Default";
    private static readonly string Store = Path.Combine(Path.GetTempPath(), "ValteTor.Tests.registry." + Guid.NewGuid());

    static RegistryPolicyTests()
    {
      Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Store);
    }

    public void Dispose()
    {
      Registry.LocalMachine.DeleteSubKeyTree(@"SOFTWARE\NorteNor", false);
      if (Directory.Exists(Store))
        Directory.Delete(Store, true);
    }

    [Theory]
    [InlineData(null, false)]
    [InlineData(0, false)]
    [InlineData(3, true)]
    public void CoreRatioEnablesThePolicy(object coreRatio, bool enabled)
    {
      if (coreRatio != null)
      {
        using (RegistryKey key = Registry.LocalMachine.CreateSubKey(PolicyKey))
          key.SetValue("CoreRatio", coreRatio, RegistryValueKind.DWord);
      }

      Assert.Equal(enabled, CValteTor.IsEnabledInRegistry());
    }
  }
}
