using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Swatches showing the colours found on, and stored for, the parts of one selection type, with
/// buttons that load either set into the scheme. Serializable so the inspector can set them.
/// </summary>
[System.Serializable]
public struct CurrentConfigurationView {

    public SchemeEditorSwatch[] autoSwatches;
    public SchemeEditorSwatch[] readSwatches;
    public Button buttonLoadAuto;
    public Button buttonLoadStored;

}

[System.Serializable]
public struct PartColoringView {

    public Button buttonSelectNone;
    public Button buttonSelectAll;
    public Button buttonSelectCurrentScheme;
    public Button buttonSelectCoreShip;
    public Button buttonSelectCurrentConfiguration;
    public Button buttonSelectLastBlueprint;
    public Button buttonSelectCurrentCore;

    public ScrollRect partsList;
    public GameObject partsListItemTemplate;

    public Button buttonApply;
    public Button buttonReset;
    public Button buttonImport;

}

[System.Serializable]
public struct JsonEditView {

    public GameObject panel;
    public InputField inputField;
    public Button buttonSave;
    public Button buttonCancel;
    public Button buttonCopy;
    public Button buttonPaste;

}
