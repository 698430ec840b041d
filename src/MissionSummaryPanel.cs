/*
 * Shows a mission by copying its name and summary into the title and summary labels.
 */
using UnityEngine;


public class MissionSummaryPanel : MonoBehaviour
{
    [SerializeField] private UILabel _title;
    [SerializeField] private UILabel _summary;

    public void SetInfo(MissionData missionData)
    {
        _title.text = missionData.Name;
        _summary.text = missionData.Summary;
    }
}
