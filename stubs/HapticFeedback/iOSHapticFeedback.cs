// Stand-in for the iOS haptic feedback plug-in (global iOSHapticFeedback MonoBehaviour): an iOS-only
// plug-in on a device without its engine, so it reports itself unsupported and logs each trigger.
using UnityEngine;

public class iOSHapticFeedback : MonoBehaviour
{
    public enum iOSFeedbackType
    {
        Selection,
        Impact,
        ImpactLight
    }

    private static iOSHapticFeedback _instance;

    public static iOSHapticFeedback Instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = new GameObject("iOSHapticFeedback").AddComponent<iOSHapticFeedback>();
            }

            return _instance;
        }
    }

    private void Awake()
    {
        if (_instance == null)
        {
            _instance = this;
        }
    }

    public bool IsSupported()
    {
        return false;
    }

    public void Trigger(iOSFeedbackType feedbackType)
    {
        Debug.Log("[Haptics stand-in] " + feedbackType);
    }
}
