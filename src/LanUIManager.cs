/*
 * Keeps one instance across scene loads that shows this machine's local IP addresses in a text
 * field, refreshed on start and whenever it is shown.
 */
using UnityEngine;
using TMPro;

public class LanUIManager : MonoBehaviour
{
    private static LanUIManager _instance;
    [SerializeField] private TMP_Text statusText; // UI field for showing IP info

    void Awake()
    {
        // A later copy destroys itself, so the first instance survives scene changes.
        if (_instance != null && _instance != this)
        {
            Destroy(gameObject);
            return;
        }

        _instance = this;
        DontDestroyOnLoad(gameObject);
    }

    void Start()
    {
        statusText.text = NetworkUtils.GetLocalIPAddresses();
    }

    public void ShowIPStatus()
    {
        statusText.text = NetworkUtils.GetLocalIPAddresses();
        statusText.gameObject.SetActive(true);
    }

    public void HideIPStatus()
    {
        statusText.gameObject.SetActive(false);
    }
}
