/*
 * Shows one admin window at a time and rebuilds the grid of group entries whenever AdminController
 * delivers a fresh list. Each entry is a groupUI prefab instance under groupRoot that is handed
 * its group.
 */
using System.Collections.Generic;
using UnityEngine;

public class AdminUIController : MonoBehaviour
{
    public GameObject addGroupWindows;
    public GameObject groupUsersWindows;
    public GameObject groupsWindows;
    public GameObject editWindows;
    
    public Transform groupRoot;
    // Start is called before the first frame update
    void Start()
    {
        initUI();
    }

    private void initUI()
    {
        // Only the add window is hidden at start; the other windows keep their scene state.
        addGroupWindows.SetActive(false);
    }

    public void showAllUsersGroup(FirebaseGroup _group)
    {
        // Hides every window first, so only the players window is left showing for the chosen
        // group.
        hideAllWindows();
        groupUsersWindows.SetActive(true);
        groupUsersWindows.GetComponent<AllUserGroupUI>().generateUsersList(_group.Users);
    }

    public void showEditGroup(FirebaseGroup _group)
    {
        hideAllWindows();
        editWindows.SetActive(true);
        editWindows.GetComponent<EditUIController>().prepareWindow(_group);
    }

    public void backFromUserWindows()
    {
        hideAllWindows();
        showMainGroupUI();
    }
    
    public void showMainGroupUI()
    {
        groupsWindows.SetActive(true);
    }

    public void showAddGroupWindow()
    {
        // Opens over the groups window without hiding it.
        addGroupWindows.SetActive(true);
    }

    public void generateGroupGrid(List<FirebaseGroup> _groupList)
    {
        Debug.Log("display group list");
        deleteAllGroupsUI();
        foreach (FirebaseGroup group in _groupList)
        {
            GameObject obj = Instantiate(Resources.Load("groupUI"), groupRoot) as GameObject;
            obj.GetComponent<GroupUIController>().displayGroupInfo(group);
        }
    }
    
    private void deleteAllGroupsUI()
    {
        int count = groupRoot.childCount;
        // Walks from the last child down to index 1, so the child at index 0 is never destroyed.
        for (int i = count - 1; i > 0; i--)
        {
            Destroy(groupRoot.GetChild(i).gameObject);
        }
    }

    private void hideAllWindows()
    {
        groupUsersWindows.SetActive(false);
        addGroupWindows.SetActive(false);
        groupsWindows.SetActive(false);
        editWindows.SetActive(false);
    }
}
