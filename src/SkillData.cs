/*
 * Computes a skill's value at a level and its cost at a level from its stored start, increment and
 * base cost. The growth type picks the value formula, and the tab picks the cost formula.
 */
using UnityEngine;
using GameSecurity;


public class SkillData{
    public SInt32 _id;
    public SKILL_TAB _tab;
    public string _name;
    public SInt32 _max;
    public SInt32 _time;
    public SFloat _start;
    public SKILL_GROWTH _growth;
    public SFloat _add;
    public SInt32 _cost;

    // 値の計算
    public float GetValue(int lv){
        float add = (float)_add;
        float value = (float)_start;
        switch( _growth ){
        case SKILL_GROWTH.FACTORIAL:
            // FACTORIAL adds add × (1 + … + lv−1), so lv 4 adds 6 × add.
            for( int i=1; i<lv; i++ ){ value += i * add; }
            break;
        case SKILL_GROWTH.SQUARE:
            // SQUARE adds 2^lv × add, so lv 3 adds 8 × add.
            value += Mathf.Pow(2, lv) * add;
            break;
        default:
            value += add * (lv-1);
            break;
        }
        return value;
    }

    // コストの計算
    public long GetCost(int lv){
        long cost = 0;
        switch( _tab ){
        case SKILL_TAB.STATUS:
            cost = (long)((lv * 2.45f + (int)_cost) * Mathf.Pow(1.0093f, lv));
            break;
        case SKILL_TAB.ALLIES:
            cost = (long)((lv * 4 + (int)_cost) * Mathf.Pow(1.0097f, lv));
            break;
        default:
            cost = (long)((int)_cost * Mathf.Pow(lv, 2) + (int)_cost);
            break;
        }
        // Rounds the cost up to about three leading digits, so 12345 becomes 12400.
        cost = Util.UpInt(cost, 3);
        return cost;
    }
}
