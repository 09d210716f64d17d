/*
 * Finds the library's root and assets folders by appending fixed relative paths to the project's
 * data path. Each method falls back to UnityEngine.Application.dataPath when no path is given.
 */
using System.IO;

namespace PuzzleCore
{
    public class PuzzleCoreProjectUtility
    {
        public const string wdkProjectPath = "/PuzzleCore-Library/";
        public const string otherProjectPath = "/Paket.Unity3D/Alsanor.PuzzleCore/";
        public const string assetsPath = "/PuzzleCore-Assets/";

        public static bool IsWdkProject(string projectPath = null)
        {
            if (projectPath == null)
            {
                projectPath = UnityEngine.Application.dataPath;
            }
            // The constants begin with '/', so projectPath is expected to have no trailing
            // separator.
            return Directory.Exists(projectPath + wdkProjectPath);
        }

        public static string GetPuzzleCoreRootDir(string projectPath = null)
        {
            if (projectPath == null)
            {
                projectPath = UnityEngine.Application.dataPath;
            }
            // The library folder is used if it exists on disk. Otherwise the package folder is
            // returned, whether or not that folder exists.
            return projectPath + (IsWdkProject(projectPath) ? wdkProjectPath : otherProjectPath);
        }

        public static string GetPuzzleCoreAssetsDir(string projectPath = null)
        {
            if (projectPath == null)
            {
                projectPath = UnityEngine.Application.dataPath;
            }
            return projectPath + assetsPath;
        }
    }
}
