using UnityEngine;
using UnityEngine.EventSystems;

public class DragThresholdUtil : MonoBehaviour
{
    void Start()
    {
        int currentThreshold = EventSystem.current.pixelDragThreshold;
        
        //Set the value based on pixel to dot pitch ratio. (android, wp and mac touch panels are 160dpi)
        EventSystem.current.pixelDragThreshold = Mathf.Max(currentThreshold, (int)(currentThreshold * Screen.dpi / 160.0f));
    }
}
