/*
 * One entry of the admin tool's group grid, the root of the Resources prefab "groupUI": shows the
 * group's name and id, and its buttons open that group's players and its edit window.
 */
using UnityEngine;
using UnityEngine.UI;

public class GroupUIController : MonoBehaviour
{
    public Text nameLabel;
    public Text idLabel;
    public Button usersButton;
    public Button editButton;

    private FirebaseGroup group;

    private void Awake()
    {
        usersButton.onClick.AddListener(onUsersClick);
        editButton.onClick.AddListener(onEditClick);
    }

    public void displayGroupInfo(FirebaseGroup _group)
    {
        group = _group;
        nameLabel.text = _group.OrganisationName;
        idLabel.text = _group.id;
    }

    private void onUsersClick()
    {
        FindObjectOfType<AdminUIController>().showAllUsersGroup(group);
    }

    private void onEditClick()
    {
        FindObjectOfType<AdminUIController>().showEditGroup(group);
    }
}
