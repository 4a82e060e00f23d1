/*
 * Loads saved player data during Awake, then opens the main menu scene in Start.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class InitialSceneController : MonoBehaviour {
    void Awake() {
        PlayerData.Load();
    }

    void Start() {
        SceneManager.LoadScene("MainMenuScene");
    }
}
