/*
 * Builds the scrolling list of mission rows. Each mission gets a copy of the enabled template if
 * unlocked, or the disabled template otherwise. The row is parented under this object and
 * positioned by its index. The container is then sized to fit all rows. clearAllMissions destroys
 * the rows tracked by the latest setup.
 */
using UnityEngine;
using System.Collections.Generic;

public class MissionsLogDetailsList : MonoBehaviour {

    private List<MissionsLogDetailsListItem> missionItems = new List<MissionsLogDetailsListItem>();
    public MissionsLogDetailsListItem enabledItem;
    public MissionsLogDetailsListItem disabledItem;
    
    public void setUpForMissions(List<Mission> missions)
    {
        missionItems = new List<MissionsLogDetailsListItem>();

        int index = 0;
        foreach (Mission mission in missions)
        {
            MissionsLogDetailsListItem li;
            if (mission.unlocked)
                li = Instantiate(enabledItem);
            else
                li = Instantiate(disabledItem);

            li.transform.SetParent(transform);
            // The index grows by one per row. The row uses it to place itself 220 units below the
            // previous one.
            li.setUpForMission(mission, index++);
            missionItems.Add(li);
        }

        RectTransform rt = GetComponent<RectTransform>();
        // The height matches the 220-unit row pitch. Three missions, for example, give a height of
        // 660, and an empty list gives zero.
        rt.sizeDelta = new Vector2(1099, 220 * missions.Count);
    }

    public void clearAllMissions()
    {
        foreach (MissionsLogDetailsListItem li in missionItems)
        {
            // DestroyImmediate removes the rows at once rather than at the end of the frame.
            DestroyImmediate(li.gameObject);
        }
        missionItems.Clear();
    }
}
