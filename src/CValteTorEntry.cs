/*
 * Holds a product ID, license ID, password, enabled flag and version, and converts them to and
 * from one string through CValteTor.DPEntryToString and DPEntryFromString. Each conversion's
 * result code is cast to CValteTor.ErrorCodes and passed to CValteTorException.TestError.
 */
using System;


namespace ValteTor
{
	// Summary:
	//     Stores information related to a DRATEREX license.
	public class CValteTorEntry
	{
		protected Int32 m_dwProductID;

		protected string m_strLicenseID;

		protected string m_strPassword;

		protected Int32 m_dwEnabled;

		protected Int32 m_dwVersion;

		public Int32 ProductID
		{
			get
			{
				return m_dwProductID;
			}
			set
			{
				m_dwProductID = value;
			}
		}

		public string LicenseID
		{
			get
			{
				return m_strLicenseID;
			}
			set
			{
				m_strLicenseID = value;
			}
		}

		public string Password
		{
			get
			{
				return m_strPassword;
			}
			set
			{
				m_strPassword = value;
			}
		}

		public bool Enabled
		{
			get
			{
				// Any nonzero stored value reads as true; the setter below stores only 1 or 0.
				return m_dwEnabled != 0;
			}
			set
			{
				m_dwEnabled = (value ? 1 : 0);
			}
		}

		public Int32 Version
		{
			get
			{
				// This has no setter; outside the constructor, only the Serialized setter changes
				// the version.
				return m_dwVersion;
			}
		}

		//
		// Summary:
		//     Creates a new instance of the ValteTor.CValteTorEntry class.
		public CValteTorEntry()
		   : base()
		{
			m_dwVersion = 0;
		}

		public string Serialized
		{
			get
			{
				string strSerialized = "";
				// The enabled flag is passed as its raw integer, not as the Enabled bool.
				CValteTor.ErrorCodes iError = (CValteTor.ErrorCodes)CValteTor.DPEntryToString(m_dwProductID, m_strLicenseID, m_strPassword, m_dwEnabled, m_dwVersion, ref strSerialized);
				CValteTor.CValteTorException.TestError(iError);
				return strSerialized;
			}
			set
			{
				CValteTor.ErrorCodes iError = (CValteTor.ErrorCodes)CValteTor.DPEntryFromString(value, ref m_dwProductID, ref m_strLicenseID, ref m_strPassword, ref m_dwEnabled, ref m_dwVersion);
				CValteTor.CValteTorException.TestError(iError);
			}
		}
	}
}
