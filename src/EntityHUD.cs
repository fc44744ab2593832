/*
 * A screen-space HUD for one entity. Update pins it over the Root transform every frame and draws
 * a health bar for a Pirate only while it is hurt and on a shown map level. A coroutine started
 * from Start periodically flashes one random need icon. Other scripts stack state labels with
 * PushState and PopState, and they spawn floating gain or shortage popups through the Play and
 * PlayLack overloads; a whole Resource is played one entry at a time, 0.2 s apart. Objects whose
 * name contains "baby" skip both the icon loop and the screen tracking.
 */
using System.Collections;
using System.Collections.Generic;
using Assets.Script;
using UnityEngine;
using UnityEngine.UI;

public class EntityHUD : MonoBehaviour
{

    public Text State;
    public Entity Entity;
    public RectTransform hpBar;
    public GameObject DiesreTooltip;
    public Image DiesreTooltipIcon;
    public Sprite[] DiesreTooltipTex;
    /// <summary>
    /// Scratch list rebuilt every cycle with indices into DiesreTooltipTex: 0 for hungry, 1 for
    /// thirsty, 2 for sleepy. DiesreTooltipTex therefore needs at least three sprites in that
    /// order.
    /// </summary>
    public List<int> DiesreTooltipIconList = new List<int>(5);
    public Transform Root;

    public Stack<string> States = new Stack<string>();

    private void Awake()
    {

    }

    // Use this for initialization
    void Start()
    {
        if (gameObject.name.Contains("baby"))
        {
            return;
        }

        StartCoroutine(Show());
    }

    IEnumerator Show()
    {
        var p = Entity as Pirate;
        if (p == null) yield break;
        while (true)
        {
            // The integer Random.Range excludes its maximum, so the wait is 5, 6 or 7 s, which
            // keeps HUDs from flashing in step.
            yield return new WaitForSeconds(5 + UnityEngine.Random.Range(0, 3));
            //节点要显示状态图标
            if (!GameManager.Map.IsShow(p.GetNode().Level))
            {
                // Skipping here also skips the one-second display, so the next check comes after
                // another 5–7 s wait.
                continue;
            }

            DiesreTooltipIconList.Clear();

            //饥饿逻辑判断
            if (p.IsHungry())
            {
                DiesreTooltipIconList.Add(0);
            }
            if (p.IsThirsty())
            {
                DiesreTooltipIconList.Add(1);
            }
            if (p.IsSleepy())
            {
                DiesreTooltipIconList.Add(2);
            }
            if (DiesreTooltipIconList.Count > 0)
            {
                // Example: a pirate that is hungry and sleepy gives the list [0, 2], so each icon
                // has about an even chance of being shown.
                var iconIndex = DiesreTooltipIconList[UnityEngine.Random.Range(0, DiesreTooltipIconList.Count)];
                DiesreTooltipIcon.sprite = DiesreTooltipTex[iconIndex];
                DiesreTooltip.SetActive(true);
            }
            else
            {
                DiesreTooltip.SetActive(false);
            }
            yield return new WaitForSeconds(1);
            DiesreTooltip.SetActive(false);
        }
    }




    // Update is called once per frame
    void Update()
    {
        // Until SetRoot supplies a Root, the HUD stays where it was placed.
        if (Root == null) return;

        if (gameObject.name.Contains("baby"))
        {
            return;
        }

        var pos = RectTransformUtility.WorldToScreenPoint(Camera.main, Root.position);
        transform.position = pos;

        if (Entity == null) return;

        var p = Entity as Pirate;
        if (p == null) return;

        //如果血没有掉那么血条不需要显示
        //如果血是满的那么血条不需要显示
        //如果节点是隔壁节点不显示
        if (p.Hp >= GameManager.RuntimeConfig.HpMax || !GameManager.Map.IsShow(p.GetNode().Level))
        {
            SetImageActive(false);
            return;
        }
        SetImageActive(true);
        hpBar.localScale = new Vector3(p.Hp / GameManager.RuntimeConfig.HpMax, 1, 1);
    }

    void SetImageActive(bool active)
    {
        // The parent's Image is the bar's background, so both are toggled together to hide the
        // whole bar.
        hpBar.parent.GetComponent<Image>().enabled = active;
        hpBar.GetComponent<Image>().enabled = active;
    }

    public void SetRoot(Entity entity, Transform root)
    {
        Entity = entity;
        Root = root;


        // Non-pirates and babies have their bar image and need tooltip hidden for good, because
        // Update and Show never switch them back on for such entities.
        if (!(entity is Pirate) || entity.gameObject.name.Contains("baby"))
        {
            transform.Find("Image").gameObject.SetActive(false);
            DiesreTooltip.SetActive(false);
        }
    }


    public void PushState(string state)
    {
        States.Push(state);
        RefreshStateText();
    }

    public void PopState()
    {
        // Popping an empty stack is harmless; the text still refreshes and shows "none".
        if (States.Count > 0)
        {
            States.Pop();
        }
        RefreshStateText();

    }

    void RefreshStateText()
    {
        if (States.Count == 0)
        {
            State.text = "none";
        }
        else
        {
            var str = new System.Text.StringBuilder();
            // A Stack enumerates newest first, so the latest state is on the top line. Pushing
            // "walk" then "eat" shows "eat" above "walk".
            foreach (var state in States)
            {
                str.AppendLine(state);
            }
            State.text = str.ToString();
        }
    }


    public void Play(int itemType, int count)
    {
        // An int turns into plain digits here, so type 3 loads the prefab at PiaoZi/3.
        Play(itemType.ToString().ToLower(), count);
    }

    public void Play(string resourceName, int val)
    {
        if (val == 0) return;

        GameObject go = Instantiate(Resources.Load(string.Format("PiaoZi/{0}", resourceName))) as GameObject;

        if (go == null) return;

        // The popup stays inactive until it is parented, placed at the HUD's origin and given its
        // text, so it first appears already in its final form.
        go.SetActive(false);
        go.transform.SetParent(transform);
        go.transform.localPosition = Vector3.zero;

        // Zero has already returned above, so in practice 5 becomes "+5" and -3 keeps its own sign
        // as "-3".
        var str = "+0";
        if (val > 0)
        {
            str = "+" + val;

        }
        if (val < 0)
        {
            str = val.ToString();
        }
        go.GetComponentInChildren<Text>().text = str;
        go.SetActive(true);

        StartCoroutine(go.DelayDeactive(GameManager.PlayAnimTime));

    }

    public void Play(Resource change)
    {
        var delay = 0f;
        // Each entry is copied into locals so every delayed call keeps its own type and count.
        // With three entries the popups start at 0, 0.2 and 0.4 s.
        foreach (var entry in change.Resources)
        {
            var _resource = entry.Type;
            var _count = entry.Count;
            StartCoroutine(Utils.DelayDo(() => Play(_resource, _count), delay));
            delay += 0.2f;
        }
    }



    public void PlayLack(int itemType, int count)
    {
        PlayLack(itemType.ToString().ToLower(), count);
    }

    public void PlayLack(Resource lack)
    {
        var delay = 0f;
        foreach (var entry in lack.Resources)
        {
            var _resource = entry.Type;
            var _count = entry.Count;
            StartCoroutine(Utils.DelayDo(() => PlayLack(_resource, _count), delay));
            delay += 0.2f;
        }
    }

    public void PlayLack(string resourceName, int lack)
    {
        if (lack == 0) return;

        // All shortages share one prefab; only the icon loaded from Icons/<name> and the count
        // text differ, so a lack of 4 reads " * 4".
        GameObject go = Instantiate(Resources.Load("PiaoZi/LackResource")) as GameObject;

        if (go == null) return;

        go.SetActive(false);
        go.transform.SetParent(transform);
        go.transform.localPosition = Vector3.zero;
        var sprite = Resources.Load<Sprite>(string.Format("Icons/{0}", resourceName));



        go.GetComponent<LackResource>().Resource.sprite = sprite;
        go.GetComponent<LackResource>().Count.text = string.Format(" * {0}", lack);

        go.SetActive(true);

        StartCoroutine(go.DelayDeactive(GameManager.PlayAnimTime));
    }
}
