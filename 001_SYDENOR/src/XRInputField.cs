/*
 * Mirrors a TMP input field into a floating overlay while it is edited in XR. Selecting the field
 * creates a shared overlay that follows the left eye camera, hides the scenery, scenario UI and
 * controllers, and copies each typed value into the overlay's text. Ending the edit restores them
 * and destroys the overlay.
 */
using TMPro;
using UnityEngine;
using SYDENOR;
using SYDENOR.VTS.PL.SP;

/// <summary>
/// For XR, creates an overlay UI to get inputfield focus.
/// </summary>
[RequireComponent(typeof(TMP_InputField))]
public class XRInputField : MonoBehaviour {
    private TMP_InputField _inputField;
    /// <summary>
    /// Static, so one overlay is shared by every XRInputField; it is created when missing.
    /// </summary>
    private static VRUISystem _uiSystem;
    private TMP_Text _text;
    private Coroutine _coroutine;
    private bool _isActive;

    private void Awake() {
        _inputField = GetComponent<TMP_InputField>();
        _inputField.lineType = TMP_InputField.LineType.SingleLine;
        _inputField.onSelect.AddListener(OnSelected);
        _inputField.onEndEdit.AddListener(OnEndEdit);
    }

    private void OnSelected(string value) {
        // _isActive blocks a second selection during an edit from adding the value-changed
        // listener twice.
        if (_isActive) {
            return;
        }
        if (_uiSystem == null) {
            _uiSystem = Prefabs.Instantiate<VRUISystem>("XRInput");
            _uiSystem.ActiveFollowCamera(VRCamera.Instance.LeftEye.camera.transform);
        }
        ShowScenery(false);
        _text = _uiSystem.GetComponentInChildren<TextMeshProUGUI>();
        _text.text = value;
        _inputField.onValueChanged.AddListener(OnValueChanged);
        _isActive = true;
    }

    private void ShowScenery(bool value) {
        ScenarioMain.Instance.CurrentSceneryHandler.SceneryContainer.SetActive(value);
        ScenarioMain.Instance.VRUISystem.Show(value);
        OVRCamera.OVRInstance.ShowControllers(value);
    }

    private void OnValueChanged(string newValue) {
        _text.text = newValue;
    }

    private void OnEndEdit(string input) {
        _isActive = false;
        _inputField.DeactivateInputField();
        _inputField.onValueChanged.RemoveListener(OnValueChanged);
        ShowScenery(true);
        if (_uiSystem != null) {
            Destroy(_uiSystem.gameObject);
        }
    }
}
