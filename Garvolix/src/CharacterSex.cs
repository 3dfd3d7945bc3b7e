/*
 * Character sex values; Undefined comes first, so it is 0 and the default for any unset field.
 */
using UnityEngine;

using NameDict_t = System.Collections.Generic.Dictionary<string, string>;
using ItemData_t = System.Collections.Generic.Dictionary<string, string>;
using ColorConfig_t = System.Collections.Generic.Dictionary<string, System.Collections.Generic.Dictionary<string, string>>;
using System.Collections.Generic;

public enum CharacterSex
{
    Undefined,
    Female,
    Male
}
