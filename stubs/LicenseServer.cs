// Stand-in for the maker's licence server, which cannot be reached from this machine.
// It refuses every request, so the add-in always runs as the unlicensed trial.
namespace Sealed
{
	internal static class LicenseServer
	{
		/// <summary>
		/// Asks the server for the licence of a product on a machine; the stand-in always refuses.
		/// </summary>
		public static bool Authorize(string product, string machine)
		{
			return false;
		}
	}
}
