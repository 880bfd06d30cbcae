/*
 * The edit window of one group: prepareWindow fills the inputs, onSave stores the edited name and id
 * and onDelete removes the group, both through the scene's AdminController, then the groups window
 * shows again.
 */
using UnityEngine;
using UnityEngine.UI;

public class EditUIController : MonoBehaviour
{
    public InputField nameInput;
    public InputField idInput;

    private FirebaseGroup group;

    public void prepareWindow(FirebaseGroup _group)
    {
        group = _group;
        nameInput.text = _group.OrganisationName;
        idInput.text = _group.id;
    }

    public void onSave()
    {
        group.OrganisationName = nameInput.text;
        group.id = idInput.text;
        FindObjectOfType<AdminController>().RequestUpdateGroud(group);
        backToGroups();
    }

    public void onDelete()
    {
        FindObjectOfType<AdminController>().RequestDeleteGroup(group);
        backToGroups();
    }

    private void backToGroups()
    {
        FindObjectOfType<AdminUIController>().backFromUserWindows();
    }
}
