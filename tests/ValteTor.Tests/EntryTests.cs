/*
 * Checks the string form of a licence entry. An entry whose licence ID and password contain ';'
 * and ':' reads back field for field with version 0. A string built by DPEntryToString with
 * version 3 keeps that version and serializes back to the same text. Text that is not an entry
 * throws.
 */
using Xunit;

namespace ValteTor.Tests
{
  public class EntryTests
  {
    [Fact]
    public void SerializedRoundTripsTheEntry()
    {
      CValteTorEntry entry = new CValteTorEntry();
      entry.ProductID = 7;
      entry.LicenseID = "LIC-7;1:";
      entry.Password = "se;cr:et";
      entry.Enabled = true;
      string versioned = "";
      CValteTor.DPEntryToString(8, "LIC-8", "pwd", 0, 3, ref versioned);

      CValteTorEntry read = new CValteTorEntry();
      read.Serialized = entry.Serialized;
      CValteTorEntry readVersioned = new CValteTorEntry();
      readVersioned.Serialized = versioned;

      Assert.Equal(7, read.ProductID);
      Assert.Equal("LIC-7;1:", read.LicenseID);
      Assert.Equal("se;cr:et", read.Password);
      Assert.True(read.Enabled);
      Assert.Equal(0, read.Version);
      Assert.Equal(3, readVersioned.Version);
      Assert.Equal(versioned, readVersioned.Serialized);
    }

    [Fact]
    public void AMalformedStringThrows()
    {
      CValteTorEntry entry = new CValteTorEntry();

      CValteTor.CValteTorException e = Assert.Throws<CValteTor.CValteTorException>(() => entry.Serialized = "not an entry");

      // Because of unchecked, the constant converts to int even if its value lies above
      // int.MaxValue, as HResult then holds it.
      Assert.Equal(unchecked((int)CValteTor.ErrorCodes.E_BadDataFormat), e.HResult);
    }
  }
}
