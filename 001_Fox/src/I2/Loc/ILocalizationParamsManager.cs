/*
 * Resolves a named localization parameter to its string value.
 */
using UnityEngine;

namespace I2.Loc
{
    public interface ILocalizationParamsManager
    {
        string GetParameterValue(string Param);
    }
}
