/*
 * Checks through reflection that a default-less install key yields an empty install path.
 */
using Microsoft.Win32;
using Xunit;

public class U8EnvironmentTests
{
	[Fact]
	public void InstallPathIsEmptyWhenTheInstallKeyHasNoDefaultValue()
	{
		System.Type environment = typeof(UFIDA.U8.Pub.UFServerMgr.MainForm).Assembly.GetType("UFIDA.U8.Pub.UFServerMgr.Utility.U8Environment");
		string key = (string)environment.GetMethod("GetU8RegistryBasePath").Invoke(null, null) + @"Install\CurrentInstPath";
		// Creates the key with no default value and deletes it afterwards.
		Registry.LocalMachine.CreateSubKey(key).Close();
		try
		{
			Assert.Equal("", environment.GetMethod("GetU8InstallPath").Invoke(null, null));
		}
		finally
		{
			Registry.LocalMachine.DeleteSubKeyTree(key);
		}
	}
}
