/*
 * Exercises the library from the command line. It reports the registry policy, then verifies the
 * licence for the given product and prints the result code with its message. Finally it turns an
 * entry into a string and reads that string into a new entry, to show that every field survives.
 */
using System;
using ValteTor;

namespace ValteTor.Example
{
  // What a calling program does at start-up: read the policy, verify the licence, and keep its
  // licence entry as a string.
  public static class Program
  {
    public static int Main(string[] args)
    {
      // All three arguments are required. With fewer, the program prints the usage and exits with
      // 1 before it parses anything.
      if (args.Length < 3)
      {
        Console.WriteLine("usage: ValteTor.Example <product ID> <licence ID> <password>");
        return 1;
      }
      int productID = int.Parse(args[0]);

      Console.WriteLine("Enabled in registry: {0}", CValteTor.IsEnabledInRegistry());

      CValteTor.ErrorCodes code = new CValteTor().VerifyLicense(productID);
      // The cast to uint prints the code as eight unsigned hex digits, even when the signed enum
      // value is negative.
      Console.WriteLine("VerifyLicense: {0} (0x{1:X8}) {2}", code, (uint)code, CValteTor.Errors.GetErrorMessage(code));

      CValteTorEntry entry = new CValteTorEntry();
      entry.ProductID = productID;
      entry.LicenseID = args[1];
      entry.Password = args[2];
      entry.Enabled = true;
      string serialized = entry.Serialized;
      Console.WriteLine("Serialized: {0}", serialized);

      CValteTorEntry read = new CValteTorEntry();
      read.Serialized = serialized;
      Console.WriteLine("Read back: product {0}, licence {1}, password {2}, enabled {3}, version {4}",
        read.ProductID, read.LicenseID, read.Password, read.Enabled, read.Version);
      return 0;
    }
  }
}
