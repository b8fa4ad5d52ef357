/*
 * Lists files from one or more directories as pooled FileButtons, most recently accessed first,
 * and reports selection, deletion, renaming and closing through events. Open enumerates and sorts
 * paths into a scratch list, takes a button for each from the pool or the prefab, and maps each
 * button to its path. Close clears every mapped button and returns it to the pool. The selector
 * only raises events with paths; it does not delete or rename files itself.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.UI;

public class FileSelector : MonoBehaviour
{
    [SerializeField]
    private Button CloseButton;

    [SerializeField]
    private FileButton FileButtonPrefab;

    [SerializeField]
    private Transform FileButtonAnchor;

    private readonly Dictionary<FileButton, string> filePathByButton = new();
    private readonly Stack<FileButton> availableFileButtons = new();
    private readonly List<string> tempfilePaths = new();

    public event Action<string> FileSelected;
    public event Action<string> FileDeleted;
    public event Action<string, string> FileRenamed;
    public event Action Closed;

    public void Open(string filter, Func<string, string> labelSelector, params string[] directories)
    {
        PopulateTempFilePaths(filter, directories);

        for (int i = 0; i < tempfilePaths.Count; i++)
        {
            var filePath = tempfilePaths[i];
            // The list index becomes the sibling index, keeping the buttons in sorted order under
            // the anchor; a null labelSelector passes a null label.
            AddFileButton(filePath, i, labelSelector?.Invoke(filePath));
        }
        tempfilePaths.Clear();

        gameObject.SetActive(true);
    }

    public void Close()
    {
        foreach (var b in filePathByButton.Keys)
        {
            b.Clear();
            availableFileButtons.Push(b);
        }

        filePathByButton.Clear();

        Closed?.Invoke();
        gameObject.SetActive(false);
    }

    private void PopulateTempFilePaths(string filter, params string[] directories)
    {
        foreach (var directory in directories)
        {
            foreach (var filePath in Directory.EnumerateFiles(directory, filter))
            {
                if (!filePath.Contains("Sandbox")) // just don't want to have a user be able to access that
                {
                    tempfilePaths.Add(filePath);
                }
            }
        }

        // The comparer subtracts a's access time from b's, so later times sort first: a file read
        // today comes before one read last week.
        tempfilePaths.Sort((a, b) => Math.Sign((File.GetLastAccessTime(b) - File.GetLastAccessTime(a)).TotalSeconds));
    }

    private FileButton GetFileButton()
    {
        if (availableFileButtons.Count == 0)
        {
            return Instantiate(FileButtonPrefab, FileButtonAnchor);
        }

        return availableFileButtons.Pop();
    }

    private void AddFileButton(string file, int order, string label)
    {
        var fileButton = GetFileButton();
        fileButton.MainButton.transform.SetSiblingIndex(order);

        fileButton.Label = label;

        fileButton.MainButton.onClick.AddListener(() => OnFileButtonClicked(fileButton));
        fileButton.DeleteButton.onClick.AddListener(() => OnFileDeleteClicked(fileButton));
        // The path is looked up when the name changes rather than captured, so the handler uses
        // whatever path the button maps to at that moment.
        fileButton.NameChanged += name => { FileRenamed?.Invoke(filePathByButton[fileButton], name); };

        fileButton.gameObject.SetActive(true);

        filePathByButton.Add(fileButton, file);
    }

    private void OnFileButtonClicked(FileButton fileButton)
    {
        FileSelected?.Invoke(filePathByButton[fileButton]);
        Close();
    }
    private void OnFileDeleteClicked(FileButton fileButton)
    {
        FileDeleted?.Invoke(filePathByButton[fileButton]);
        filePathByButton.Remove(fileButton);
        fileButton.Clear();
        availableFileButtons.Push(fileButton);

        // After a delete, the first other child under the anchor is offered as the new selection;
        // if there is none, or it is not currently mapped, FileSelected receives null.
        FileButton firstButton = null;
        foreach (Transform child in FileButtonAnchor)
        {
            if (child != fileButton.transform)
            {
                firstButton = child.GetComponent<FileButton>();
                break;
            }
        }

        string newFile = null;
        if (firstButton)
        {
            filePathByButton.TryGetValue(firstButton, out newFile);
        }

        FileSelected?.Invoke(newFile);
    }

    private void Start()
    {
        CloseButton.onClick.AddListener(Close);
    }
}
