namespace OpenNETCF.Win32
{
	/// <summary>
	/// The set of base keys that can be used to support registry calls
	/// </summary>

	public sealed class Registry
	{
		/// <summary>
		/// Predefined root keys, built once per process, each pairing the standard root handle
		/// value with its path.
		/// </summary>
		static public readonly RegistryKey LocalMachine = new RegistryKey(0x80000002, "\\HKEY_LOCAL_MACHINE", true, true);
		static public readonly RegistryKey CurrentUser = new RegistryKey(0x80000001, "\\HKEY_CURRENT_USER", true, true);
		static public readonly RegistryKey ClassesRoot = new RegistryKey(0x80000000, "\\HKEY_CLASSES_ROOT", true, true);
		static public readonly RegistryKey Users = new RegistryKey(0x80000003, "\\HKEY_USERS", true, true);

		public Registry()
		{
		}
	}
}
