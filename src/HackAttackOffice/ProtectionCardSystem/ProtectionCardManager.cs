/*
 * Collects protection cards during match-3 levels and runs the hack-attack card choice at
 * configured levels. Each level config covers a range of levels. When a match's colour and size
 * equal a card in the config whose range holds the current level, that card joins the hand, and
 * its config and card indices are saved as JSON in global state so the hand survives reloads. On
 * level win or skip, CallHackAttackWindow either opens the attack window with the hand and starts
 * a fresh hand, or falls back to the quiz. The chosen card is compared with the attack's true
 * card, and the first outcome per config is recorded as hack status.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using HackAttackOffice.Database;
using HackAttackOffice.GUI;
using UnityEngine;
using HackAttackOffice.Quiz;

namespace HackAttackOffice.ProtectionCardSystem {
    public class ProtectionCardManager : MonoBehaviour {

        [SerializeField]
        private HackAttackLevelConfigDatabase _config;

        [SerializeField]
        private HackAttackHand _hand;

        [SerializeField]
        private ProtectionCardView _cardView;

        /// <summary>
        /// Per-instance flag that is not saved, so the collect tutorial can show again after this
        /// component is recreated.
        /// </summary>
        private bool cardCollectTutorial=false;

        /// <summary>
        /// Saved hand entry holding an index into LevelsConfig and an index into that config's
        /// CardsConfig, so saved cards are restored by position.
        /// </summary>
        private struct CardsInLevel
        {
            public int level;
            public int cardIndex;
        }

        /// <summary>
        /// Config index of the running attack; set by CallHackAttackWindow, read by
        /// CheckIfCorrectHackAttack, and -1 until an attack opens.
        /// </summary>
        private int _activeConfig = -1;

        private List<CardsInLevel> _cards = new List<CardsInLevel>();

        void Start() {
            LevelManager.OnLevelSkip += CallHackAttackWindow;
            LevelManager.OnWin += CallHackAttackWindow;
            // Passing false empties only the in-memory hand and keeps the saved data, which
            // LoadHend reads back next.
            CreateNewHandCollection(false);
            LoadHend();
        }

        void OnDestroy() {
            LevelManager.OnLevelSkip -= CallHackAttackWindow;
            LevelManager.OnWin -= CallHackAttackWindow;
        }


        void SaveHend() {
            GlobalGameStateWrapper.HackAttackHandData = JsonConvert.SerializeObject(_cards);
        }

        void LoadHend() {
            string handData = GlobalGameStateWrapper.HackAttackHandData;
            if (!string.IsNullOrEmpty(handData))
            {
                // Replaces the list; each saved pair is turned back into a card asset and added
                // once. The saved indices must still fit the current config arrays.
                _cards = JsonConvert.DeserializeObject<List<CardsInLevel>>(handData);
                

                for (int i = 0; i < _cards.Count; i++)
                {
                    HackAttackLevelConfigDatabase.HackAttackLevelConfig cfg = _config.LevelsConfig[_cards[i].level];
                    HackAttackLevelObject.HackAttackCardConfig cardConfig = cfg.HackAttackObject.CardsConfig[_cards[i].cardIndex];

                    if (!_hand.CollectedCards.Contains(cardConfig.Card)) {
                        _hand.CollectedCards.Add(cardConfig.Card);
                    }
                }
            }
        }

        public void CheckAndAddCardInHand(int color, int countMatch) {

            // Without a config or a hand, matches never add cards.
            if (_config == null || _hand == null) {
                return;
            }
            HackAttackLevelConfigDatabase.HackAttackLevelConfig cfg = null;
            int curLevel = GlobalGameStateWrapper.CurrentSelectedLevelIndex;
            int curStart = 0;
            int curEnd = 0;
            int cfgId = 0;
            // The first config whose inclusive range from LevelToStartCollectProtectionCards to
            // LevelToGenerateHackAttack holds the current level is used; for example, range 3..6
            // covers level 5.
            for (int i = 0; i < _config.LevelsConfig.Length; i++)
            {
                curStart = _config.LevelsConfig[i].LevelToStartCollectProtectionCards;
                curEnd = _config.LevelsConfig[i].LevelToGenerateHackAttack;

                if (curLevel >= curStart && curLevel <= curEnd)
                {
                    cfg = _config.LevelsConfig[i];
                    cfgId = i;
                    break;
                }
            }

            // Levels outside every range collect nothing and leave the saved hand untouched.
            if (cfg == null)
            {
                return;
            }

            for (int i = 0; i < cfg.HackAttackObject.CardsConfig.Length; i++)
            {
                HackAttackLevelObject.HackAttackCardConfig curCard = cfg.HackAttackObject.CardsConfig[i];
                // A card is granted when both colour and match size equal its config and it is not
                // already held; one match can grant several cards.
                if (curCard.Match3ColorIndex == color &&
                    curCard.Match3CountItemsToGenerateCard == countMatch &&
                   !_hand.CollectedCards.Contains(curCard.Card))
                {
                    _cardView.ShowCardWindow(curCard.Card);
                    _hand.CollectedCards.Add(curCard.Card);
                    CardsInLevel cil;
                    cil.cardIndex = i;
                    cil.level = cfgId;
                    _cards.Add(cil);
                    // Tutorial shows only for cards from the first config, and only once per
                    // instance.
                    if (cfgId == 0 && cardCollectTutorial==false) {
                        cardCollectTutorial = true;
                        _cardView.ShowTutorial();
                    }
                }
            }

            // The hand is given this config's card list, then the hand is saved after every call,
            // even when nothing was added.
            _hand.ChekAndClearCards(cfg.HackAttackObject.CardsConfig);
            SaveHend();
        }

        public void CallHackAttackWindow() {

            for (int i = 0; i < _config.LevelsConfig.Length; i++)
            {
                // The attack window opens only on the level exactly equal to a config's
                // LevelToGenerateHackAttack.
                if (GlobalGameStateWrapper.CurrentSelectedLevelIndex == _config.LevelsConfig[i].LevelToGenerateHackAttack)
                {
                    _activeConfig = i;
                    HackAttackWindow.instance.CallWindow(_config.LevelsConfig[i].HackAttackObject.ActiveHackAttack, _hand.CollectedCards.ToArray());
                    // Subscribed here and removed in CheckIfCorrectHackAttack after the first
                    // selection.
                    HackAttackWindow.instance.OnCardSelected += CheckIfCorrectHackAttack;

                    // Hand and save are emptied after the cards were copied into an array for the
                    // window.
                    CreateNewHandCollection();
                    if (i == 0) {
                        HackAttackWindow.instance.ShowTutorialWindow();
                    }
                    return;
                }
            }

            // Levels with no attack go to the quiz; the config's step plus one becomes the divisor
            // in QuizManager's index formula.
            QuizManager.instance.CallQuiz(_config.step + 1);
        }

        public void CreateNewHandCollection(bool clearSavedHand=true) {
            _hand.CollectedCards = new List<CardDatabaseObject>();
            if (clearSavedHand)
            {
                _cards = new List<CardsInLevel>();
                SaveHend();
            }
        }

        public void CheckIfCorrectHackAttack(CardDatabaseObject card) {
            HackAttackLevelConfigDatabase.HackAttackLevelConfig cfg = _config.LevelsConfig[_activeConfig];
            if (cfg.HackAttackObject.ActiveHackAttack.TrueCard == card)
            {
                HackAttackWindow.instance.ShowCardSelectResult(true);
                // Status 0 means undecided; only the first choice sets 1 for right or -1 for
                // wrong, and later choices just show the result.
                if (GlobalGameStateWrapper.GetHackStatus(_activeConfig) == 0) {
                    GlobalGameStateWrapper.SetHackStatus(_activeConfig, 1);
                }
            }
            else
            {
                if (GlobalGameStateWrapper.GetHackStatus(_activeConfig) == 0)
                {
                    GlobalGameStateWrapper.SetHackStatus(_activeConfig, -1);
                }
                HackAttackWindow.instance.ShowCardSelectResult(false);
            }
            HackAttackWindow.instance.OnCardSelected -= CheckIfCorrectHackAttack;
        }
    }
}
