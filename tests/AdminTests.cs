using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// A1-A6: the admin tool's scene against the database stand-in.
/// </summary>
public class AdminTests : GameTest
{
    private GameObject admin;

    private Transform Grid
    {
        get { return admin.transform.Find("Groups/Grid"); }
    }

    private void Open(params string[] groups)
    {
        foreach (string name in groups)
        {
            // Each seeded group gets groupId equal to its name and id in upper case, with one
            // player Bob at level 3, score 500 and 2 right answers; later asserts read these
            // values back.
            Store("Groups/" + name, new { OrganisationName = name, groupId = name, id = name.ToUpper(), Users = new Dictionary<string, FirebaseUser> { { "u1", Player("u1", "Bob", 3, 500, 2) } } });
        }
        admin = Scenes.BuildAdmin();
        // One 0.05 s frame, in which Start and a first coroutine step run, before any test reads
        // the grid.
        Run();
    }

    private string EntryName(int index)
    {
        // Index 0 of the grid is the Add cell, so group entries start at 1.
        return Grid.GetChild(index).Find("Name").GetComponent<Text>().text;
    }

    [Fact]
    public void OpenFillsTheGridWithOneEntryPerGroupAfterTheAddCell()
    {
        Open("acme", "initech");

        // The Add cell plus one entry for each of the two groups, in the order they were stored.
        Assert.Equal(3, Grid.childCount);
        Assert.Equal("Add", Grid.GetChild(0).name);
        Assert.Equal("acme", EntryName(1));
        Assert.Equal("INITECH", Grid.GetChild(2).Find("Id").GetComponent<Text>().text);
        Assert.False(Shown(admin, "AddGroup"));
    }

    [Fact]
    public void AddGroupStoresItUnderANewGuidAndCancelHidesTheWindow()
    {
        Open();
        Press(admin, "Groups/Grid/Add");
        Assert.True(Shown(admin, "AddGroup"));
        Press(admin, "AddGroup/Cancel");
        Assert.False(Shown(admin, "AddGroup"));
        // Cancel writes nothing, so the Groups path still reads null.
        Assert.Null(Stored("Groups"));

        Press(admin, "Groups/Grid/Add");
        admin.Get<InputField>("AddGroup/Name").text = "Acme";
        admin.Get<InputField>("AddGroup/Id").text = "A1";
        Press(admin, "AddGroup/Create");
        Run();

        var groups = JsonConvert.DeserializeObject<Dictionary<string, FirebaseGroup>>(Stored("Groups"));
        KeyValuePair<string, FirebaseGroup> stored = Assert.Single(groups);
        // The key is a fresh Guid, and the same Guid is stored as the group's groupId.
        Assert.True(Guid.TryParse(stored.Key, out _));
        Assert.Equal(stored.Key, stored.Value.groupId);
        Assert.Equal("A1", stored.Value.id);
        Assert.False(Shown(admin, "AddGroup"));
        Assert.Equal("Acme", EntryName(1));
    }

    [Fact]
    public void AGroupsEntryListsItsPlayersAndBackReturnsToTheGrid()
    {
        Open("acme");
        // The path is relative to the entry, so this presses that group's own Users button.
        Press(Grid.GetChild(1).gameObject, "Users");

        Assert.False(Shown(admin, "Groups"));
        // Login, then level, score and right answers, separated by two spaces and ending in a
        // newline, from Bob as seeded by Open.
        Assert.Equal("Bob  Level 3  Score 500  Right answers 2\n", admin.Get<Text>("Users/List").text);
        Press(admin, "Users/Back");
        Assert.True(Shown(admin, "Groups"));
        Assert.False(Shown(admin, "Users"));
    }

    [Fact]
    public void EditSavesTheNameAndIdAndKeepsThePlayers()
    {
        Open("acme");
        Press(Grid.GetChild(1).gameObject, "Edit");
        // The Edit window is prefilled from the stored group, whose id Open set to "ACME".
        Assert.Equal("ACME", admin.Get<InputField>("Edit/Id").text);
        admin.Get<InputField>("Edit/Name").text = "Acme Ltd";
        admin.Get<InputField>("Edit/Id").text = "AL";
        Press(admin, "Edit/Save");
        Run();

        Assert.True(Shown(admin, "Groups"));
        Assert.False(Shown(admin, "Edit"));
        // The Add cell plus the one entry, so saving updated the entry rather than adding a second
        // one.
        Assert.Equal(2, Grid.childCount);
        Assert.Equal("Acme Ltd", EntryName(1));
        // Users is stored as an object keyed by user id, and the converter reads it into the
        // indexable list checked below.
        FirebaseGroup stored = JsonConvert.DeserializeObject<FirebaseGroup>(Stored("Groups/acme"), new FirebaseGroupConverter());
        Assert.Equal("AL", stored.id);
        Assert.Equal("Bob", Assert.Single(stored.Users).Login);
    }

    [Fact]
    public void DeleteTakesTheGroupOffTheGrid()
    {
        Open("acme", "initech");
        Press(Grid.GetChild(1).gameObject, "Edit");
        Press(admin, "Edit/Delete");
        Run();

        Assert.Null(Stored("Groups/acme"));
        // Only initech is left after the Add cell.
        Assert.Equal(2, Grid.childCount);
        Assert.Equal("initech", EntryName(1));
        Assert.True(Shown(admin, "Groups"));

        Press(Grid.GetChild(1).gameObject, "Edit");
        Press(admin, "Edit/Delete");
        Run();
        // Deleting the last group leaves only the Add cell.
        Assert.Equal(1, Grid.childCount);
    }

    [Fact]
    public void APlayerRegisteringShowsInTheGroupWithoutAReload()
    {
        Open("acme");
        GameObject game = Scenes.BuildGame();
        Run();
        game.Get<InputField>("Login/Window/Group").text = "acme";
        game.Get<InputField>("Login/Window/Name").text = "Carol";
        Press(game, "Login/Window/Login");
        Run();

        // The player registered under an existing group, so no new entry appears.
        Assert.Equal(2, Grid.childCount);
        Press(Grid.GetChild(1).gameObject, "Users");
        // A newly registered player shows level 1 with zero totals.
        Assert.Contains("Carol  Level 1  Score 0  Right answers 0", admin.Get<Text>("Users/List").text);
    }

    [Fact]
    public void GroupConverterSplitsThePlayersAndTheirTotals()
    {
        // Eve has no saved levels and no quiz values.
        string json = JsonConvert.SerializeObject(new { OrganisationName = "Acme", Users = new { u1 = Player("u1", "Bob", 4, 700, 3), u2 = new FirebaseUser { Login = "Eve" } }, groupId = "g", id = "A" });
        FirebaseGroup group = JsonConvert.DeserializeObject<FirebaseGroup>(json, new FirebaseGroupConverter());

        Assert.Equal(new[] { "Acme", "g", "A" }, new[] { group.OrganisationName, group.groupId, group.id });
        Assert.Equal(new[] { 4, 700, 3 }, new[] { group.Users[0].GetMaxLevelIndex(), group.Users[0].GetTotalScore(), group.Users[0].GetTotalCorrectAnswersCount() });
        // A player with no saved levels reads as level 1 with a score of 0 and 0 right answers.
        Assert.Equal(new[] { 1, 0, 0 }, new[] { group.Users[1].GetMaxLevelIndex(), group.Users[1].GetTotalScore(), group.Users[1].GetTotalCorrectAnswersCount() });

        // A group with no Users key still gets an empty list, not null.
        FirebaseGroup empty = JsonConvert.DeserializeObject<FirebaseGroup>("{\"OrganisationName\":\"B\",\"groupId\":\"h\",\"id\":\"B\"}", new FirebaseGroupConverter());
        Assert.Equal("h", empty.groupId);
        Assert.Empty(empty.Users);
    }
}
