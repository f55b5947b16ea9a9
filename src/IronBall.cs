/*
 * Tracks the Dirt children of a ball to report whether it is clean and what percent has been
 * cleaned. The list is built once, and CheckClean builds it itself if it runs before Start.
 */
using UnityEngine;
using System.Collections.Generic;

public class IronBall : MonoBehaviour 
{
    private List<Dirt> dirtList;
    bool init = false;
    int initialDirtCount;

    void Start()
    {
        if (!init)
        {
            dirtList = new List<Dirt>(transform.GetComponentsInChildren<Dirt>());
            initialDirtCount = dirtList.Count;
            init = true;
        }
    }

    public bool CheckClean()
    {
        if (!init) Start();

        foreach (var dirt in dirtList)
        {
            if (dirt.Active) return false;
        }
        return true;
    }

    public int GetCleanRate()
    {
        int activeCount = 0;

        foreach (var dirt in dirtList)
        {
            if (dirt.Active) activeCount++;
        }

        // Share of the starting dirt that is no longer active, floored. With 8 at start and 3
        // active, (8 - 3) / 8 * 100 = 62.5, giving 62.
        return Mathf.FloorToInt((float)(initialDirtCount - activeCount) / initialDirtCount * 100.0f);
    }

    public void ForceClean()
    {
        foreach (var dirt in dirtList)
        {
            Destroy(dirt.gameObject);
        }
        // With the list empty, CheckClean returns true and GetCleanRate returns 100.
        dirtList.Clear();
    }
}
