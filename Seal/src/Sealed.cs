using System;

namespace Sealed
{
	/// <summary>
	/// Run types of a licence, lowest first: the callers compare them with &lt;.
	/// </summary>
	public enum ELicenseRunType
	{
		None,
		Trial,
		TRY_2,
		Registered,
		ERUN_SYSTEM
	}

	public enum ELicenseType
	{
		Unregistered,
		Registered
	}

	/// <summary>
	/// What the inspector found; a refused licence is run type None and still enabled (the trial).
	/// </summary>
	public class LicenseInfo
	{
		public ELicenseRunType RunType { get; set; } = ELicenseRunType.None;
		public bool Enabled { get; set; } = false;
	}

	public class SealedEventArgs : EventArgs
	{
		public LicenseInfo Info { get; private set; }
		public SealedEventArgs(LicenseInfo info)
		{
			Info = info;
		}
	}

	/// <summary>
	/// Licence inspector: asks the licence server for the product on this machine.
	/// </summary>
	public class Sealed
	{
		public enum ELicenseCondition
		{
			Unchecked,
			Refused,
			Authorized
		}

		public string Product { get; private set; }

		public Sealed(string product)
		{
			Product = product;
		}

		public ELicenseCondition Check(ref LicenseInfo info)
		{
			if (info == null)
			{
				info = new LicenseInfo();
			}
			bool authorized = LicenseServer.Authorize(Product, Environment.MachineName);
			info.RunType = authorized ? ELicenseRunType.Registered : ELicenseRunType.None;
			info.Enabled = true;
			return authorized ? ELicenseCondition.Authorized : ELicenseCondition.Refused;
		}
	}
}
