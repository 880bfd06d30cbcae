/*
 * The host's part that Unity's scene files do: the admin tool's scene and the game's scene, built in
 * code with every script where its fields expect it, and the content that a scene hands in
 * (quiz questions, cards, hack attacks, level configs). Art is a blank placeholder sprite. Each
 * scene is built under an inactive root and activated once wired, as a scene load does.
 */
using System.Collections.Generic;
using HackAttackOffice.Database;
using HackAttackOffice.GUI;
using HackAttackOffice.ProtectionCardSystem;
using HackAttackOffice.Quiz;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

/// <summary>
/// Every builder below finds or makes objects by slash paths through Node, so two calls with one
/// path reach the same object and stack components on it.
/// </summary>
public static class Scenes
{
    /// <summary>
    /// Number of quiz cards BuildQuiz puts in the database; Program stops on
    /// QuizCertificate.QuizCount, a separate value.
    /// </summary>
    public const int QuizCount = 40;
    /// <summary>
    /// Cards per hack attack; BuildCards numbers card titles across attacks as c * 3 + i + 1, so
    /// the second attack's cards are Card 4 to Card 6.
    /// </summary>
    public const int CardsPerAttack = 3;

    /// <summary>
    /// One placeholder sprite shared by every card and attack image.
    /// </summary>
    private static readonly Sprite Blank = new Sprite { name = "blank" };

    public static GameObject BuildAdmin()
    {
        var root = new GameObject("Admin");
        // The root stays inactive while components are added, so Unity defers their Awake and
        // OnEnable until activation, when every field set below is already in place.
        root.SetActive(false);
        // An empty path puts the component on the root itself, as Node returns root unchanged for
        // it.
        AdminUIController ui = Add<AdminUIController>(root, "");
        Add<AdminController>(root, "");
        ui.groupsWindows = Add<AllGroupUI>(root, "Groups").gameObject;
        ui.groupRoot = Node(root, "Groups/Grid").transform;
        // The Add button is made here as the grid's first child, which Program counts on when it
        // picks child 1 for the created group.
        Click(root, "Groups/Grid/Add", ui.showAddGroupWindow);

        AddGroupUI add = Add<AddGroupUI>(root, "AddGroup");
        ui.addGroupWindows = add.gameObject;
        add.nameInput = Add<InputField>(root, "AddGroup/Name");
        add.idInput = Add<InputField>(root, "AddGroup/Id");
        Click(root, "AddGroup/Create", add.onCreate);
        Click(root, "AddGroup/Cancel", add.onCancel);

        // The players and edit windows are built inactive, so only the groups window shows at
        // start.
        AllUserGroupUI users = Add<AllUserGroupUI>(root, "Users", false);
        ui.groupUsersWindows = users.gameObject;
        users.usersLabel = Add<Text>(root, "Users/List");
        Click(root, "Users/Back", ui.backFromUserWindows);

        EditUIController edit = Add<EditUIController>(root, "Edit", false);
        ui.editWindows = edit.gameObject;
        edit.nameInput = Add<InputField>(root, "Edit/Name");
        edit.idInput = Add<InputField>(root, "Edit/Id");
        Click(root, "Edit/Save", edit.onSave);
        Click(root, "Edit/Delete", edit.onDelete);
        Click(root, "Edit/Back", ui.backFromUserWindows);

        // Activating the root runs the deferred Awake and OnEnable calls of all active objects
        // below it.
        root.SetActive(true);
        return root;
    }

    /// <summary>
    /// mapLevels sets how many level buttons the map gets; it defaults to 3 and Program passes 5.
    /// </summary>
    public static GameObject BuildGame(int mapLevels = 3)
    {
        var root = new GameObject("Game");
        root.SetActive(false);
        Add<Camera>(root, "Camera");
        // Three service components share the one Services object, because Node finds the child
        // made by the first call.
        Add<LevelManager>(root, "Services");
        Add<FirebaseUserController>(root, "Services");
        Add<ServerSavesManager>(root, "Services");
        BuildLogin(root);
        BuildMap(root, mapLevels);
        BuildField(root);
        BuildQuiz(root);
        BuildCards(root);

        // Music is a root of its own, not under Game; it is built inactive and activated only
        // after the Game root.
        var music = new GameObject("Music");
        music.SetActive(false);
        music.AddComponent<AudioSource>();
        music.AddComponent<MusicBase>().mainMenuMusic = new AudioClip();
        root.SetActive(true);
        music.SetActive(true);
        return root;
    }

    private static void BuildLogin(GameObject root)
    {
        LoginControllerUI login = Add<LoginControllerUI>(root, "Login");
        // The login window is made inactive; the inputs and button added under it do not change
        // that, since Node only sets the last node's state.
        login.loginWindow = Node(root, "Login/Window", false);
        login.groupLoginInput = Add<InputField>(root, "Login/Window/Group");
        login.groupUserNameInput = Add<InputField>(root, "Login/Window/Name");
        login.errorLabel = Add<Text>(root, "Login/Window/Error");
        Click(root, "Login/Window/Login", login.OnLogin);
    }

    private static void BuildMap(GameObject root, int levels)
    {
        // Levels are numbered from 1; for level 2 the nodes are Map/Level2 with Label, Lock,
        // Button/Number and Star1 to Star3, the stars starting hidden.
        for (int i = 1; i <= levels; i++)
        {
            string path = "Map/Level" + i;
            Level level = Add<Level>(root, path);
            level.number = i;
            level.label = Add<Text>(root, path + "/Label");
            level.lockimage = Node(root, path + "/Lock");
            Add<Text>(root, path + "/Button/Number");
            Add<MapLevelNumber>(root, path + "/Button/Number");
            for (int star = 1; star <= 3; star++)
            {
                Node(root, path + "/Star" + star, false);
            }
        }
        Add<Text>(root, "Map/LevelInfo/Slot/Score");
        // Offlineleadboard and LifeShop are deactivated after Add, since Add with the default
        // active flag turns their node on.
        Add<Offlineleadboard>(root, "Map/LevelInfo").gameObject.SetActive(false);
        Add<Text>(root, "Shop/Image/BuyLife/Price");
        Add<LifeShop>(root, "Shop").gameObject.SetActive(false);
    }

    private static void BuildField(GameObject root)
    {
        Add<GameFieldAnim>(root, "Field");
        Add<Image>(root, "Field/Moves");
        // Two sprites, named moves and time, in that order.
        Add<MovesLabel>(root, "Field/Moves").sprites = new[] { new Sprite { name = "moves" }, new Sprite { name = "time" } };
        Add<ParticleSystem>(root, "Field/Particles");
        Add<Renderer>(root, "Field/Particles");
        Add<ParticleSorting>(root, "Field/Particles");
        Add<Text>(root, "Field/Title").text = "Level";
        Add<NicerOutline>(root, "Field/Title");
    }

    private static void BuildQuiz(GameObject root)
    {
        QuizUI quiz = Add<QuizUI>(root, "Quiz");
        // The answer template lives under Prefabs, which is made inactive below, so the template
        // itself never shows; the user and card templates later join it.
        quiz.answerPrefab = Add<UIQuizAnswer>(root, "Prefabs/Answer");
        quiz.answerPrefab.answerText = Add<Text>(root, "Prefabs/Answer/Text");
        quiz.answerPrefab.button = Add<Button>(root, "Prefabs/Answer");
        Node(root, "Prefabs").SetActive(false);
        quiz.answerField = (RectTransform)Node(root, "Quiz/Answers").transform;
        quiz.questionText = Add<Text>(root, "Quiz/Question");
        quiz.rightAnswerCounter = Add<Text>(root, "Quiz/Right");
        quiz.wrongAnswerCounter = Add<Text>(root, "Quiz/Wrong");
        quiz.answeredStar = Node(root, "Quiz/Star");
        quiz.winWindow = Node(root, "Quiz/Win", false);
        quiz.failWindow = Node(root, "Quiz/Fail", false);
        Add<Text>(root, "Quiz/Win/Text").text = "Right!";
        Add<Text>(root, "Quiz/Fail/Text").text = "Wrong!";
        Click(root, "Quiz/Win/Close", quiz.CloseResult);
        Click(root, "Quiz/Fail/Close", quiz.CloseResult);
        Add<Text>(root, "Quiz/Tutorial/Text").text = "Answer the question to earn points";
        Add<PopQuizTutorialWindow>(root, "Quiz/Tutorial").closeButton = Add<Button>(root, "Quiz/Tutorial/Close");

        QuizManager manager = Add<QuizManager>(root, "QuizManager");
        manager.database = ScriptableObject.CreateInstance<QuizDatabase>();
        // Each of the QuizCount cards gets four answers with the valid one at index q % 4: q = 5
        // gives Question 6 with Answer 2 valid.
        for (int q = 0; q < QuizCount; q++)
        {
            var card = new QuizCard { question = "Question " + (q + 1) + ": which is safe?" };
            for (int a = 0; a < 4; a++)
            {
                card.answers.Add(new QuizAnswer { text = "Answer " + (a + 1), isValid = a == q % 4 });
            }
            manager.database.Cards.Add(card);
        }

        QuizLeaderboard board = Add<QuizLeaderboard>(root, "Leaderboard");
        board.userPrefab = Add<UIQuizUser>(root, "Prefabs/User");
        board.userPrefab.userName = Add<Text>(root, "Prefabs/User/Name");
        board.userPrefab.score = Add<Text>(root, "Prefabs/User/Score");
        board.usersList = (RectTransform)Node(root, "Leaderboard/List").transform;
        board.OwnUserBox = Add<UIQuizUser>(root, "Leaderboard/Own");
        board.OwnUserBox.userName = Add<Text>(root, "Leaderboard/Own/Name");
        board.OwnUserBox.score = Add<Text>(root, "Leaderboard/Own/Score");
        Click(root, "Leaderboard/Close", board.CloseLeaderBoard);
        Add<LeaderbordButton>(root, "LeaderboardButton");
        // LeaderbordButton and the Button that opens the leaderboard share one node.
        Click(root, "LeaderboardButton", board.ShowLeaderBoard);

        QuizCertificate certificate = Add<QuizCertificate>(root, "Certificate");
        // The SendMail, MailSended and TryAgain panels are all built active here.
        certificate.Background = Node(root, "Certificate/Background");
        certificate.SendMailPanel = Node(root, "Certificate/Background/SendMail");
        certificate.EmailInputField = Add<InputField>(root, "Certificate/Background/SendMail/Email");
        certificate.NameInputField = Add<InputField>(root, "Certificate/Background/SendMail/Name");
        Add<Text>(root, "Certificate/Background/SendMail/Text").text = "Well done! Where shall we mail your certificate?";
        certificate.MailSendedPanel = Node(root, "Certificate/Background/MailSended");
        Add<Text>(root, "Certificate/Background/MailSended/Text").text = "Your certificate is on its way.";
        certificate.TryAgainPanel = Node(root, "Certificate/Background/TryAgain");
        Add<Text>(root, "Certificate/Background/TryAgain/Text").text = "Not yet 70 %: try again.";
        certificate.CloseButton = Add<Button>(root, "Certificate/Background/Button");
        certificate.ButtonText = Add<Text>(root, "Certificate/Background/Button/Text");

        Add<Text>(root, "Congratulation/Text").text = "Congratulations!";
        Add<CongratulationWindows>(root, "Congratulation").closeButton = Add<Button>(root, "Congratulation/Close");
    }

    private static void BuildCards(GameObject root)
    {
        var cards = new List<CardDatabaseObject>();
        var config = ScriptableObject.CreateInstance<HackAttackLevelConfigDatabase>();
        // step is 4; two attack configs follow: c = 0 collects from level 1 and attacks at level
        // 5, c = 1 collects from level 6 and attacks at level 10.
        config.step = 4;
        config.LevelsConfig = new HackAttackLevelConfigDatabase.HackAttackLevelConfig[2];
        for (int c = 0; c < config.LevelsConfig.Length; c++)
        {
            var level = ScriptableObject.CreateInstance<HackAttackLevelObject>();
            level.CardsConfig = new HackAttackLevelObject.HackAttackCardConfig[CardsPerAttack];
            for (int i = 0; i < CardsPerAttack; i++)
            {
                var card = ScriptableObject.CreateInstance<CardDatabaseObject>();
                card.Title = "Card " + (c * CardsPerAttack + i + 1);
                card.Description = "Protects against attack " + (c + 1) + ", way " + (i + 1);
                card.Image = Blank;
                cards.Add(card);
                // Card i needs colour i and 4 + i % 2 items: 4, 5 and 4 for the three cards of an
                // attack.
                level.CardsConfig[i] = new HackAttackLevelObject.HackAttackCardConfig { Card = card, Match3ColorIndex = i, Match3CountItemsToGenerateCard = 4 + i % 2 };
            }
            level.ActiveHackAttack = ScriptableObject.CreateInstance<HackAttackDatabaseObject>();
            level.ActiveHackAttack.Title = "Attack " + (c + 1);
            level.ActiveHackAttack.Description = "A phishing mail asks for your password";
            level.ActiveHackAttack.Image = Blank;
            // The second card of each attack is its TrueCard: Card 2 for attack 1, Card 5 for
            // attack 2.
            level.ActiveHackAttack.TrueCard = level.CardsConfig[1].Card;
            config.LevelsConfig[c] = new HackAttackLevelConfigDatabase.HackAttackLevelConfig { LevelToStartCollectProtectionCards = c * 5 + 1, LevelToGenerateHackAttack = c * 5 + 5, HackAttackObject = level };
        }
        // One hand object is given to both the card manager and the collection window, so both
        // work on the same list.
        var hand = ScriptableObject.CreateInstance<HackAttackHand>();

        ProtectionCardView view = Add<ProtectionCardView>(root, "CardView");
        view.cardWindow = Node(root, "CardView/Window", false);
        view.cardImage = Add<Image>(root, "CardView/Window/Image");
        view.cardTitle = Add<Text>(root, "CardView/Window/Title");
        // Closing only hides the window object, through a lambda listener.
        Click(root, "CardView/Window/Close", () => view.cardWindow.SetActive(false));
        view.tutorialWindow = Node(root, "CardView/Tutorial", false);
        Add<Text>(root, "CardView/Tutorial/Text").text = "You found a protection card!";
        Click(root, "CardView/Tutorial/Close", () => view.tutorialWindow.SetActive(false));
        ProtectionCardManager manager = Add<ProtectionCardManager>(root, "CardManager");
        Set(manager, "_config", config);
        Set(manager, "_hand", hand);
        Set(manager, "_cardView", view);
        Add<Text>(root, "CardTutorial/Text").text = "Collect protection cards by matching";
        Click(root, "CardTutorial/Close", Add<ProtectionCardTutorial>(root, "CardTutorial").CloseTutorial);

        HackAttackWindow attack = Add<HackAttackWindow>(root, "HackAttack");
        // The attack window's card template also goes under the inactive Prefabs node.
        attack.cardPrefab = CardItem(root, "Prefabs/Card").gameObject;
        attack.canvGroup = Add<CanvasGroup>(root, "HackAttack/Window");
        // The attack window starts hidden; Program tests this object's active state to see whether
        // a win brought an attack.
        attack.canvGroup.gameObject.SetActive(false);
        attack.hackAttackName = Add<Text>(root, "HackAttack/Window/Name");
        attack.hackAttackDescription = Add<Text>(root, "HackAttack/Window/Description");
        attack.hackAttackImage = Add<Image>(root, "HackAttack/Window/Image");
        attack.cardScroll = (RectTransform)Node(root, "HackAttack/Window/Cards").transform;
        attack.descrGroup = Add<CanvasGroup>(root, "HackAttack/Window/DescriptionGroup");
        attack.dialogWindow = Node(root, "HackAttack/Window/Dialog", false);
        Add<Text>(root, "HackAttack/Window/Dialog/Text").text = "Use this card?";
        Click(root, "HackAttack/Window/Dialog/Use", attack.CardUsage);
        Click(root, "HackAttack/Window/Dialog/Cancel", attack.CloseDialogWindow);
        attack.winGroup = Add<CanvasGroup>(root, "HackAttack/Window/Win");
        attack.failGroup = Add<CanvasGroup>(root, "HackAttack/Window/Fail");
        Add<Text>(root, "HackAttack/Window/Win/Text").text = "Attack stopped!";
        Add<Text>(root, "HackAttack/Window/Fail/Text").text = "The attack got through.";
        Click(root, "HackAttack/Window/Win/Ok", attack.OkButtonPressed);
        Click(root, "HackAttack/Window/Fail/Ok", attack.OkButtonPressed);
        // The win and fail panels start hidden, after their texts and Ok buttons are added.
        attack.winGroup.gameObject.SetActive(false);
        attack.failGroup.gameObject.SetActive(false);
        // Unlike the other windows, the attack tutorial is built active.
        attack.tutorialWindow = Node(root, "HackAttack/Tutorial");
        Add<Text>(root, "HackAttack/Tutorial/Text").text = "Pick the card that stops the attack";
        Click(root, "HackAttack/Tutorial/Close", attack.CloseTutorialWindow);

        CardCollectionWindow collection = Add<CardCollectionWindow>(root, "Collection");
        collection.handDatabase = hand;
        collection.windowEnterBtn = Node(root, "Collection/Enter");
        Click(root, "Collection/Enter", collection.EnterCollectionWindow);
        collection.collectionObject = (RectTransform)Node(root, "Collection/Window", false).transform;
        collection.cardsField = (RectTransform)Node(root, "Collection/Window/Field").transform;
        collection.cardsField.sizeDelta = new Vector2(400f, 300f);
        collection.cardSlot = new CardCollectionWindow.CardSlot[4];
        for (int i = 0; i < 4; i++)
        {
            // Slots are Slot0 to Slot3, so Program's Slot1 is the second slot.
            string slot = "Collection/Window/Field/Slot" + i;
            collection.cardSlot[i].cardImage = Add<Image>(root, slot + "/Image");
            collection.cardSlot[i].cardName = Add<Text>(root, slot + "/Name");
            // A copy per pass: a lambda capturing i itself would see its final value 4 in every
            // slot, since a for loop shares one variable.
            int id = i;
            Click(root, slot + "/Image", () => collection.ShowCardDescription(id));
        }
        collection.cardDescription = Node(root, "Collection/Window/Description", false);
        collection.descriptionText = Add<Text>(root, "Collection/Window/Description/Text");
        Click(root, "Collection/Window/Description/Close", collection.CloseCardDescription);
        Click(root, "Collection/Window/Exit", collection.ExitCollectionWindow);

        CardShowScript show = Add<CardShowScript>(root, "CardShow");
        // The viewer gets the card item, its number text and all six cards in order Card 1 to Card
        // 6, with RightArrow for next and LeftArrow for previous.
        Set(show, "_card", CardItem(root, "CardShow/Card"));
        Set(show, "_cardNumber", Add<Text>(root, "CardShow/Number"));
        Set(show, "_cards", cards.ToArray());
        Set(show, "_keyCodeToNext", KeyCode.RightArrow);
        Set(show, "_keyCodeToPrev", KeyCode.LeftArrow);
    }

    private static UICardItem CardItem(GameObject root, string path)
    {
        // Image and title sit on child nodes, the Button on the item's own node.
        UICardItem item = Add<UICardItem>(root, path);
        item.cardImage = Add<Image>(root, path + "/Image");
        item.cardTitle = Add<Text>(root, path + "/Title");
        item.button = Add<Button>(root, path);
        return item;
    }

    /// <summary>
    /// The object at the path below root, made where missing, with the given active state.
    /// </summary>
    public static GameObject Node(GameObject root, string path, bool active = true)
    {
        // An empty path returns root without touching its active state.
        if (path == string.Empty)
        {
            return root;
        }
        Transform node = root.transform;
        // Each part is looked up among the current node's direct children by name, and a missing
        // one is made and parented there.
        foreach (string part in path.Split('/'))
        {
            Transform child = node.Find(part);
            if (child == null)
            {
                child = new GameObject(part).transform;
                child.parent = node;
            }
            node = child;
        }
        // Only the last node's active state is set, on every call; intermediate nodes keep theirs
        // (new ones start active), which is why later Adds below an inactive window leave it
        // hidden.
        node.gameObject.SetActive(active);
        return node.gameObject;
    }

    public static T Add<T>(GameObject root, string path, bool active = true) where T : Component
    {
        GameObject node = Node(root, path, active);
        // Reuses a component of type T already on the node, so, for example, CardItem's Button and
        // a later Click on that path share one Button.
        return node.GetComponent<T>() ?? node.AddComponent<T>();
    }

    /// <summary>
    /// The component at the path below root.
    /// </summary>
    public static T Get<T>(this GameObject root, string path) where T : Component
    {
        // Uses Transform.Find with the whole path; a missing path gives null and the GetComponent
        // call then throws.
        return root.transform.Find(path).GetComponent<T>();
    }

    /// <summary>
    /// A button at the path that calls onClick, as a listener set in the inspector does.
    /// </summary>
    private static void Click(GameObject root, string path, UnityAction onClick)
    {
        // Listeners add up: each Click on one path adds another listener to the same Button.
        Add<Button>(root, path).onClick.AddListener(onClick);
    }

    /// <summary>
    /// Sets a [SerializeField] private field, as the inspector does.
    /// </summary>
    private static void Set(Object target, string field, object value)
    {
        // Fields are found by name; a name that matches no private instance field makes GetField
        // return null and the SetValue call throw.
        target.GetType().GetField(field, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).SetValue(target, value);
    }
}
