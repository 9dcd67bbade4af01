/*
 * Holds a shop entry's fields and derives its value for a given round.
 */
using UnityEngine;
using GameSecurity;

public class ShopData{
    public SInt32 _index = 0;
    public SInt32 _cost;
    public SInt32 _value = 0;
    public SInt32 _bonus = 0;
    public string _pID;

    // 値の計算
    public long GetValue(int round){
        // Example: round 2 and _value 10 give (long)(40 × 0.297) = 11, plus 100, so 111, which
        // UpInt raises to 120.
        long value = (long)(round*round*(int)_value * 0.33f * 0.9f) + (int)(_value*10);
        return Util.UpInt( value, 2 );
    }
}
