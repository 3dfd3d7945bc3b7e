/*
 * Business buff kinds; Multiplier comes first, so it is 0 and the default.
 */
using UnityEngine;

public enum BusinessBuffType {
    Multiplier,
    DurationMultiplier,
}
