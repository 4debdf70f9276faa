/*
 * Serializable structs grouping UI references: a swatch's text, image and two buttons, and a view
 * holding swatches and a scroll list.
 */
using LinqTools;
using UnityEngine;

[System.Serializable]
public struct SchemeEditorSwatch {

    public UnityEngine.UI.Text text;
    public UnityEngine.UI.Image image;

    public UnityEngine.UI.Button buttonUp;
    public UnityEngine.UI.Button buttonDown;

}

[System.Serializable]
public struct SchemeEditorView {

    public SchemeEditorSwatch[] materialSwatches;
    public UnityEngine.UI.ScrollRect materialList;
    public UnityEngine.GameObject materialListItemTemplate;

}
