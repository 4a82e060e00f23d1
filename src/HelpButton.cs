/*
 * A help button that hides itself when clicked and then notifies its HelpButtonManager, passing
 * itself.
 */
using UnityEngine;

public class HelpButton : MonoBehaviour {
    [SerializeField]
    protected HelpButtonManager HelpButtonManager;

    public void OnButtonClicked() {
        gameObject.SetActive(false);
        HelpButtonManager.OnHelpButtonClicked(this);
    }

    void Start() {

    }

    void Update() {

    }
}
