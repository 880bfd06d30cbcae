using System;
using UnityEngine;

namespace HackAttackOffice.Database
{
    /// <summary>
    /// Per hack attack, the levels where its cards are collected, ending with the level that
    /// brings the attack; step sets how levels map to quizzes.
    /// </summary>
    public class HackAttackLevelConfigDatabase : ScriptableObject
    {
        public HackAttackLevelConfig[] LevelsConfig;
        public int step;

        [Serializable]
        public class HackAttackLevelConfig
        {
            public int LevelToStartCollectProtectionCards;
            public int LevelToGenerateHackAttack;
            public HackAttackLevelObject HackAttackObject;
        }
    }
}
