/*
 * Checks that each licence call on CValteTor tried here returns TRUST_E_BAD_DIGEST and leaves its
 * ref arguments untouched. The calls cover verification, product and licence queries, online and
 * offline activation, and licence file set-up, all for product 7. Counts, strings, lists and
 * status objects keep their given values or references.
 */
using System.Collections.Generic;
using Xunit;

namespace ValteTor.Tests
{
  // DPLIC.DLL here is the unsigned stand-in, so the signature check refuses every licence call
  // before it reaches the DLL, and the caller's values stay as given.
  public class LicenceCallTests
  {
    private const CValteTor.ErrorCodes BadDigest = CValteTor.ErrorCodes.TRUST_E_BAD_DIGEST;

    [Fact]
    public void VerifyingTheLicenceIsRefused()
    {
      CValteTor lic = new CValteTor();
      // units starts at 5, so a write by GetLicensedNumberOfUnits would show up in the assert that
      // follows.
      int units = 5;

      Assert.Equal(BadDigest, lic.VerifyLicense(7));
      Assert.Equal(BadDigest, lic.GetLicensedNumberOfUnits(7, ref units));
      Assert.Equal(5, units);
      Assert.Equal(BadDigest, lic.VerifyLicenseOnline(7));
    }

    [Fact]
    public void ProductInformationIsRefused()
    {
      CValteTor lic = new CValteTor();
      List<DP_LICENSED_PRODUCT_INFO_0> products = new List<DP_LICENSED_PRODUCT_INFO_0>();
      DP_PRODUCT_STATUS_INFO_0 status = new DP_PRODUCT_STATUS_INFO_0();
      List<DP_INSTALLED_LICENSE_INFO_0> licenses = null;
      // Keeping the original references lets Assert.Same prove that the ref calls did not swap in
      // new objects.
      DP_PRODUCT_STATUS_INFO_0 givenStatus = status;
      List<DP_LICENSED_PRODUCT_INFO_0> givenProducts = products;

      Assert.Equal(BadDigest, lic.EnumLicensedProducts(ref products));
      Assert.Same(givenProducts, products);
      Assert.Empty(products);
      Assert.Equal(BadDigest, lic.GetLicensedProductStatus(7, ref status));
      Assert.Same(givenStatus, status);
      Assert.Equal(BadDigest, lic.EnumInstalledLicenses(7, ref licenses));
      // The list staying null shows that the refused call did not create one.
      Assert.Null(licenses);
    }

    [Fact]
    public void OnlineActivationIsRefused()
    {
      CValteTor lic = new CValteTor();

      Assert.Equal(BadDigest, lic.ActivateLicenseOnline(7, "LIC-7", "secret"));
      Assert.Equal(BadDigest, lic.DeactivateLicenseOnline(7, "LIC-7", "secret"));
      Assert.Equal(BadDigest, lic.DeactivateAllLicensesOnline(7));
    }

    [Fact]
    public void OfflineActivationIsRefused()
    {
      CValteTor lic = new CValteTor();
      // Non-empty starting strings make any write through ref visible in the asserts.
      string code1 = "111", code2 = "222", url = "given";

      Assert.Equal(BadDigest, lic.GetUserCodes(7, ref code1, ref code2));
      Assert.Equal("111", code1);
      Assert.Equal("222", code2);
      Assert.Equal(BadDigest, lic.GetActivationURL("LIC-7", "secret", code1, code2, ref url));
      Assert.Equal("given", url);
      Assert.Equal(BadDigest, lic.ActivateLicenseOffline(7, "LIC-7", "secret", code1, code2, "333", "444"));
    }

    [Fact]
    public void LicenceFileSetUpIsRefused()
    {
      Assert.Equal(BadDigest, new CValteTor().SetupLicenseFile(7));
    }
  }
}
