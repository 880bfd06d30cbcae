/*
 * Builds a new organisation from the two input fields and gives it a fresh GUID as its database
 * key. It then asks the scene's AdminController to store it and hides the window.
 */
using UnityEngine;
using UnityEngine.UI;

public class AddGroupUI : MonoBehaviour
{
    public InputField nameInput;
    public InputField idInput;
    
    public void onCancel()
    {
        hideWindows();
    }

    public void onCreate()
    {
        FirebaseGroup group = new FirebaseGroup();

        group.id = idInput.text;
        group.OrganisationName = nameInput.text;
        group.groupId = System.Guid.NewGuid().ToString();
        FindObjectOfType<AdminController>().RequestCreateGroup(group);
        hideWindows();
    }

    private void hideWindows()
    {
        gameObject.SetActive(false);
    }
}
