using System;
using System.Security;
using System.Security.Cryptography.X509Certificates;
using System.Runtime.InteropServices;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Microsoft.Win32;

namespace ValteTor
{
  public class CValteTor
  {
    private const string DPLIC_DLL = "DPLIC.DLL";
    public const string DISTRIBUTED_LICENSES = "Distribution";
    private const int Signature_Unknown = -1;
    private const int Signature_Invalid = 0;
    private const int Signature_Ok = 1;
    public const uint FACILITY_LICENSING = 1503u;

    // Verify the license is setup correctly and it has not been tampered with.
    // VerifyLicense() and VerifyLicenseOnline(). 
    #region Verify

    /// <summary>
    /// The DPVerifyLicense function verifies a license based on the cached or stored data.
    /// Use this function when the program is starting-up to verify whether the associated license is setup correctly and it has not been tampered with.
    /// </summary>
    /// <param name="dwProductID">Product ID. For list of product IDs please see DPLIC_PRODUCT_ID.</param>
    /// <returns>
    /// Returns S_SUCCESS if the License is setup correctly and it has not been tampered with.
    /// Otherwise the appropriate error code is returned.
    /// Note: Possible error codes are:
    /// E_PRODUCT_NOT_SUPPORTED
    /// E_BAD_SIGNATURE
    /// E_UNSUPPORTED_PRODUCT_ID
    /// </returns> 
    [DllImport("DPLIC.DLL")]
    private static extern uint DPVerifyLicense(int dwProductID);

    /// <summary>
    /// The DPGetLicensedNumberOfUnits function verifies a license and returns the number of approved units for the product.
    /// Use this function when the program is starting-up to verify whether the associated license is setup correctly and it has not been tampered with.
    /// </summary>
    /// <param name="dwProductID">Product ID. For list of product IDs please see DPLIC_PRODUCT_ID.</param>
    /// <param name="dwNumberOfUnits">The variable that receives the approved number of units for the product.</param>
    /// <returns>
    /// Returns S_SUCCESS if the License is setup correctly and it has not been tampered with.
    /// Otherwise the appropriate error code is returned.
    /// Note: Possible error codes are:
    /// E_PRODUCT_NOT_SUPPORTED
    /// E_BAD_SIGNATURE
    /// E_UNSUPPORTED_PRODUCT_ID
    /// </returns>
    [DllImport("DPLIC.DLL")]
    private static extern uint DPGetLicensedNumberOfUnits(int dwProductID, ref int dwNumberOfUnits);

    /// <summary>
    /// The DPVerifyLicenseOnline function verifies a license online.
    /// </summary>
    /// <param name="dwProductID">Product ID. For list of product IDs please see DPLIC_PRODUCT_ID.</param>
    /// <returns>
    /// Returns S_SUCCESS if the License is setup correctly and it has not been tampered with.
    /// Otherwise the appropriate error code is returned.
    /// Note: Possible error codes are:
    /// E_PRODUCT_NOT_SUPPORTED
    /// E_BAD_SIGNATURE
    /// E_UNSUPPORTED_PRODUCT_ID 
    /// </returns>
    [DllImport("DPLIC.DLL")]
    private static extern uint DPVerifyLicenseOnline(int dwProductID);
    #endregion Verify

    // Product information.
    #region ProductInformation
    /// <summary>
    /// The DPEnumLicensedProducts function enumerates information about each licensed product.
    /// </summary>
    /// <param name="dwLevel">Must be 0.</param>
    /// <param name="bufptr">Receives a pointer to the buffer that receives the product information. The buffer is allocated by the function and must be freed using the DPLicFree function.</param>
    /// <param name="dwEntriesRead">Receives a value that indicates the count of elements actually enumerated.</param>
    /// <returns>Returns S_SUCCESS if this API call was successfully made.</returns>
    [DllImport("DPLIC.DLL")]
    private static extern uint DPEnumLicensedProducts(int dwLevel, ref IntPtr bufptr, ref int dwEntriesRead);


    /// <summary>
    /// The DPGetLicensedProductStatus function verifies a license and returns the status for a particular product.
    /// </summary>
    /// <param name="dwProductID">Product ID. For list of product IDs please see DPLICOM_PRODUCT_ID.</param>
    /// <param name="dwLevel">Must be 0.</param>
    /// <param name="bufptr">Receives a pointer to the buffer that receives the product information. The buffer is allocated by the function and must be freed using the DPLicFree function.</param>
    /// <returns>Returns S_SUCCESS if this API call was successfully made.</returns>
    [DllImport("DPLIC.DLL")]
    private static extern uint DPGetLicensedProductStatus(int dwProductID, int dwLevel, ref IntPtr bufptr);

    /// <summary>
    /// The DPEnumInstalledLicenses function enumerates information about each installed license of a product.
    /// </summary>
    /// <param name="dwProductID">Product ID. For list of product IDs please see DPLIC_PRODUCT_ID.</param>
    /// <param name="dwLevel">Must be 0.</param>
    /// <param name="bufptr">Receives a pointer to the buffer that receives the license information. The buffer is allocated by the function and must be freed using the DPLicFree function.</param>
    /// <param name="dwEntriesRead">Receives a value that indicates the count of elements actually enumerated.</param>
    /// <returns>Returns S_SUCCESS if this API call was successfully made.</returns>
    [DllImport("DPLIC.DLL")]
    private static extern uint DPEnumInstalledLicenses(int dwProductID, int dwLevel, ref IntPtr bufptr, ref int dwEntriesRead);
    #endregion //ProductInformation

    // Activation and deactivation. 
    #region ActivationDeactivation

    /// <summary>
    /// The DPActivateLicenseOnline function activates a license over the Internet..
    /// </summary>
    /// <param name="dwProductID">Product ID. For list of product IDs please see DPLIC_PRODUCT_ID.</param>
    /// <param name="bsLicenseID">License Id.</param>
    /// <param name="bsPassword">License password</param>
    /// <returns>
    /// Returns S_SUCCESS if this API call was successfully made.
    /// Otherwise the appropriate error code is returned.</returns>
    [DllImport("DPLIC.DLL")]
    private static extern uint DPActivateLicenseOnline(int dwProductID, [MarshalAs(UnmanagedType.BStr)] string bsLicenseID, [MarshalAs(UnmanagedType.BStr)] string bsPassword);

    /// <summary>
    /// The DPDeactivateLicenseOnline function deactivates a license over the Internet.
    /// </summary>
    /// <param name="dwProductID">Product ID. For list of product IDs please see DPLICOM_PRODUCT_ID.</param>
    /// <param name="bsLicenseID">License Id.</param>
    /// <param name="bsPassword">License password</param>
    /// <returns>
    /// Returns S_SUCCESS if this API call was successfully made.
    /// Otherwise the appropriate error code is returned.
    /// Note: Possible error codes are:
    /// E_INVALID_LICENSE_ID
    /// E_INVALID_PASSWORD
    /// E_DEACTIVATION_NOT_NEEDED
    /// E_NOT_ACTIVATED
    /// E_ACCESS_DENIED
    /// </returns>
    [DllImport("DPLIC.DLL")]
    private static extern uint DPDeactivateLicenseOnline(int dwProductID, [MarshalAs(UnmanagedType.BStr)] string bsLicenseID, [MarshalAs(UnmanagedType.BStr)] string bsPassword);

    /// <summary>
    /// The DPDeactivateAllLicensesOnline function deactivates all licenses over the Internet for a given product.
    /// </summary>
    /// <param name="dwProductID">Product ID. For list of product IDs please see DPLICOM_PRODUCT_ID.</param>
    /// <returns>
    /// Returns S_SUCCESS if this API call was successfully made.
    /// Otherwise the appropriate error code is returned.
    /// Note: Possible error codes are:
    /// E_PRODUCT_NOT_SUPPORTED
    /// E_NO_LICENSE_FILE
    /// E_DEACTIVATION_NOT_NEEDED
    /// E_TRIAL_LICENSE
    /// </returns>
    [DllImport("DPLIC.DLL")]
    private static extern uint DPDeactivateAllLicensesOnline(int dwProductID);
    #endregion ActivationDeactivation

    // Offline activation. 
    #region Offline

    /// <summary>
    /// The DPGetUserCodes function returns two 3-digit, 13-bit activation codes.
    /// These are valid till the time the license is activated or deactivated.
    /// </summary>
    /// <param name="dwProductID">Product ID. For list of product IDs please see DPLIC_PRODUCT_ID.</param>
    /// <param name="bsUserCode1">The first user code.</param>
    /// <param name="bsUserCode2">The second user code.</param>
    /// <returns>
    /// Returns S_SUCCESS if this API call was successfully made.
    /// Otherwise the appropriate error code is returned.
    /// Note: Possible error codes are:
    /// E_PRODUCT_NOT_SUPPORTED
    /// E_BAD_SIGNATURE
    /// E_ACTIVATION_NOT_NEEDED
    /// SKA_ERR_OS_INVALID
    /// </returns>
    [DllImport("DPLIC.DLL")]
    private static extern uint DPGetUserCodes(int dwProductID, [MarshalAs(UnmanagedType.BStr)] ref string bsUserCode1, [MarshalAs(UnmanagedType.BStr)] ref string bsUserCode2);

    /// <summary>
    /// The DPGetActivationURL function helps you to prepare the given inputs and formulates a webpage URL to browse over Internet. 
    /// This webpage will ask user to enter required inputs on web page and then submit them to NorteNor. 
    /// On successful validation of the user's input, a webpage will be displayed to the user with the activation codes.
    /// The user then switch to your product and enter the activation codes to activate the license.
    /// </summary>
    /// <param name="bsLicenseID">License Id.</param>
    /// <param name="bsPassword">License password</param>
    /// <param name="bsUserCode1">The first user code. This is the user code generated using the DPGetUserCodes function for the particular product.</param>
    /// <param name="bsUserCode2">The second user code. This is the user code generated using the DPGetUserCodes function for the particular product.</param>
    /// <param name="bsURL">The URL string which is needed to start the activation process manually.</param>
    /// <returns>
    /// Returns S_SUCCESS if this API call was successfully made.
    /// Otherwise the appropriate error code is returned.
    /// Note: Possible error codes are:
    /// E_PRODUCT_NOT_SUPPORTED
    /// E_BAD_SIGNATURE
    /// E_ACTIVATION_NOT_NEEDED
    /// </returns>
    [DllImport("DPLIC.DLL")]
    private static extern uint DPGetActivationURL([MarshalAs(UnmanagedType.BStr)] string bsLicenseID, [MarshalAs(UnmanagedType.BStr)] string bsPassword, [MarshalAs(UnmanagedType.BStr)] string bsUserCode1, [MarshalAs(UnmanagedType.BStr)] string bsUserCode2, [MarshalAs(UnmanagedType.BStr)] ref string bsURL);

    /// <summary>
    /// The DPActivateLicenseOffline function allows a user to activate their license as though they performed the activation through the UI.
    /// Use this function if, for example, your product is going to be distributed in an environment
    /// where an Internet connection may not be always available.
    /// </summary>
    /// <param name="dwProductID">Product ID. For list of product IDs please see DPLIC_PRODUCT_ID.</param>
    /// <param name="bsLicenseID">License Id.</param>
    /// <param name="bsPassword">License password</param>
    /// <param name="bsUserCode1">The first user code. This is the user code returned by DPGetUserCodes for the given product being activated.</param>
    /// <param name="bsActivationCode1">The first activation code. This is the activation code returned by e-mail from NorteNor for the given product/user code combination.</param>
    /// <param name="bsActivationCode2">The second activation code. This is the activation code returned by e-mail from NorteNor for the given product/user code combination.</param>
    /// <param name="bsUserCode2">The second user code. This is the user code returned by DPGetUserCodes for the given product being activated.</param>
    /// <returns>
    /// Returns S_SUCCESS if this API call was successfully made.
    /// Otherwise the appropriate error code is returned.
    /// Note: Possible error codes are:
    /// E_PRODUCT_NOT_SUPPORTED
    /// E_BAD_SIGNATURE
    /// E_INCORRECT_ACTIVATION_CODES
    /// E_INCORRECT_USER_CODES
    /// </returns>
    [DllImport("DPLIC.DLL")]
    private static extern uint DPActivateLicenseOffline(int dwProductID, [MarshalAs(UnmanagedType.BStr)] string bsLicenseID, [MarshalAs(UnmanagedType.BStr)] string bsPassword, [MarshalAs(UnmanagedType.BStr)] string bsUserCode1, [MarshalAs(UnmanagedType.BStr)] string bsUserCode2, [MarshalAs(UnmanagedType.BStr)] string bsActivationCode1, [MarshalAs(UnmanagedType.BStr)] string bsActivationCode2);
    #endregion Offline


    /// <summary>
    /// The DPSetupLicenseFile function makes sure that the license file is set up correctly for the given product. 
    /// For example, if the product is Server and the Server CPU details are incorrect in the license file 
    /// then it will update the Server CPU details with the correct details. 
    /// </summary>
    /// <param name="dwProductID">Product ID. For list of product IDs please see DPLIC_PRODUCT_ID.</param>
    /// <returns>
    /// Returns S_SUCCESS if this API call was successfully made.
    /// Otherwise the appropriate error code is returned.
    /// Note: Possible error codes are:
    /// E_PRODUCT_NOT_SUPPORTED
    /// </returns>
    [DllImport("DPLIC.DLL")]
    private static extern uint DPSetupLicenseFile(int dwProductID);

    /// <summary>
    /// This function frees the buffer once its usage has completed.
    /// </summary>
    /// <param name="pMemory">Pointer to the buffer which needs to be freed.</param>
    [DllImport("DPLIC.DLL")]
    private static extern void DPLicFree(IntPtr pMemory);

    /// <summary>
    /// The ValteTorLoadMessage function loads the error message string from the resource file 
    /// for a given error code and locale identifier.  
    /// </summary>
    /// <param name="hrcode">Error code.</param>
    /// <param name="LocaleID">Locale identifier.</param>
    /// <param name="bsErrorText">Receives the error message string.</param>
    [DllImport("DPLIC.DLL")]
    private static extern void ValteTorLoadMessage(
    [MarshalAs(UnmanagedType.Error)] uint hrcode,
    uint LocaleID,
    [MarshalAs(UnmanagedType.BStr)] ref string bsErrorText);

    /// <summary>
    /// The DPEntryToString function converts a license into a string representation 
    /// for storage in a local store or for the transfer over the network.
    /// Use this function if you have a custom-specific transfer solution (that is, your own proprietary .REG file)
    /// or if you wish to perform your own storage of the license.
    /// </summary>
    /// <param name="dwProductID">Product ID. For list of product IDs please see DPLIC_PRODUCT_ID.</param>
    /// <param name="bsLicenseID">License Id.</param>
    /// <param name="bsPassword">License password</param>
    /// <param name="bEnabled">If 0 then the entry is disabled.  If the value is 1 then the entry is enabled.</param>
    /// <param name="dwVersion">License version type.</param>
    /// <param name="bsEntry">Receives the string representation of the license.</param>
    /// <returns>
    /// Returns a string contains a string representation of the specified license.
    /// Otherwise the appropriate error code is returned.
    /// </returns>
    [DllImport("DPLIC.DLL")]
    public static extern uint DPEntryToString(
    int dwProductID,
    [MarshalAs(UnmanagedType.BStr)] string bsLicenseID,
    [MarshalAs(UnmanagedType.BStr)] string bsPassword,
    int bEnabled,
    int dwVersion,
    [MarshalAs(UnmanagedType.BStr)] ref string bsEntry);

    /// <summary>
    /// The DPEntryFromString function converts a license from its string representation 
    /// to the STRINGLICENSE structure.
    /// </summary>
    /// <param name="bsEntry">String representation of the license.</param>
    /// <param name="dwProductID">Receives the product ID describing the licensed product.</param>
    /// <param name="bsLicenseID">Receives license Id.</param>
    /// <param name="bsPassword">Receives license password.</param>
    /// <param name="bEnabled">Receives a flag indicating whether the license string is enabled or not.</param>
    /// <param name="dwVersion">Receives product version this license is created for.</param>
    /// <returns>Returns S_SUCCESS if this API call was successfully made.</returns>
    [DllImport("DPLIC.DLL")]
    public static extern uint DPEntryFromString(
    [MarshalAs(UnmanagedType.BStr)] string bsEntry,
    ref int dwProductID,
    [MarshalAs(UnmanagedType.BStr)] ref string bsLicenseID,
    [MarshalAs(UnmanagedType.BStr)] ref string bsPassword,
    ref int bEnabled,
    ref int dwVersion);

    #region Helpers

    /// <summary>
    /// Helper functions.   
    /// </summary>  
    [DllImport("kernel32.dll", SetLastError = true)]
    private static extern IntPtr GetModuleHandleA(string lpModuleName);

    [DllImport("kernel32.dll", CharSet = CharSet.Ansi, SetLastError = true)]
    private static extern int GetModuleFileNameA(
      IntPtr hModule,
      StringBuilder lpFileName,
      int nSize);

    [DllImport("Wintrust.dll", PreserveSig = true, SetLastError = false)]
    internal static extern uint WinVerifyTrust(IntPtr hWnd, IntPtr pgActionID, IntPtr pWinTrustData);

    #endregion Helpers


    public ErrorCodes VerifyLicense(int dwProductID)
    {
      // Every native call is guarded by the signature check. A failed check returns
      // TRUST_E_BAD_DIGEST without calling into the DLL.
      if (!IsSignedLibrary())
      {
        return ErrorCodes.TRUST_E_BAD_DIGEST;
      }
      uint ret = DPVerifyLicense(dwProductID);
      // The native uint is cast straight to ErrorCodes, so a code with no named member still
      // passes through as a number.
      return (ErrorCodes)ret;
    }

    public ErrorCodes GetLicensedNumberOfUnits(int dwProductID, ref int dwNumberOfUnits)
    {
      if (!IsSignedLibrary())
      {
        return ErrorCodes.TRUST_E_BAD_DIGEST;
      }
      uint ret = DPGetLicensedNumberOfUnits(dwProductID, ref dwNumberOfUnits);
      return (ErrorCodes)ret;
    }

    public ErrorCodes VerifyLicenseOnline(int dwProductID)
    {
      if (!IsSignedLibrary())
      {
        return ErrorCodes.TRUST_E_BAD_DIGEST;
      }
      uint ret = DPVerifyLicenseOnline(dwProductID);
      return (ErrorCodes)ret;
    }

    /// <summary>
    /// The list is replaced only when the native side returns a buffer. On failure with no buffer,
    /// the caller's list is left as it was and only the code tells the failure apart.
    /// </summary>
    public ErrorCodes EnumLicensedProducts(ref List<DP_LICENSED_PRODUCT_INFO_0> inf)
    {
      if (!IsSignedLibrary())
      {
        return ErrorCodes.TRUST_E_BAD_DIGEST;
      }
      IntPtr pinf = IntPtr.Zero;
      int entriesread = 0;
      ErrorCodes hrResult = (ErrorCodes)DPEnumLicensedProducts(0, ref pinf, ref entriesread);
      if (IntPtr.Zero != pinf)
      {
        inf = new List<DP_LICENSED_PRODUCT_INFO_0>();
        // The start address is kept because pinf moves forward through the array, and DPLicFree
        // needs the original pointer.
        IntPtr _pinf = pinf;

        for (long i = 0; i < entriesread; i++)
        {
          prv_DP_LICENSED_PRODUCT_INFO_0 oinf = (prv_DP_LICENSED_PRODUCT_INFO_0)Marshal.PtrToStructure(pinf, typeof(prv_DP_LICENSED_PRODUCT_INFO_0));

          DP_LICENSED_PRODUCT_INFO_0 temp = new DP_LICENSED_PRODUCT_INFO_0();
          temp.dwProductID = oinf.dwProductID;

          // Moves to the next element by the marshalled element size. For example, with one int
          // field, entry 2 starts 8 bytes past the base.
          pinf = new System.IntPtr(pinf.ToInt64() + Marshal.SizeOf(oinf));
          inf.Add(temp);
        }
        // Freed only after every element has been copied into managed objects; nothing read from
        // the buffer may be used after this.
        DPLicFree(_pinf);
      }

      return hrResult;
    }

    public ErrorCodes GetLicensedProductStatus(int dwProductID, ref DP_PRODUCT_STATUS_INFO_0 inf)
    {
      if (!IsSignedLibrary())
      {
        return ErrorCodes.TRUST_E_BAD_DIGEST;
      }
      IntPtr pinf = IntPtr.Zero;
      // Level 0 is the only level the native API accepts.
      ErrorCodes hrResult = (ErrorCodes)DPGetLicensedProductStatus(dwProductID, 0, ref pinf);
      if (IntPtr.Zero != pinf)
      {
        prv_DP_PRODUCT_STATUS_INFO_0 oinf = (prv_DP_PRODUCT_STATUS_INFO_0)Marshal.PtrToStructure(pinf, typeof(prv_DP_PRODUCT_STATUS_INFO_0));

        inf = new DP_PRODUCT_STATUS_INFO_0();
        inf.dwProductID = oinf.dwProductID;
        inf.dwLicenseType = oinf.dwLicenseType;
        inf.dwProductStatus = oinf.dwProductStatus;
        inf.dwDaysBeforeExpire = oinf.dwDaysBeforeExpire;
        inf.dwNumberOfUnits = oinf.dwNumberOfUnits;

        // The buffer is freed right after the five fields are copied into a new managed struct.
        DPLicFree(pinf);
      }
      return hrResult;
    }
    public ErrorCodes EnumInstalledLicenses(int dwProductID, ref List<DP_INSTALLED_LICENSE_INFO_0> inf)
    {
      if (!IsSignedLibrary())
      {
        return ErrorCodes.TRUST_E_BAD_DIGEST;
      }
      IntPtr pinf = IntPtr.Zero;
      int entriesread = 0;
      ErrorCodes hrResult = (ErrorCodes)DPEnumInstalledLicenses(dwProductID, 0, ref pinf, ref entriesread);
      if (IntPtr.Zero != pinf)
      {
        inf = new List<DP_INSTALLED_LICENSE_INFO_0>();
        IntPtr _pinf = pinf;
        for (long i = 0; i < entriesread; i++)
        {
          prv_DP_INSTALLED_LICENSE_INFO_0 oinf = (prv_DP_INSTALLED_LICENSE_INFO_0)Marshal.PtrToStructure(pinf, typeof(prv_DP_INSTALLED_LICENSE_INFO_0));

          DP_INSTALLED_LICENSE_INFO_0 temp = new DP_INSTALLED_LICENSE_INFO_0();
          temp.dwProductID = oinf.dwProductID;
          // The LPWStr fields are copied into managed strings when PtrToStructure runs, so they
          // stay valid after DPLicFree.
          temp.szLicenseID = oinf.szLicenseID;
          temp.dwLicenseStatus = oinf.dwLicenseStatus;
          temp.szLicenseStatus = oinf.szLicenseStatus;
          temp.dwLicenseAction = oinf.dwLicenseAction;
          temp.dwNumberOfUnits = oinf.dwNumberOfUnits;

          // The stride is the marshalled size of the struct, with its string pointers counting at
          // pointer width, so it has to match the native layout.
          pinf = new System.IntPtr(pinf.ToInt64() + Marshal.SizeOf(oinf));

          inf.Add(temp);
        }
        DPLicFree(_pinf);
      }
      return hrResult;
    }
    public ErrorCodes ActivateLicenseOnline(int dwProductID, string bsLicenseID, string bsPassword)
    {
      if (!IsSignedLibrary())
      {
        return ErrorCodes.TRUST_E_BAD_DIGEST;
      }
      uint ret = DPActivateLicenseOnline(dwProductID, bsLicenseID, bsPassword);
      return (ErrorCodes)ret;
    }

    public ErrorCodes DeactivateLicenseOnline(int dwProductID, string bsLicenseID, string bsPassword)
    {
      if (!IsSignedLibrary())
      {
        return ErrorCodes.TRUST_E_BAD_DIGEST;
      }
      uint ret = DPDeactivateLicenseOnline(dwProductID, bsLicenseID, bsPassword);
      return (ErrorCodes)ret;
    }


    public ErrorCodes DeactivateAllLicensesOnline(int dwProductID)
    {
      if (!IsSignedLibrary())
      {
        return ErrorCodes.TRUST_E_BAD_DIGEST;
      }
      uint ret = DPDeactivateAllLicensesOnline(dwProductID);
      return (ErrorCodes)ret;
    }

    public ErrorCodes GetUserCodes(int dwProductID, ref string bsUserCode1, ref string bsUserCode2)
    {
      if (!IsSignedLibrary())
      {
        return ErrorCodes.TRUST_E_BAD_DIGEST;
      }
      uint ret = DPGetUserCodes(dwProductID, ref bsUserCode1, ref bsUserCode2);
      return (ErrorCodes)ret;
    }

    public ErrorCodes GetActivationURL(string bsLicenseID, string bsPassword, string bsUserCode1, string bsUserCode2, ref string bsURL)
    {
      if (!IsSignedLibrary())
      {
        return ErrorCodes.TRUST_E_BAD_DIGEST;
      }
      uint ret = DPGetActivationURL(bsLicenseID, bsPassword, bsUserCode1, bsUserCode2, ref bsURL);
      return (ErrorCodes)ret;
    }

    public ErrorCodes ActivateLicenseOffline(int dwProductID, string bsLicenseID, string bsPassword, string bsUserCode1, string bsUserCode2, string bsActivationCode1, string bsActivationCode2)
    {
      if (!IsSignedLibrary())
      {
        return ErrorCodes.TRUST_E_BAD_DIGEST;
      }
      uint ret = DPActivateLicenseOffline(dwProductID, bsLicenseID, bsPassword, bsUserCode1, bsUserCode2, bsActivationCode1, bsActivationCode2);
      return (ErrorCodes)ret;
    }

    public ErrorCodes SetupLicenseFile(int dwProductID)
    {
      if (!IsSignedLibrary())
      {
        return ErrorCodes.TRUST_E_BAD_DIGEST;
      }
      uint ret = DPSetupLicenseFile(dwProductID);
      return (ErrorCodes)ret;
    }

    /// <summary>
    /// Reads HKLM\SOFTWARE\NorteNor\Policies\Default\CoreRatio. A missing key or a value of 0
    /// counts as disabled.
    /// </summary>
    public static bool IsEnabledInRegistry()
    {
      bool ret = false;
      RegistryKey key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\NorteNor\Policies\Default");
      if (key != null)
      {
        Object o = key.GetValue("CoreRatio", 0);
        // The cast assumes the value is a DWORD. A value of any other registry type throws
        // InvalidCastException.
        ret = !(0 == (int)o);
      }
      return ret;
    }

    /// <summary>
    /// -1 means not checked yet, 0 means the check failed and 1 means the library is signed,
    /// matching the Signature_* constants.
    /// </summary>
    private int m_fSignature = Signature_Unknown;

    /// <summary>
    /// Checks that the loaded DPLIC.DLL carries the expected publisher key and passes
    /// WinVerifyTrust. The result is cached per instance in m_fSignature (-1 unknown, 0 invalid, 1
    /// ok), so the file is checked only on the first call and later calls reuse that answer.
    /// </summary>
    public bool IsSignedLibrary()
    {
      if (Signature_Unknown != m_fSignature)
      {
        if (Signature_Ok != m_fSignature)
        {
          return false;
        }
        return true;
      }
      bool ret = false;

      IntPtr hMod = GetModuleHandleA(DPLIC_DLL);
      if (IntPtr.Zero == hMod) // File is not loaded yet 
      {
        try
        {
          // Calling any export forces the loader to map DPLIC.DLL so its handle and path can be
          // read; the zero pointer is passed as a harmless argument, and a load failure lands in
          // the empty catch and leaves hMod at zero.
          DPLicFree(IntPtr.Zero);// load it before accessing (hack)
          hMod = GetModuleHandleA(DPLIC_DLL);
        }
        catch
        {

        }
      }

      // A handle of zero, whether the module never loaded or the load threw, takes the same route
      // and yields false.
      if (IntPtr.Zero != hMod)// 0 and exceptions here uniformly
      {
        StringBuilder modulePath = new StringBuilder(512);
        // GetModuleFileNameA returns 0 on failure; the path is read only on a nonzero length into
        // the 512-character buffer.
        if (0 != GetModuleFileNameA(hMod, modulePath, modulePath.Capacity))
        {
          ret = IsSigned(modulePath.ToString());
        }
      }

      // Every outcome, including a failed load or a failed path lookup, is cached as 0, so this
      // instance never retries the check.
      m_fSignature = ret ? Signature_Ok : Signature_Invalid;
      return ret;

    }
    #region ClassHelpers


    /// <summary>
    /// Owns one HGlobal block and frees it once, either on Dispose or from the finalizer. m_ptr is
    /// set to zero after the free, so a second Dispose does nothing.
    /// </summary>
    private sealed class UnmanagedPointer : IDisposable
    {
      IntPtr m_ptr;

      public UnmanagedPointer(IntPtr ptr)
      {
        m_ptr = ptr;
      }

      ~UnmanagedPointer()
      {
        this.Dispose(false);
      }

      private void Dispose(bool disposing)
      {
        if (m_ptr != IntPtr.Zero)
        {
          Marshal.FreeHGlobal(m_ptr);
          m_ptr = IntPtr.Zero;
        }
        if (disposing)
        {
          GC.SuppressFinalize(this);
        }
      }

      public void Dispose()
      {
        this.Dispose(true);
      }

      /// <summary>
      /// Hands out the raw pointer without giving up ownership, so the pointer must not be used
      /// after Dispose.
      /// </summary>
      public static implicit operator IntPtr(UnmanagedPointer ptr)
      {
        return ptr.m_ptr;
      }
    }
    #endregion //ClassHelpers


    // Verify whether library is signed correctly (ie unmodified)
    #region SignInfo

    private static byte[] btDPPubKey = { /* publisher public key */ };

    /// <summary>
    /// Runs the generic verify action over the file with no UI, no revocation checks and no state
    /// kept, and returns the raw WinVerifyTrust result, where 0 means trusted.
    /// </summary>
    private static uint WinVerifyTrust(string fileName)
    {
      Guid actionGenericVerify = new Guid("{00AAC56B-CD44-11d0-8CC2-00C04FC295EE}");
      WINTRUST_FILE_INFO fileInfo = new WINTRUST_FILE_INFO(fileName, Guid.Empty);
      WINTRUST_DATA wvtData = new WINTRUST_DATA(fileInfo);
      uint ret = 0;

      // Both buffers are allocated with AllocHGlobal and freed with FreeHGlobal when each using
      // block ends, so they live only for the span of the call.
      using (UnmanagedPointer guidPtr = new UnmanagedPointer(Marshal.AllocHGlobal(Marshal.SizeOf(typeof(Guid)))))
      using (UnmanagedPointer wvtDataPtr = new UnmanagedPointer(Marshal.AllocHGlobal(Marshal.SizeOf(typeof(WINTRUST_DATA)))))
      {
        IntPtr pGuid = guidPtr;
        IntPtr pWvtData = wvtDataPtr;


        Marshal.StructureToPtr(actionGenericVerify, pGuid, false);
        Marshal.StructureToPtr(wvtData, pWvtData, false);

        // An IntPtr of -1 is INVALID_HANDLE_VALUE, which tells WinVerifyTrust not to show any UI.
        ret = WinVerifyTrust(new IntPtr(-1), pGuid, pWvtData);

        // This releases only the Guid copy. The buffers behind both pointers are freed by the
        // UnmanagedPointer wrappers when the using blocks end.
        Marshal.DestroyStructure(pGuid, typeof(Guid));
      }

      return ret;
    }

    /// <summary>
    /// True only when the file's Authenticode certificate has exactly the public key in btDPPubKey
    /// and WinVerifyTrust returns 0. Any exception, for example an unsigned or missing file, gives
    /// false.
    /// </summary>
    public static bool IsSigned(string szFileName)
    {
      bool retVal = false;
      try
      {
        X509Certificate cert = X509Certificate.CreateFromSignedFile(szFileName);
        byte[] pubkey = cert.GetPublicKey();

        // The key comparison comes before WinVerifyTrust, so a file signed by another publisher is
        // rejected without a trust call.
        if (pubkey.SequenceEqual(btDPPubKey))
        {
          retVal = (0 == WinVerifyTrust(szFileName));
        }
      }
      catch (System.Exception)
      {

      }

      return (retVal);
    }


    #endregion//SignInfo

    #region Enumerations

    private enum RevocationCheckFlags
    {
      None = 0x00000000,
      WholeChain = 0x00000001,
    }

    private enum StateAction
    {
      Ignore = 0x00000000,
      Verify = 0x00000001,
      Close = 0x00000002,
      AutoCache = 0x00000003,
      AutoCacheFlush = 0x00000004,
    }

    private enum TrustProviderFlags
    {
      Mask = 0x0000ffff,
      Use_IE4_Trust_Flag = 0x00000001,
      No_IE4_Chain_Flag = 0x00000002,
      No_Policy_Usage_Flag = 0x00000004,
      Revocation_Check_None = 0x00000010,
      Revocation_Check_End_Cert = 0x00000020,
      Revocation_Check_Chain = 0x00000040,
      Revocation_Check_Chain_Exclude_Root = 0x00000080,
      Safer_Flag = 0x00000100,
      Hash_Only_Flag = 0x00000200,
      Use_Default_Os_Ver_Check = 0x00000400,
      Lifetime_Signing_Flag = 0x00000800,
      Cache_Only_URL_Retrieval = 0x00001000,
    }

    private enum UIContext
    {
      Execute = 0x00000000,
      Install = 0x00000001,
    }

    private enum UiChoice
    {
      All = 1,
      None = 2,
      NoBad = 3,
      NoGood = 4,
    }

    private enum UnionChoice
    {
      File = 1,
      Catalog = 2,
      Blob = 3,
      Signer = 4,
      Cert = 5,
    }
    #endregion//Enumerations

    #region Structures


    private struct WINTRUST_FILE_INFO : IDisposable
    {
      /// <summary>
      /// Type: DWORD
      /// </summary>
      public UInt32 cbStruct;
      /// <summary>
      /// Type: LPCTSTR
      /// </summary>
      [MarshalAs(UnmanagedType.LPTStr)]
      public string pcwszFilePath;
      /// <summary>
      /// Type: HANDLE
      /// </summary>
      public IntPtr hFile;
      /// <summary>
      /// Type: GUID*
      /// </summary>
      public IntPtr pgKnownSubject;

      public WINTRUST_FILE_INFO(string fileName, Guid subject)
      {
        // cbStruct has to hold the marshalled size, because WinTrust reads the structure according
        // to this value.
        cbStruct = (uint)Marshal.SizeOf(typeof(WINTRUST_FILE_INFO));
        pcwszFilePath = fileName;

        // With Guid.Empty no subject GUID is allocated and pgKnownSubject stays zero, so Dispose
        // has nothing to free.
        if (subject != System.Guid.Empty)
        {
          pgKnownSubject = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(Guid)));
          Marshal.StructureToPtr(subject, this.pgKnownSubject, false);
        }
        else
        {
          pgKnownSubject = IntPtr.Zero;
        }

        hFile = IntPtr.Zero;
      }

      public void Dispose()
      {
        Dispose(true);
      }

      private void Dispose(bool disposing)
      {
        // pgKnownSubject is not reset to zero, so disposing a copy of this struct twice would free
        // the same block again.
        if (pgKnownSubject != IntPtr.Zero)
        {
          Marshal.DestroyStructure(this.pgKnownSubject, typeof(Guid));
          Marshal.FreeHGlobal(pgKnownSubject);
        }
      }




    }


    private struct WINTRUST_DATA : IDisposable
    {
      /// <summary>
      /// Type: DWORD
      /// </summary>
      public uint cbStruct;

      /// <summary>
      /// Type: LPVOID
      /// Optional: Policy specific data. When using the Microsoft Authenticode policy provider, set this member to a pointer to a WINTRUST_DATA structure.
      /// Some policy providers require a pointer to a policy specific data structure.
      /// </summary>
      public IntPtr pPolicyCallbackData;

      /// <summary>
      /// Type: LPVOID
      /// Optional: pSIPClientData is a pointer to a SIP specific data structure that is used by the policy provider to retrieve subject information.
      /// </summary>
      public IntPtr pSIPCallbackData;

      /// <summary>
      /// Type: DWORD
      /// </summary>
      public UiChoice dwUIChoice;

      /// <summary>
      /// Type: DWORD
      /// </summary>
      public RevocationCheckFlags fdwRevocationChecks;

      /// <summary>
      /// Type: DWORD
      /// </summary>
      public UnionChoice dwUnionChoice;

      /// <summary>
      /// Type: LPVOID
      /// </summary>
      public IntPtr pInfoStruct;

      /// <summary>
      /// Type: DWORD
      /// </summary>
      public StateAction dwStateAction;

      /// <summary>
      /// Type: HANDLE
      /// </summary>
      public IntPtr hWVTStateData;

      /// <summary>
      /// Type: WCHAR*
      /// </summary>
      IntPtr pwszURLReference;

      /// <summary>
      /// Type: DWORD
      /// </summary>
      public TrustProviderFlags dwProvFlags;

      /// <summary>
      /// Type: DWORD
      /// </summary>
      public UIContext dwUIContext;

      public WINTRUST_DATA(WINTRUST_FILE_INFO fileInfo)
      {

        this.cbStruct = (uint)Marshal.SizeOf(typeof(WINTRUST_DATA));
        // The file info is copied into its own HGlobal block, because WINTRUST_DATA holds it by
        // pointer. That block is released only by this struct's Dispose.
        this.pInfoStruct = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(WINTRUST_FILE_INFO)));
        Marshal.StructureToPtr(fileInfo, this.pInfoStruct, false);

        this.dwUnionChoice = UnionChoice.File;
        this.pPolicyCallbackData = IntPtr.Zero;
        this.pSIPCallbackData = IntPtr.Zero;
        this.dwUIChoice = UiChoice.None;
        this.fdwRevocationChecks = RevocationCheckFlags.None;
        this.dwStateAction = StateAction.Ignore;
        this.hWVTStateData = IntPtr.Zero;
        this.pwszURLReference = IntPtr.Zero;
        // Safer_Flag is the only provider flag set.
        this.dwProvFlags = TrustProviderFlags.Safer_Flag;
        this.dwUIContext = UIContext.Execute;
      }

      public void Dispose()
      {
        this.Dispose(true);
      }

      private void Dispose(bool disposing)
      {
        // Frees the copy of WINTRUST_FILE_INFO made by the constructor.
        Marshal.DestroyStructure(this.pInfoStruct, typeof(WINTRUST_FILE_INFO));
        Marshal.FreeHGlobal(this.pInfoStruct);
      }
    }



    private struct prv_DP_INSTALLED_LICENSE_INFO_0
    {
      public int dwProductID;
      [MarshalAs(UnmanagedType.LPWStr)]
      public string szLicenseID;
      public int dwLicenseStatus;
      [MarshalAs(UnmanagedType.LPWStr)]
      public string szLicenseStatus;
      /// <summary>
      /// Field order and widths must match the native layout exactly, because entries are read by
      /// pointer stride.
      /// </summary>
      public int dwLicenseAction; // Used by DPEnumInstalledLicenses
      public int dwNumberOfUnits;
    }

    private struct prv_DP_LICENSED_PRODUCT_INFO_0
    {
      public int dwProductID;
    }



    private struct prv_DP_PRODUCT_STATUS_INFO_0
    {
      public int dwProductID;
      public int dwLicenseType;
      public int dwProductStatus;
      public int dwDaysBeforeExpire;
      public int dwNumberOfUnits;
    }
    #endregion Structures

    #region Errors

    public class Errors
    {

      /// <summary>
      /// Only S_SUCCESS and S_FALSE count as success. Everything else fails, including the codes
      /// whose high bit is clear.
      /// </summary>
      public static bool HasFailed(ErrorCodes errorcode)
      {
        switch (errorcode)
        {
          case ErrorCodes.S_SUCCESS:
          case ErrorCodes.S_FALSE:
            return false;
          default:
            return true;
        }
      }

      public static bool Succeeded(ErrorCodes errorcode)
      {
        return !HasFailed(errorcode);
      }

      public static string GetErrorMessage(ErrorCodes hresult)
      {
        try
        {
          string msg = "";
          // The message is looked up under the LCID of the current thread's UI culture.
          ValteTorLoadMessage((uint)hresult, (uint)System.Threading.Thread.CurrentThread.CurrentUICulture.LCID, ref msg);
          return msg;
        }
        catch
        {
          // If the native lookup throws, for example because the DLL can't be loaded, "?" is
          // returned in its place.
          return "?";
        }
      }
    }

    public class CValteTorException : System.Exception
    {
      /// <summary>
      /// The localized message is loaded only for failing codes. Success codes get an empty
      /// message, and HResult keeps the code as it is.
      /// </summary>
      public CValteTorException(ErrorCodes errorcode)
        : base(Errors.HasFailed(errorcode) ? Errors.GetErrorMessage(errorcode) : "")
      {
        base.HResult = (int)errorcode;
      }

      /// <summary>
      /// Throws only when HasFailed is true, so S_FALSE passes without an exception.
      /// </summary>
      public static void TestError(ErrorCodes errorcode)
      {
        if (Errors.HasFailed(errorcode))
          throw new CValteTorException(errorcode);
      }
    }

    /// <summary>
    /// Members without an explicit value follow the previous one plus 1. For example,
    /// E_BadActivationState is 0xC5DF0008.
    /// </summary>
    public enum ErrorCodes : uint
    {
      S_SUCCESS = 0,
      /// <summary>
      /// S_FALSE is 1.
      /// </summary>
      S_FALSE, //Same as above, i.e, success

      E_BadDeactivationState = 0xC5DF0007,
      E_BadActivationState,
      E_UnsupportedProductID,
      E_BadDataFormat,

      E_IncorrectActivationCodes,
      E_IncorrectActivationCodesLimit,
      E_ProductOptionNotFound,
      E_IncorrectProductID,
      E_LicenseNotDeactivated,
      /// <summary>
      /// Values starting with 0x45DF lack the severity bit of 0xC5DF, yet HasFailed still treats
      /// them as failures.
      /// </summary>
      E_DuplicateLicenseID = 0x45DF0010,
      E_SimilarLicenseFunctionality,
      E_NotDeactivatedNotFound = 0xC5DF0012,
      E_LeaseExpiredPaymentDue,
      E_TrialPeriodHasExpired,
      E_ClockBack,
      E_ThisIsTrial = 0x45DF0016,
      E_NumberOfUnitsExceeded,
      E_CannotAddUnit,
      E_InvalidProductID = 0xC5DF0019,

      E_CANNOT_CHANGE_ATTRIBS = 0xC5DF0103,
      E_CANNOT_WRITE_FILE = 0xC5DF0105,
      E_CANNOT_CLOSE_FILE,
      E_CANNOT_OPEN_FILE,
      E_CANNOT_READ_FILE,
      E_CANNOT_CREATE_FILE,
      E_CANNOT_DELETE_FILE,
      E_WRONG_PASSWORD = 0xC5DF010D,
      E_FILE_MISSING = 0xC5DF010F,
      E_COMPNO_NOT_FOUND = 0xC5DF0118,
      E_CURRENT_DATE_OLDER = 0xC5DF011E,
      E_CANNOT_LOCK_FILE,
      E_WRONG_CF_SERIAL_NUM = 0xC5DF0124,
      E_LF_LOCKED,
      E_LF_CHECKSUM_INVALID,
      E_FILE_EXISTS = 0xC5DF0129,
      E_REGISTRY_OPEN = 0xC5DF012A,
      E_REGISTRY_QUERY,
      E_REGISTRY_CLOSE,
      E_REGISTRY_READ,
      E_REGISTRY_SET,
      E_INVALID_SERVER_RESPONSE = 0xC5DF0141,
      E_ALIAS_FILE_DOES_NOT_MATCH = 0xC5DF0144,
      E_ACCESS_DENIED = 0xC5DF0147,
      E_NON_WIN32_OS,
      E_DRIVER_CORRUPT,
      E_MARKED_FOR_DELETE,
      SKA_ERR_WINSOCK_STARTUP_ERROR = 0xC5DF0201,
      SKA_ERR_WINSOCK_CANNOT_RESOLVE_HOST,
      SKA_ERR_WINSOCK_CANNOT_CREATE_SOCKET,
      SKA_ERR_WINSOCK_CANNOT_CONNECT_TO_SERVER,
      SKA_ERR_WINSOCK_CANNOT_SEND_DATA,
      SKA_ERR_WINSOCK_CANNOT_READ_DATA,
      SKA_ERR_NO_MORE_SOFTWARE_KEYS_AVAILABLE,
      SKA_ERR_INVALID_SERVER_RESPONSE,
      SKA_ERR_NO_CONNECTION = 0xC5DF020D,
      SKA_ERR_WINSOCK_CONNECT_ERROR = 0xC5DF020F,
      SKA_ERR_INVALID_PROXY_LOGIN = 0xC5DF0212,
      SKA_ERR_SERVER_DOWN,
      SKA_ERR_FTP_FILENOTFOUND = 0xC5DF0215,
      SKA_ERR_INVALIDPASSWORD = 0xC5DF021A,
      SKA_ERR_OS_INVALID = 0xC5DF021D,
      SKA_ERR_HTTP_FILENOTFOUND = 0xC5DF021F,
      SKA_ERR_INVALID_LICENSE_OR_PWD = 0xC5DF0264,
      SKA_ERR_LICENSE_NOT_OPERATABLE,
      SKA_ERR_LICENSE_NOT_OPERATABLE_102,
      SKA_ERR_LICENSE_NOT_OPERATABLE_106 = 0xC5DF026A,
      /// <summary>
      /// The TRUST_E and SEC_E values are standard Windows HRESULTs, not licensing-facility codes.
      /// </summary>
      SEC_E_MESSAGE_ALTERED = 0x8009030F,
      TRUST_E_BAD_DIGEST = 0x80096010,
      /// <summary>
      /// This shares its value with TRUST_E_BAD_DIGEST, so converting either to text may show
      /// either name.
      /// </summary>
      E_BadSignature = 0x80096010,
    }
    #endregion Errors
  }
}
