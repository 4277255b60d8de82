/*
 * Closes the generic ExternalLibrary type over Stage items and StageConstants, adding no members.
 */
using System;
using Fox.Helpers;

namespace Valdaro.Core
{

    [Serializable]
    public class ExternalStageLibrary: ExternalLibrary<Stage, StageConstants>
    {
        
    }
}
