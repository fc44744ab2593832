/*
 * Each frame, shows or hides the task icon on a location's HP bar according to the location's
 * state. The icon is visible only while the location waits for feed or a pirate, or is
 * pirate-claimed, and is not a blueprint. Demolish takes precedence over repair, which takes
 * precedence over the location's own task icon.
 */
using UnityEngine;
using UnityEngine.UI;

public class TaskIconRender : MonoBehaviour
{

    public Location location;
    public Bar HpBar;
    public Sprite[] taskIcon;
    public Sprite DemolishIcon;
    public Sprite RepairIcon;
    // Use this for initialization
    void Start()
    {
        // The icons are loaded once, and the bar's icon starts hidden with no sprite.
        DemolishIcon = Resources.Load<Sprite>("Icons/Demolish");
        RepairIcon = Resources.Load<Sprite>("Icons/Repair");
        HpBar = location.HpBar;
        taskIcon = HpBar.GetComponent<TaskIcon>().taskTexs;
        HpBar.taskIcon.sprite = null;
        HpBar.taskIcon.transform.parent.gameObject.SetActive(false);
    }

    // Update is called once per frame
    void Update()
    {
        // Re-read every frame, so a replaced HP bar is picked up.
        HpBar = location.HpBar;
        taskIcon = HpBar.GetComponent<TaskIcon>().taskTexs;
        if (location.State == LocationState.WaitForFeed || location.State == LocationState.WaitForPirate || location.State == LocationState.PirateClaimed)
        {
            // Blueprints return early, which leaves the icon's visibility as it was.
            if (location.IsBlueprint)
            {
                return;
            }
            HpBar.taskIcon.transform.parent.gameObject.SetActive(true);

            if (location.Demolishing)
            {
                HpBar.taskIcon.sprite = DemolishIcon;
            }
            else if (location.Repairing)
            {
                HpBar.taskIcon.sprite = RepairIcon;
            }
            else
            {
                // Locations whose config has any bills never show a task icon here.
                if (location.Config.Bills.Length > 0)
                {
                    HpBar.taskIcon.transform.parent.gameObject.SetActive(false);
                    return;
                }
                if (location.TaskIcon != null)
                {
                    HpBar.taskIcon.sprite = location.TaskIcon;
                }
                else
                {
                    // Without a task icon of its own, the location's icon holder is hidden.
                    HpBar.taskIcon.sprite = null;
                    HpBar.taskIcon.transform.parent.gameObject.SetActive(false);
                }
            }
        }
        else
        {
            // Any other state clears the sprite and hides the holder.
            HpBar.taskIcon.sprite = null;
            HpBar.taskIcon.transform.parent.gameObject.SetActive(false);
        }
    }
}
