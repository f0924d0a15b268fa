using Unity.Netcode;
using UnityEngine;
using UnityEngine.SceneManagement;

public class SceneResetter : MonoBehaviour
{
    public void ResetGameToMainMenu()
    {
        Time.timeScale = 1f;

        if (NetworkManager.Singleton != null && NetworkManager.Singleton.IsListening)
            NetworkManager.Singleton.Shutdown();

        // As in LobbyUIManager, the kept lobby state is dropped so the menu scene's copy takes
        // over.
        if (NetworkLobbyState.Instance != null)
            Destroy(NetworkLobbyState.Instance.gameObject);

        SceneManager.LoadScene("MainMenu");
    }
}
