/*
 * Closes the generic ExternalLibrary type over LiftProfile items and LiftConstants, adding no
 * members.
 */
using System;
using Fox.Helpers;

namespace Valdaro.Core
{

    [Serializable]
    public class ExternalLiftLibrary: ExternalLibrary<LiftProfile, LiftConstants>
    {
        
    }
}
