/*
 * Holds a step counter starting at 1 and three integer slots.
 */
using UnityEngine;
using GameSecurity;

public class BossData{
    public int _step = 1;
    public int[] _boss = new int[3];
}
