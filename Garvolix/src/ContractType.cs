/*
 * Contract kinds: Standard, Simultaneous or Sequential; Standard is 0 and the default.
 */
using UnityEngine;

public enum ContractType
{
    Standard,
    Simultaneous,
    Sequential,
}
