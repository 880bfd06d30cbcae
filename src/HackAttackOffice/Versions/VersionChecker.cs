/*
 * Gives the game one VersionChecker asset, loaded from Resources/VersionChecker on the first read
 * of Instance and kept in a static field; its Version field tells which of three editions the
 * build is.
 */
using UnityEngine;

namespace HackAttackOffice.Versions
{
    public enum VersionType
    {
        HomeVersion,
        OfficeVersion,
        SchoolVersion
    }

    /// <summary>
    /// Which edition of the game this build is, shipped as Resources/VersionChecker.
    /// </summary>
    public class VersionChecker : ScriptableObject
    {
        private const string ResourcePath = "VersionChecker";

        private static VersionChecker instance;

        public static VersionChecker Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = Resources.Load<VersionChecker>(ResourcePath);
                }
                return instance;
            }
        }

        public VersionType Version;
    }
}
