/*
 * Holds one constant naming the native wrapper library.
 */
using UnityEngine;


internal struct QCARMacros
{
    public const string PLATFORM_DLL = "QCARWrapper";
}
