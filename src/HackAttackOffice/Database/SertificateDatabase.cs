/*
 * Gives access to the certificate settings asset: Instance loads it from Resources on first use
 * and caches it, and Data holds string settings: a domain, a certificate path and five strings
 * named for email, name, stage, ident and score.
 */
using System;
using UnityEngine;

namespace HackAttackOffice.Database
{
    /// <summary>
    /// Where the quiz certificate is posted, shipped as Resources/SertificateDatabase.
    /// </summary>
    public class SertificateDatabase : ScriptableObject
    {
        private const string ResourcePath = "SertificateDatabase";

        private static SertificateDatabase instance;

        public static SertificateDatabase Instance
        {
            get
            {
                // If the asset is missing, Load returns null and the next access tries again.
                if (instance == null)
                {
                    instance = Resources.Load<SertificateDatabase>(ResourcePath);
                }
                return instance;
            }
        }

        public SertificateObject Data;
    }

    [Serializable]
    public class SertificateObject
    {
        public string Domain;
        public string CertPath;
        public string EmailGet;
        public string NameGet;
        public string StageGet;
        public string IdentGet;
        public string ScoreGet;
    }
}
