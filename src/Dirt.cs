/*
 * Counts hits on a dirt piece; each hit shakes it, and at zero hp it shrinks away and stops
 * colliding.
 */
using UnityEngine;
using DG.Tweening;

public class Dirt : MonoBehaviour 
{
    [SerializeField] private int hp;

    public bool Active { get { return hp > 0; } }

    public bool AddDamage()
    {
        hp -= 1;
        transform.DOShakePosition(0.1f, 0.01f, 10);

        if (hp <= 0)
        {
            transform.DOScale(0, 1f);
            GetComponent<Collider>().enabled = false;
        }

        // True only on the hit that lands exactly on zero; later hits go negative and return
        // false.
        return hp == 0;
    }
}
