/*
 * A pooled file entry with select, rename and delete buttons and an editable name field. Rename
 * makes the group interactable. Leaving or submitting the field raises NameChanged unless the new
 * name contains "Sandbox", in which case the field reverts to the last label set through Label.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class FileButton : MonoBehaviour
{
    public Button MainButton;
    public Button RenameButton;
    public Button DeleteButton;
    public CanvasGroup CanvasGroup;

    [SerializeField]
    private TMP_InputField InputField;

    public string Label
    {
        get => InputField.text;
        set => InputField.text = cachedName = value;
    }

    private string cachedName;

    public event Action<string> NameChanged;

    public void Clear()
    {
        MainButton.onClick.RemoveAllListeners();
        DeleteButton.onClick.RemoveAllListeners();
        // Dropping outside listeners keeps a reused button from firing its previous file's
        // callbacks; the rename listener added in Awake stays.
        NameChanged = null;

        Label = "";

        CanvasGroup.interactable = false;
        CanvasGroup.blocksRaycasts = false;

        gameObject.SetActive(false);
    }

    private void Awake()
    {
        RenameButton.onClick.AddListener(() =>
        {
            CanvasGroup.interactable = true;
            CanvasGroup.blocksRaycasts = true;
        });

        InputField.onDeselect.AddListener(TryChangeName);
        InputField.onSubmit.AddListener(TryChangeName);
    }

    private void TryChangeName(string name)
    {
        if (name.Contains("Sandbox"))
        {
            InputField.text = cachedName;
            return;
        }
        NameChanged?.Invoke(name);
    }
}
