/*
 * Picks one of three deployment environments and resolves values for it. The current environment
 * comes from a stored id string. CurrentId loads that id once through SbsEnvironmentId and caches
 * it. CurrentEnvironment maps the id back to the enum, and each Current* property looks up its own
 * table with that enum. Setting CurrentEnvironment goes the other way and writes the matching id
 * through the private CurrentId setter.
 */
using UnityEngine;
using System.Collections.Generic;

public static class SbsEnvironment
{
	public enum Environment
	{
		CI,
		STAGING,
		PRODUCTION
	}

	/// <summary>
	/// Each id pairs with one enum value in both mapEnvToId and mapIdToEnv; the two maps must stay
	/// inverse, or setting and then reading CurrentEnvironment would not round-trip.
	/// </summary>
	public const string ID_CI = "hdmc8i8dfnaei49vwwf54xa9";
	public const string ID_STAGING = "bi6zjf9wijfimzzy0k0xtpkq";
	public const string ID_PRODUCTION = "5zo52iu5ftfhfkb77pzb8ihu";

	public const string TRACKING_HOST = "t.tracking.example/sca/w";

	/// <summary>
	/// One Base64 key string per environment, read only through CurrentConfigPublicKey.
	/// </summary>
	private const string PUBLIC_KEY_CI = "MIIBIjANBgkqhkiG9w0BAQEFAAOCAQ8AMIIBCgKCAQEAylx7ueaa9NGu3oXL62gGAtJa4mDcmkNxerTYSsF9bq877LBuoXyYuye6OGISqckF+zHWaHoeZsXJzdSSpU7RQ6FF70vpyNvEqePqUMzoW66czkdG1RcstgOAMhN2I6yHsCnbGy13c3yqSWv+5fly1FbAhLWY/zkGQaNRVbAXxZEmrL5kkM/n2ab8E0wRMjhDbpl4sUsbqXnxzY6t1+jumNMVhWVHm2jkcx0Kbm29GeSfn7P/3iEZz8Qof8JJNEhYaFwzpYuRRXWL4LVOjqGOtus+FAFG4HdN4ylRVfLXCGT5kW7khm705SUMc2moMv6QY7pOY9Eel9YsXPB6tgjGpQIDAQAB";
	private const string PUBLIC_KEY_STAGING = "MIIBIjANBgkqhkiG9w0BAQEFAAOCAQ8AMIIBCgKCAQEAtSBi4rMk/2xA2FQxsRtSFJ7iEz0iPpsVEL8aE4e736T1edGWa4QUht/YDnVdf8qiMpIqyFDqY8hxHhp1YrPj53pE6/xZpmyutLlZLbJFAa6Wujoct5cn2UvTTnhQJiwgoWrRVn/SM8h/Zbgcy1n4bNY12N7TG1i2nhW9wUkpv9BwsAPnB3M4r2DqHBu9hxqghDBb2Fqh5uNpCAt+H/A08gQzO//vl1/PpBqjU9uCu7GmOt17LljoVad17QVaofJ0F1mVCdeu7pRDGUHawQZiR8x9TsB5XZNuElASOL+9IRqZPAj2hr0N4UMb0sgQ0j9sKFSm80WgJ1+b7jcchP1QrQIDAQAB";
	private const string PUBLIC_KEY_PRODUCTION = "MIIBIjANBgkqhkiG9w0BAQEFAAOCAQ8AMIIBCgKCAQEAovGmgXqh36PeBYcjz6zl0avWMjHU7ohQWxfzfKbbnM7qBzPIprSmrwHfqPbNJFZC39kpIlhAFFuvtS8M3WWbAwtfGi0kQTyLJIV/riVzuABDbRJVWILgQO9qZ/PVdDp67mwG3oewIbItZNqTlXTCWtzWAWKPO8MfsT6b+7rcvKC8f8wyNNPFFDHty7BFZfYa7f96hdYPaIXwyBKtKTCMrIPtjFWMHLR+AGVt7gEA76CSdLw9P8mfG9TubNh7r9Iov8wHYm7bdamzU0PodfwlJexm4WUbnzgUYnQdSm+/wuLsrp9Vuo0atKhrdzyB910/f4CUQK0s29DygmdQJsHuFQIDAQAB";

	#region Mapping environment to IOS Bundle Identifier
	/// <summary>
	/// All four tables have an entry for each of the three enum values, so the Current* lookups
	/// succeed whenever CurrentEnvironment itself resolves.
	/// </summary>
	private static readonly Dictionary<Environment, string> mapEnvToBundleIdentifer = new Dictionary<Environment, string>
	{
		{ Environment.CI, "net.example.switchcraft.ci" },
		{ Environment.STAGING, "net.example.switchcraft.staging" },
		{ Environment.PRODUCTION, "net.example.switchcraft" }
	};
	#endregion

	#region Mapping environment to Public Key
	private static Dictionary<Environment, string> mapEnvToConfigPublicKey = new Dictionary<Environment, string>
	{
		{ Environment.CI, PUBLIC_KEY_CI },
		{ Environment.STAGING, PUBLIC_KEY_STAGING },
		{ Environment.PRODUCTION, PUBLIC_KEY_PRODUCTION }
	};
	#endregion

	#region Mapping environment to Facebook Application ID
	private static readonly Dictionary<Environment, string> mapEnvToFacebookId = new Dictionary<Environment, string>
	{
		{ Environment.CI, "YOUR_FACEBOOK_APP_ID_CI" },
		{ Environment.STAGING, "YOUR_FACEBOOK_APP_ID_STAGING" },
		{ Environment.PRODUCTION, "YOUR_FACEBOOK_APP_ID_PRODUCTION" }
	};
	#endregion

	#region Mapping environment to Unique ID
	private static readonly Dictionary<Environment, string> mapEnvToId = new Dictionary<Environment, string>
	{
		{ Environment.CI, ID_CI },
		{ Environment.STAGING, ID_STAGING },
		{ Environment.PRODUCTION, ID_PRODUCTION }
	};

	/// <summary>
	/// With ordinal comparison the stored id must match exactly, including case and any surrounding
	/// whitespace; an id missing from this table makes CurrentEnvironment throw
	/// KeyNotFoundException.
	/// </summary>
	private static readonly Dictionary<string, Environment> mapIdToEnv = new Dictionary<string, Environment>(System.StringComparer.Ordinal)
	{
		{ ID_CI, Environment.CI },
		{ ID_STAGING, Environment.STAGING },
		{ ID_PRODUCTION, Environment.PRODUCTION }
	};

	/// <summary>
	/// A null or empty cache triggers a fresh load on the next read of CurrentId.
	/// </summary>
	private static string _currentId;
	public static string CurrentId	
	{
		get
		{
			if (string.IsNullOrEmpty(_currentId))
			{
				_currentId = SbsEnvironmentId.Load().id;
			}
			return _currentId;
		}
		private set
		{
			_currentId = value;
			// Passes the getter's result rather than value, so an empty value is replaced by the
			// loaded id before CreateAndSave receives it.
			SbsEnvironmentId.CreateAndSave(CurrentId);
		}
	}
	#endregion

	public static Environment CurrentEnvironment
	{
		// Every read goes through CurrentId, so the first access to any Current* property is what
		// loads the id resource.
		get { return mapIdToEnv[CurrentId]; }
		// For example, setting STAGING stores ID_STAGING, and later reads map it back to STAGING.
		set { CurrentId = mapEnvToId[value]; }
	}

	public static string CurrentBundleIdentifier { get { return mapEnvToBundleIdentifer[CurrentEnvironment]; } }
	public static string CurrentConfigPublicKey { get { return mapEnvToConfigPublicKey[CurrentEnvironment]; } }
	public static string CurrentFacebookId { get { return mapEnvToFacebookId[CurrentEnvironment]; } }

}
