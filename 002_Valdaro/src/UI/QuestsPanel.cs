/*
 * Declares an empty screen type that adds nothing to ScreenBaseOverride's behaviour.
 */
using Fox;
using Fox.UI;
using Valdaro.Services;
using DG.Tweening;
using Valdaro.Core;
using I2.Loc;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using JetBrains.Annotations;

namespace Valdaro.UI
{
    public class QuestsPanel : ScreenBaseOverride
    {
    }
}
