/*
 * Wraps a Microsoft.Win32 registry key so callers can open subkeys and read values; the internal
 * constructor opens a root hive from a numeric handle, and each opened subkey is wrapped through
 * the private constructor.
 */
namespace OpenNETCF.Win32
{
	/// <summary>
	/// A registry key, read through the platform's Microsoft.Win32 registry
	/// </summary>

	public sealed class RegistryKey
	{
		private Microsoft.Win32.RegistryKey key;

		internal RegistryKey(uint handle, string name, bool writable, bool isRoot)
		{
			key = Microsoft.Win32.RegistryKey.OpenBaseKey((Microsoft.Win32.RegistryHive)handle, Microsoft.Win32.RegistryView.Default);
		}

		private RegistryKey(Microsoft.Win32.RegistryKey key)
		{
			this.key = key;
		}

		public RegistryKey OpenSubKey(string name)
		{
			// A leading backslash is trimmed, so "\imvfile\Shell" opens "imvfile\Shell"; a missing
			// subkey returns null rather than a wrapper.
			Microsoft.Win32.RegistryKey subKey = key.OpenSubKey(name.TrimStart('\\'));
			return subKey == null ? null : new RegistryKey(subKey);
		}

		public object GetValue(string name)
		{
			return key.GetValue(name);
		}
	}
}
