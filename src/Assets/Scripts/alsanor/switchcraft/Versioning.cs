/*
 * Reads build metadata and a major.minor.build version from text assets under Resources, formats
 * them for display, and packs a version into one integer for comparison. BuildInfo is parsed from
 * JSON. When no iOS build number is set, its build number string calls Version.Load for the
 * version part. PanelVersionNumber shows the loaded version with the current environment name
 * outside production, and removes its own object in production.
 */
using System;
using System.Text.RegularExpressions;

using UnityEngine;
using UnityEngine.UI;

namespace Versioning
{
	public struct BuildInfo
	{
		private const string FILE_NAME = "Config/BuildInfo";

		public string bundleIdentifer;
		public int androidVersionCode;
		public string iOSBuildNumber;
		public string googleAnalyticsId;
		public string resolutionOfBundledContent;
		public DateTime buildDate;

		public static BuildInfo Load()
		{
			TextAsset asset = Resources.Load<TextAsset>(FILE_NAME);
			if (!asset)
			{
				// A missing asset yields default fields, so bundleIdentifer is null and
				// GetDebugOptionsInfo reports no valid build info.
				return new BuildInfo();
			}
			
			return JsonUtility.FromJson<BuildInfo>(asset.text);
		}

		public static void Save(BuildInfo buildInfo)
		{
		}

		public static string GetDebugOptionsInfo()
		{
			BuildInfo buildInfo = Load();
			if(string.IsNullOrEmpty(buildInfo.bundleIdentifer)) {
				return "No valid build info";
			}

			return string.Format("{0}\n{1}\n{2}", buildInfo.bundleIdentifer, buildInfo.GetBuildNumberString(), buildInfo.buildDate.ToString());
		}

		public string GetBuildNumberString()
		{
			if (string.IsNullOrEmpty(this.iOSBuildNumber))
			{
				// Example: version 1.2.3, code 45 and resolution hd give "1.2.3 (45-hd)".
				return string.Format("{0} ({1}-{2})", Version.Load(), this.androidVersionCode, this.resolutionOfBundledContent);
			}
			else
			{
				return this.iOSBuildNumber;
			}
		}
	}

	public struct Version
	{
		private const string VERSION_FILE_NAME = "Config/Version";

		private const string VERSION_FILE_NAME_RESOURCES = "Assets/Resources/Config/Version.txt";
		private const int BUILD_DIGITS = 3;
		private const int MINOR_DIGITS = 2;
		private const int MINIMUM_MAJOR_DIGITS = 1;
		private const int ALL_DIGITS = 6;

		// Build number: Pad to three digits at least
		// Minor number: Pad to two digits exactly
		// Major number: Pad to one digit at least

		public int major;
		public int minor;
		public int build;

		/// <summary>
		/// Accepts exactly three dot-separated digit groups with nothing before them, so "v1.2.3"
		/// or "1.2" fail to match.
		/// </summary>
		private static readonly System.Text.RegularExpressions.Regex rexVersionNumber = new Regex(@"^(?<major>[0-9]+)\.(?<minor>[0-9]+)\.(?<build>[0-9]+)$");

		public Version(int major, int minor, int build)
		{
			this.major = major;
			this.minor = minor;
			this.build = build;
		}

		public int VersionAsNumber
		{
			get { return GetVersionAsNumber(major, minor, build); }
		}

		public string ToMajorMinorString()
		{
			return string.Format("{0}.{1}", this.major, this.minor);
		}

		public string ToPaddedShortString()
		{
			return string.Format("{0}.{1:D" + MINOR_DIGITS + "}", this.major, this.minor);
		}

		public override string ToString()
		{
			return string.Format("{0}.{1}.{2}", this.major, this.minor, this.build);
		}

		public string ToPaddedString()
		{
			// Example: 1.5.7 becomes "1.05.007". D formats only pad, so a minor of 123 stays three
			// digits.
			return string.Format("{0}.{1:D" + MINOR_DIGITS + "}.{2:D" + BUILD_DIGITS + "}", this.major, this.minor, this.build);
		}

		/// <summary>
		/// Results order correctly only while minor stays below 100 and build below 1000. Otherwise
		/// the fields overlap, as 1.100.0 and 2.0.0 both give 200000.
		/// </summary>
		public static int GetVersionAsNumber(int major, int minor, int build)
		{
			// e.g. 1.15.123 -> 100000 + 15000 + 123 -> 115123
			return major * ShiftBy(BUILD_DIGITS + MINOR_DIGITS) + minor * ShiftBy(BUILD_DIGITS) + build * ShiftBy(0);
		}


		public int GetAsNumber()
		{
			return GetVersionAsNumber(this.major, this.minor, this.build);
		}

		private static int ShiftBy(int e)
		{
			return (int)Mathf.Pow(10, e);
		}

		public bool IsLowerThan(Version other)
		{
			int first = this.GetAsNumber();
			int second = other.GetAsNumber();
			return first < second;
		}

		public static Version Load()
		{
			TextAsset asset = Resources.Load<TextAsset>(VERSION_FILE_NAME);
			try
			{
				// A missing asset makes asset.text throw, and a non-matching or too-large string
				// throws while parsing. Both are caught below and give 0.0.0.
				return GetVersionFromString(asset.text);
			}
			catch
			{
				return new Version();
			}
		}

		public static Version LoadConfigVersion()
		{
			Version fullVersion = Load();
			// Keeps major and minor and zeroes build, so 1.15.123 becomes 1.15.0.
			return new Version(fullVersion.major, fullVersion.minor, 0);
		}

		public static void Save(Version version)
		{
		}

		public static Version GetVersionFromString(string versionString)
		{
			Version version = new Version();

			Match match = rexVersionNumber.Match(versionString);
			if (match.Success)
			{
				version.major = int.Parse(match.Groups["major"].Value);
				version.minor = int.Parse(match.Groups["minor"].Value);
				version.build = int.Parse(match.Groups["build"].Value);
			}
			else
			{
				throw new ArgumentException("Could not be parsed as version string: " + versionString);
			}

			return version;
		}
    }

    public class PanelVersionNumber : MonoBehaviour
    {
		[SerializeField]
        private Text labelVersionNumber;

        // Use this for initialization
        void Start()
        {
            if (SbsEnvironment.CurrentEnvironment != SbsEnvironment.Environment.PRODUCTION)
            {
                string version = Version.Load().ToString();
                string environment = SbsEnvironment.CurrentEnvironment.ToString().ToLower();
                // Produces the version, a dash and the lowercased environment name.
                labelVersionNumber.text = string.Format("{0}-{1}", version, environment);
            }
            else
            {
                // In production the whole panel object is removed rather than hidden.
                Destroy(this.gameObject);
            }
        }
    }
}
