/*
 * Popup menu whose parameters button opens the menu container and whose close button hides it; the
 * four toggles and the optional exit button are wired in Start.
 */
using SYDENOR;
using UnityEngine;
using UnityEngine.UI;

public class UIPlayerMenuContainer : UIPopup
{
    [SerializeField]
    protected Button _paramButton;

    [SerializeField]
    protected Button _closeMenu;

    [SerializeField]
    GameObject _menuContainer;

    [SerializeField]
    protected Toggle _aboutToggle;

    [SerializeField]
    protected Toggle _languageToggle;

    [SerializeField]
    protected Toggle _checkUpdateToggle;

    [SerializeField]
    protected Toggle _proxyToggle;

    [SerializeField]
    Button _exit;

    void Start()
    {
        // Only _exit is null-checked; the other serialized references are expected to be assigned.
        _paramButton.AddListener(() =>
        {
            _menuContainer.SetActive(true);
        });

        _closeMenu.AddListener(() =>
        {
            _menuContainer.SetActive(false);
        });

        _aboutToggle.AddListener(OnAboutClicked);
        _languageToggle.AddListener(OnLanguageClicked);
        _checkUpdateToggle.AddListener(OnCheckUpdateClicked);
        _proxyToggle.AddListener(OnProxyClicked);

        if (_exit != null)
        {
            // The exit button, when present, quits through Utils.ExitApplication.
            _exit.AddListener(Utils.ExitApplication);
        }
    }

    void OnAboutClicked(bool t)
    {
    }

    void OnLanguageClicked(bool t)
    {
    }

    void OnCheckUpdateClicked(bool t)
    {
    }

    void OnProxyClicked(bool t)
    {
    }
}
