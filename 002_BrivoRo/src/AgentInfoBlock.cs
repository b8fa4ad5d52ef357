/*
 * Fills one agent row of the UI from several singleton services and clears it again. Open stores
 * the id, reads the agent's location text, training state and database record, then sets the name,
 * icon and which action buttons show. Close blanks the texts and icon, resets AgentId to 0 and by
 * default destroys the row. The status text, Recall and Locate buttons, training indicator and
 * reward alert are each checked before use, so a prefab may leave them out, while NameText and
 * CharacterIcon must be assigned.
 */
using TMPro;
using BrivoRo.Animo.Data;
using UnityEngine;
using UnityEngine.UI;

public class AgentInfoBlock : MonoBehaviour
{
    public TextMeshProUGUI NameText;
    public TextMeshProUGUI StatusText;

    public Button LocateButton;
    public Button RecallButton;
    public Button DetailsButton;
    public Button BaseButton;

    [SerializeField]
    private GameObject TrainingIndicator;

    public Image CharacterIcon;
    public Image RewardAlert;

    public int AgentId { get; private set; }

    public void Open(int agentId)
    {
        AgentId = agentId;

        var characterAsset = PrefabLibrary.Instance.GetCharacterAsset(agentId);
        var status = LevelManager.Instance.GetAgentLocation(AgentId).Item1;
        var isTraining = TrainingSessionManager.Instance.IsAgentTraining(AgentId);
        var data = AnimoSystem.Database.Agents.Get(agentId);
        // A null or empty location string counts as the agent having no location, which hides
        // Locate and, together with training, decides Recall.
        var hasLocation = !string.IsNullOrEmpty(status);

        NameText.text = CommonSaveData.GetCharacterName(agentId);
        CharacterIcon.sprite = characterAsset.Icon;

        if (StatusText)
        {
            StatusText.text = status;
        }

        if (RecallButton)
        {
            // Recall needs both a known location and no running training session.
            RecallButton.gameObject.SetActive(!isTraining && hasLocation);
        }

        if (LocateButton)
        {
            LocateButton.gameObject.SetActive(hasLocation);
        }

        if (TrainingIndicator)
        {
            TrainingIndicator.SetActive(isTraining);
        }

        if (RewardAlert)
        {
            RewardAlert.gameObject.SetActive(data.CurrentRewards.Count == 0);
        }
    }

    public void Close(bool willDestroy = true)
    {
        if (StatusText)
        {
            StatusText.text = "";
        }
        NameText.text = "";
        CharacterIcon.sprite = null;
        AgentId = 0;

        if (willDestroy)
        {
            Destroy(gameObject);
        }
    }
}
