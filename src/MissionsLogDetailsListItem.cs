/*
 * A single mission row. It stores its mission, writes a localized "mission N" title, places itself
 * by index and forwards a click on it to MissionsLogDetails.missionSelected.
 */
using UnityEngine;
using UnityEngine.UI;

public class MissionsLogDetailsListItem : MonoBehaviour {

    public MissionsLogDetails missionsLogDetails;
    public Text missionTitle;

    private Mission mission;

    public void setUpForMission(Mission mission, int index)
    {
        this.mission = mission;
        gameObject.SetActive(true);

        string missionString = LocalizationManager.Instance.Translate("MYMISSIONS/MISSION").ToUpper();
        string newString = missionString;

        // Both "#" and "NR." serve as number placeholders. For example, "MISSION #" with mission 3
        // becomes "MISSION 3".
        newString = newString.Replace("#", mission.missionNumber.ToString()).Replace("NR.", mission.missionNumber.ToString());

        // If neither placeholder appeared, the string is unchanged, so the number is appended
        // instead. "MISSION " becomes "MISSION 3".
        if (missionString == newString)
        {
            missionTitle.text = missionString + mission.missionNumber.ToString();
        } 
        else
        {
            missionTitle.text = newString;
        }

        RectTransform rt = GetComponent<RectTransform>();
        // SetParent keeps the world transform by default, which can change local scale. Resetting
        // it to one undoes that.
        rt.localScale = Vector3.one;
        // Unlocked rows are nudged 5 units right. Every row steps down 220 units per index,
        // matching the container height.
        rt.anchoredPosition3D = new Vector3(mission.unlocked ? 5 : 0, -220 * index, 0);
    }

    public void selectedMission()
    {
        missionsLogDetails.missionSelected(mission);
    }
}
