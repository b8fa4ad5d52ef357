/*
 * A context menu that floats above a world point and switches its reward and training buttons.
 * Open caches the root canvas and a position getter, then shows the menu. Each Update projects
 * that point, raised by yOffset, into canvas space, so Update depends on Open having set both.
 * Close clears the getter, hides the menu and raises Closed only if the menu was showing.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class GridContextMenu : MonoBehaviour
{
    [SerializeField]
    [Range(-20f, 20f)]
    private float yOffset = 5;

    public Button RewardButton;

    [SerializeField]
    private GameObject RewardNormal;

    [SerializeField]
    private GameObject RewardLocked;
    public Button RemoveConfirmedButton;
    public Button RotateButton;
    public Button TrainButton;
    public Button TrainMultipleButton;
    public Button ViewTrainingButton;

    public bool CanEditRewards
    {
        // Reads back the active state of the normal reward visual; the setter always puts the
        // locked visual in the opposite state.
        get { return RewardNormal.activeSelf; }
        set
        {
            RewardNormal.SetActive(value);
            RewardLocked.SetActive(!value);
        }
    }

    Func<Vector3> getWorldPosition;

    public event Action Closed;

    Canvas canvas;

    public void Open(Func<Vector3> getWorldPosition)
    {
        if (!canvas)
        {
            canvas = transform.root.GetComponent<Canvas>();
        }
        this.getWorldPosition = getWorldPosition;
        gameObject.SetActive(true);
    }

    public void Close()
    {
        if (!gameObject.activeSelf)
        {
            return;
        }

        getWorldPosition = null;
        gameObject.SetActive(false);
        Closed?.Invoke();
    }

    public void ToggleTrainingButtons(bool isTraining)
    {
        TrainButton.gameObject.SetActive(!isTraining);
        ViewTrainingButton.gameObject.SetActive(isTraining);
    }

    private void Update()
    {
        transform.localPosition = canvas.WorldToCanvasPoint(getWorldPosition.Invoke() + Vector3.up * yOffset);
    }
}
