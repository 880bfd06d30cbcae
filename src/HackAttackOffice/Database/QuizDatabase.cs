/*
 * Holds the quiz questions as serializable cards, each with answers flagged valid or not;
 * Scenes.BuildQuiz fills it with one valid answer per card.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace HackAttackOffice.Database
{
    /// <summary>
    /// The quiz questions, one card per quiz.
    /// </summary>
    public class QuizDatabase : ScriptableObject
    {
        public List<QuizCard> Cards = new List<QuizCard>();
    }

    [Serializable]
    public class QuizCard
    {
        public string question;
        public List<QuizAnswer> answers = new List<QuizAnswer>();
    }

    [Serializable]
    public class QuizAnswer
    {
        public string text;
        public bool isValid;
    }
}
